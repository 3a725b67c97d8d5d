/*
 * Builds and runs road traffic for the current route scene. Awake applies the player's density
 * setting, seeds the spawner prefab from TrafficAutomater and indexes vehicle prefabs by name.
 * When GetiTSManager finds the tagged traffic manager, OnManagerLoaded instantiates a spawner and
 * unspawner, fills the spawner's vehicle list from the scene's vehicle group and hands the spawner
 * to TrafficAutomater. DropiTSManager tears these down. Crane events go through the unspawner so
 * that cars near the target are cleared before the caller continues.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BusSimulator.Core;
using BusSimulator.Modules;

namespace BusSimulator.Modules
{
    public class TrafficController : MonoBehaviour
    {

        /// <summary>
        /// Order matters: ChangeTrafficDensity casts a stored integer to this enum, and
        /// TrafficAutomater indexes its densities array by the value and compares levels with &lt;,
        /// so Auto counts as the lowest.
        /// </summary>
        public enum Density
        {
            Auto,
            Low,
            Medium,
            High
        }

        public GameObject spawnerPrefab;
        public GameObject unspawnerPrefab;
        public LicensePlateSetter licensePlateSetter;

        /// <summary>
        /// These start as empty delegates so OnManagerLoaded can call them when nothing is
        /// assigned. TrafficLightsController replaces LoadTrafficLights by assignment and sets it
        /// to null when it is disabled.
        /// </summary>
        public System.Action LoadTrafficLights = delegate { };
        public System.Action SetupLicensePlates = delegate { };

        private RouteSceneController routeSceneController;

        public TrafficController.Density density;

        private TSTrafficSpawner _trafficSpawnerActual;
        public TSTrafficSpawner Spawner => _trafficSpawnerActual;

        public GameObject[] Vehicles;
        /// <summary>
        /// Vehicle prefabs keyed by GameObject name, matched against each vehicleId in the scene's
        /// vehicle group.
        /// </summary>
        private Dictionary<string, GameObject> vehicleDictionary = new Dictionary<string, GameObject>();
        private TSTrafficUnspawner _trafficUnspawner;
        private GameController _gc;
        private bool _iTSSpawnerRunning;
        private TSTrafficSpawner _trafficSpawnerPrefab;
        private TSTrafficUnspawner _trafficUnspawnerPrefab;
        private TrafficAutomater _trafficAutomater;
        private TrafficController.Density _prevDensity;

        void Awake()
        {
            _gc = GameController.Instance;
            _trafficAutomater = GetComponent<TrafficAutomater>();
            // These are the prefab assets, so values set on them here are copied into every
            // instance created later by Instantiate in OnManagerLoaded.
            _trafficSpawnerPrefab = spawnerPrefab.GetComponent<TSTrafficSpawner>();
            _trafficUnspawnerPrefab = unspawnerPrefab.GetComponent<TSTrafficUnspawner>();

            // This is set before the automater block below, so the value forwarded there is the
            // player's setting.
            ChangeTrafficDensity(_gc.player.settings.trafficDensity);

            if (_trafficAutomater != null)
            {
                // GetDensity here still reads the automater's own density, which is Auto until the
                // next statement assigns it. If the automater's Awake has not run yet, GetDensity
                // builds its array first.
                _trafficSpawnerPrefab.amount = _trafficAutomater.trafficOnStart;
                _trafficSpawnerPrefab.totalAmountOfCars = _trafficAutomater.GetDensity().totalCars;
                _trafficAutomater.density = density;
            }

            if (routeSceneController == null)
            {
                routeSceneController = FindObjectOfType<RouteSceneController>();
            }

            // When names repeat, the first prefab in the array is kept and the later ones are
            // skipped instead of throwing.
            for(int i=0; i<Vehicles.Length; i++)
            {
                string name = Vehicles[i].name;
                if(!vehicleDictionary.ContainsKey(name))
                {
                    vehicleDictionary.Add(name, Vehicles[i]);
                }
            }
        }

        void Start()
        {
            EventManager.AddListener<GameplayEvent.CranePlayerToPosition>(OnPlayerCranedToPosition);
        }

        void Update()
        {
            if (density != _prevDensity)
            {
                if (_trafficAutomater != null)
                {
                    _trafficAutomater.density = density;
                }
                _prevDensity = density;
            }
        }

        void OnDestroy()
        {
            EventManager.RemoveListener<GameplayEvent.CranePlayerToPosition>(OnPlayerCranedToPosition);
        }

        public void ChangeTrafficDensity(int level)
        {
            density = (Density)level;
        }

        public void GetiTSManager()
        {
            if (_trafficSpawnerPrefab != null)
            {
                // The manager is stored on the prefab, so spawners instantiated afterwards start
                // with it. With no tagged object the reference is left null and no traffic is
                // built.
                _trafficSpawnerPrefab.manager = null;
                GameObject iTSMngr = null;
                iTSMngr = GameObject.FindGameObjectWithTag("iTSManager");
                _trafficSpawnerPrefab.manager = iTSMngr == null ? null : iTSMngr.GetComponent<TSMainManager>();

                if (iTSMngr != null)
                {
                    OnManagerLoaded();
                }
            }
        }

        public void DropiTSManager()
        {
            // Destroy takes effect at the end of the frame. After that these fields compare equal
            // to null, so a later OnManagerLoaded creates new objects.
            if (_trafficSpawnerActual != null)
            {
                _trafficSpawnerActual.manager.gameObject.SetActive(false);
            }

            if (_trafficSpawnerActual != null)
            {
                Destroy(_trafficSpawnerActual.gameObject);
            }

            if (_trafficUnspawner != null)
            {
                Destroy(_trafficUnspawner.gameObject);
            }

            Destroy(GameObject.Find("TrafficCarsContainer"));
        }

        void OnManagerLoaded()
        {
            // The spawner and unspawner are only created in free and career modes. The player
            // finder, traffic lights and license plates below run in every mode.
            if (GameController.Instance.gameMode == GameMode.FREE_MODE || GameController.Instance.gameMode == GameMode.CAREER_MODE)
            {
                if (_trafficSpawnerActual == null)
                {
                    _trafficSpawnerActual = Instantiate(spawnerPrefab).GetComponent<TSTrafficSpawner>();
                    // If the scene has no vehicle group, this cleared array stays in place and
                    // InitializeOnAwake is not called.
                    Array.Clear(_trafficSpawnerActual.cars, 0, _trafficSpawnerActual.cars.Length);

                    string vehicleGroupId = routeSceneController.CurrentScene.vehicleGroupId;
                    VehicleGroup vehicleGroup = GameController.Instance.database.GetVehicleGroup(vehicleGroupId);

                    if(vehicleGroup != null)
                    {
                        // Slots follow the group's order, and a vehicleId with no matching prefab
                        // leaves its slot null. Example: a group of [busA, unknown, carB] gives
                        // [busA entry, null, carB entry].
                        _trafficSpawnerActual.cars = new TSTrafficSpawner.TSSpawnVehicles[vehicleGroup.Vehicles.Count];
                        for(int i=0; i< vehicleGroup.Vehicles.Count; i++)
                        {
                            Core.Vehicle vehicle = vehicleGroup.Vehicles[i];
                            GameObject prefab = null;
                            
                            if (vehicleDictionary.TryGetValue(vehicle.vehicleId, out prefab))
                            {
                                var v = new TSTrafficSpawner.TSSpawnVehicles();
                                v.cars = prefab;
                                v.frequency = vehicle.frequency;
                                _trafficSpawnerActual.cars[i] = v;
                            }
                        }

                        _trafficSpawnerActual.InitializeOnAwake();
                    }
                    
                    // Parenting at the camera's origin makes spawning and unspawning follow the
                    // view.
                    _trafficSpawnerActual.transform.SetParent(Camera.main.transform);
                    _trafficSpawnerActual.transform.localPosition = Vector3.zero;
                    _trafficSpawnerActual.transform.localRotation = Quaternion.identity;
                }

                if (_trafficUnspawner == null)
                {
                    _trafficUnspawner = Instantiate(unspawnerPrefab).GetComponent<TSTrafficUnspawner>();
                    _trafficUnspawner.transform.SetParent(Camera.main.transform);
                    _trafficUnspawner.transform.localPosition = Vector3.zero;
                    _trafficUnspawner.transform.localRotation = Quaternion.identity;
                }

                // Automation needs a live spawner, so outside free and career modes it never
                // starts.
                if (_trafficAutomater != null && _trafficSpawnerActual != null)
                {
                    _trafficAutomater.StartAutomation(_trafficSpawnerActual);
                }
            }

            BUSSIDPlayerFinder playerFinder = _gc.playerBus.GetComponent<BUSSIDPlayerFinder>();

            if (playerFinder != null)
            {
                playerFinder.enabled = true;
            }

            if (LoadTrafficLights != null)
            {
                LoadTrafficLights();
            }

            if (SetupLicensePlates != null)
            {
                SetupLicensePlates();
            }
        }

        void OnPlayerCranedToPosition(GameplayEvent.CranePlayerToPosition eve)
        {
            // With no unspawner, OnFinish is called at once; otherwise it is passed to
            // UnspawnCarInPerimeter together with the position.
            if (_trafficUnspawner != null)
            {
                _trafficUnspawner.UnspawnCarInPerimeter(eve.Position, eve.OnFinish);
            }
            else
            {
                eve.OnFinish();
            }
        }
    }
}
