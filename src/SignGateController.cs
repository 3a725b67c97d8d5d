/*
 * Each time the player spawns on a portal, shows or hides the gate sign, and when it is shown puts
 * the current track label on its welcome text.
 */
using BusSimulator.Modules;
using UnityEngine;

public class SignGateController : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshPro GateWelcomeText;

    void Awake()
    {
        // Subscribing in Awake keeps the listener while the object is inactive, so a later event
        // can show the sign again.
        EventManager.AddListener<GameplayEvent.PlayerSpawnedOnPortal>(OnPlayerSpawnedOnPortal);
    }

    void OnDestroy()
    {
        EventManager.RemoveListener<GameplayEvent.PlayerSpawnedOnPortal>(OnPlayerSpawnedOnPortal);
    }

    void OnPlayerSpawnedOnPortal(GameplayEvent.PlayerSpawnedOnPortal eve)
    {
        if (eve.Properties.HasGate)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
            return;
        }

        var weatherPositionString = eve.Properties.CurrentTrackLabel;
        GateWelcomeText.text = weatherPositionString;
    }
}
