/*
 * A test helper that hides or shows scene objects in response to gameplay events. Each toggle
 * event flips its flag and sets every target's active state to the opposite of the new flag. So
 * the first event of each kind deactivates the targets and the next one reactivates them. The
 * traffic container reference is replaced when the traffic spawner reports it has initialized, so
 * later ITS toggles act on that object.
 */
using System.Collections.Generic;
using UnityEngine;
using BusSimulator;
using BusSimulator.Modules;
using BusSimulator.BackendController;
using BusSimulator.Core;

namespace BusSimulator.Test
{
	public class SceneTestingTool : MonoBehaviour
	{
        public GameObject VehicleSpawner;
        /// <summary>
        /// True after an odd number of building toggle events, meaning the buildings were last set
        /// inactive.
        /// </summary>
        bool buildingToggle = false;
        bool itsToggle = false;
		public List<GameObject> Buildings = new List<GameObject>();

		void Awake()
		{
			EventManager.AddListener<GameplayEvent.ToggleBuildings>(OnToggleBuilding);
            EventManager.AddListener<GameplayEvent.ToggleITS>(OnToggleITS);
            EventManager.AddListener<GameplayEvent.TSTrafficSpawnerInitialized>(OnTSTrafficSpawnerInitialized);
		}



		// Update is called once per frame
		void Update()
		{
            
		}

		void OnToggleBuilding(GameplayEvent.ToggleBuildings eve)
		{
			if (buildingToggle)
			{
				buildingToggle = false;
				for (int i = 0; i < Buildings.Count; i++)
				{
					Buildings[i].SetActive(true);
				}
			}
			else
			{
				buildingToggle = true;
                for (int i = 0; i < Buildings.Count; i++)
                {
                    Buildings[i].SetActive(false);
                }
			}
		}

        void OnToggleITS(GameplayEvent.ToggleITS eve)
        {
            if(itsToggle)
            {
                itsToggle = false;
                VehicleSpawner.SetActive(true);
            }
            else
            {
                itsToggle = true;
                VehicleSpawner.SetActive(false);
            }
        }

        void OnTSTrafficSpawnerInitialized(GameplayEvent.TSTrafficSpawnerInitialized eve)
        {
            // Overwrites any container assigned in the Inspector, and leaves itsToggle unchanged.
            VehicleSpawner = eve.TrafficCarsContainer;
        }
	}
}
