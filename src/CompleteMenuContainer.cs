/*
 * End-of-trip summary panel. On enable it pauses the game and fills in the station name, travel
 * time and average and maximum speed, merging the state saved when the session started with this
 * session's values; on disable it removes the continue listener and resumes play. An optional ad
 * float-unit button is registered only when ads are available, and its shown or hidden callbacks
 * resize the panel height between 243 and 285.
 */
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Modules;

public class CompleteMenuContainer : MonoBehaviour {
    public RectTransform panel;
    public Text titleText;
    public Text infoText;
    public Text travelDurText;
    public Text avgSpeedText;
    public Text maxSpeedText;
    public Button continueButton;
    public Button menuButton;
    public Button floatUnitButton;

    private BusSpeedAnalyzer speedAnalyzer;
    private GameController _gc;

    private void Awake() {
        _gc = GameController.Instance;
        speedAnalyzer = _gc.playerBus.GetComponent<BusSpeedAnalyzer>();

        // Starts at the base height with the button hidden until the ad callback shows it.
        ShowFloatUnit(false);
    }

    private void Start() {
        if(_gc.greedyManager.isGreedyAdsAvailable) {
            ApplyFloatUnit();
        }
    }

    /// <summary>
    /// Unregisters the button even if ApplyFloatUnit never registered it.
    /// </summary>
    private void OnDestroy() {
        _gc.greedyManager.UnregisterFloatUnit(floatUnitButton);
    }

    private void ApplyFloatUnit() {
        _gc.greedyManager.RegisterFloatUnit(floatUnitButton, _gc.greedyManager.getUnitID("FreeFloat"), () => {
            ShowFloatUnit(true);
        }, () => {
            ShowFloatUnit(false);
        });
    }

    private void ShowFloatUnit(bool on) {
        Vector2 sizedelta = panel.sizeDelta;
        if (on) {
            sizedelta.y = 243f + 42f;
        }
        else {
            sizedelta.y = 243f;
        }

        panel.sizeDelta = sizedelta;
        floatUnitButton.gameObject.SetActive(on);
    }

    private void OnEnable() {
        JsonDatabase.GameplayState state = _gc.gameMode.StartState;

        // Added on each enable and removed in OnDisable, so repeated showings do not stack
        // listeners.
        continueButton.onClick.AddListener(() => {
            this.gameObject.SetActive(false);
        });

        infoText.GetComponent<MultilanguageText>().SetLanguageParam(new string[]{_gc.sceneController.CurrentScene.StationName});

        // A zero worldPosition when the session started means a new trip, so only this level's time
        // counts; a resumed trip adds its earlier part. For example 125.4 s rounds to 125, shown as
        // 2 min 5 s.
        float travelDur = state.worldPosition == Vector3.zero ? Time.timeSinceLevelLoad : state.travelDur + Time.timeSinceLevelLoad;
        travelDurText.GetComponent<MultilanguageText>().SetLanguageParam(new string[]{Mathf.FloorToInt(Mathf.Round(travelDur) / 60).ToString(), (Mathf.Round(travelDur) % 60).ToString()});

        // A plain mean of the average saved before this session and the current one, not weighted
        // by time.
        float avg = state.worldPosition == Vector3.zero ? speedAnalyzer.AverageSpeed : (state.avgSpeed + speedAnalyzer.AverageSpeed) / 2f;
        avgSpeedText.text = ": " + string.Format("{0,5:0.0} km/h", avg);

        // The larger of the saved maximum and this session's maximum, e.g. 72.5 saved and 80.1 now
        // shows 80.1.
        float max = speedAnalyzer.MaxSpeed > state.maxSpeed ? speedAnalyzer.MaxSpeed : state.maxSpeed;
        maxSpeedText.text = ": " + string.Format("{0,5:0.0} km/h", max);

        // The game stays paused until this panel is disabled.
        _gc.GameState = GameState.ON_PAUSED;
    }

    private void OnDisable() {
        continueButton.onClick.RemoveAllListeners();

        _gc.GameState = GameState.ON_GOING;
    }
}
