/*
 * Copies the day-night controller's hour and minute into two texts every frame, zero-padded to two
 * digits (7 shows as 07), and hides itself at start when the player's time cycle setting is off.
 */
using TMPro;
using UnityEngine;

public class WorldClock : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI hourText;
    [SerializeField] private TextMeshProUGUI minuteText;
    private DayNightController todController;
    private BusSimulator.Core.GameSettings _playerSettings;

    private void Start()
    {
        todController = GameController.Instance.todController;
        _playerSettings = GameController.Instance.player.settings;

        if (!_playerSettings.timeCycle)
        {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        hourText.text = todController.worldTimeHour.ToString("D2");
        minuteText.text = todController.minutes.ToString("D2");
    }
}
