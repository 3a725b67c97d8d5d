/*
 * Opens the livery report menu and reloads its rows each time a ShowLiveryReporter event is
 * raised, listening from Start until the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BusSimulator.Modules.LiveryReporter
{
	public class LiveryReporterHolder : MonoBehaviour
	{
		public LiveryReporterMenu liveryReporterMenu;

		void Start()
		{
			EventManager.AddListener<UIEvent.ShowLiveryReporter>(OnShowLiveryReporter);
		}

		private void OnDestroy()
		{
			EventManager.RemoveListener<UIEvent.ShowLiveryReporter>(OnShowLiveryReporter);
		}

		// Update is called once per frame
		void Update()
		{
		}

		private void OnShowLiveryReporter(UIEvent.ShowLiveryReporter eve)
		{
			liveryReporterMenu.gameObject.SetActive(true);
			liveryReporterMenu.LoadLiveries();
		}
	}
}
