/*
 * Switches street-light objects on and off. The list is rebuilt from the StreetLight tag on each
 * SceneLoaded event. The day-night controller's TurnLight event drives the switching, and a route
 * fade-out reapplies the controller's current light state. Event-bus handlers are registered in
 * Awake and removed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StreetLightController : MonoBehaviour 
{
	private List<GameObject> _lightObjects = new List<GameObject> ();
	private DayNightController _todController;

	void Awake ()
	{
		EventManager.AddListener <GameplayEvent.SceneLoaded> (SetupLight);
		EventManager.AddListener <GameplayEvent.RouteSceneStartFadeOut> (SetDefault);
	}

	void Start () 
	{
		_todController = GameController.Instance.todController; 
		if (_todController != null) {
			_todController.TurnLight += TurnLight; 
		}
	}

	private void SetupLight (GameplayEvent.SceneLoaded e)
	{
		_lightObjects = GameObject.FindGameObjectsWithTag (TagManager.StreetLight).ToList ();
	}

	private void SetDefault (GameplayEvent.RouteSceneStartFadeOut evt)
	{
		TurnLight (_todController.IsLightTurnedOn); 
	}

	void OnDestroy ()
	{
		EventManager.RemoveListener <GameplayEvent.SceneLoaded> (SetupLight);
		EventManager.RemoveListener <GameplayEvent.RouteSceneStartFadeOut> (SetDefault);

		if (_todController != null) {
			_todController.TurnLight -= TurnLight; 
		}
	}

	private void TurnLight (bool on)
	{
		if (_lightObjects == null)
			return;

		// Drops entries whose objects were destroyed since the last scan, so SetActive is not
		// called on them.
		_lightObjects.RemoveAll (l => l == null); 
		for (int i = 0; i < _lightObjects.Count; i++) {
			_lightObjects [i].SetActive (on); 
		}
	}
}
