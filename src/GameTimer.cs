/*
 * Shows a countdown for multiplayer matches and disables itself in any other game mode. Start
 * reads the maximum duration for happy convoy or lodger chase from the game config. The coroutine
 * then refreshes the text every second with that duration minus the elapsed play time.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using BusSimulator.Modules;

public class GameTimer : MonoBehaviour {

    [SerializeField] TextMeshProUGUI TimerText;

    int maxDuration;
    void Start () {
        if (GameController.Instance.gameMode == GameMode.MULTIPLAYER_MODE)
        {
            if (GameMode.MULTIPLAYER_MODE.mode == MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY)
            {
                maxDuration = GameController.Instance.database.gameConfig.multiplayer.convoy.maxDuration;
            }
            else if(GameMode.MULTIPLAYER_MODE.mode == MultiplayerMode.MultiplayerGameMode.LODGER_CHASE)
            {
                maxDuration = GameController.Instance.database.gameConfig.multiplayer.lodger.maxDuration;
            }
            StartCoroutine(UpdateTimer());
        }

        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With maxDuration 600 and 125.4 seconds elapsed, 474.6 seconds remain and the text shows
    /// "00:07:54". Once the value is negative, the text keeps its last shown value.
    /// </summary>
    IEnumerator UpdateTimer()
    {
        yield return null;
        var waitForSeconds = new WaitForSeconds(1f);

        double timeElapsed = 0;

        while (true)
        {
           
            timeElapsed = maxDuration - GameMode.MULTIPLAYER_MODE.GetPlayTimeElapsed();
            if(timeElapsed >= 0)
            {
            System.TimeSpan t = System.TimeSpan.FromSeconds(timeElapsed);
            string answer = string.Format("{0:D2}:{1:D2}:{2:D2}",
                            t.Hours,
                            t.Minutes,
                            t.Seconds);
            TimerText.text = answer;
            }
            yield return waitForSeconds;
        }
    }
}
