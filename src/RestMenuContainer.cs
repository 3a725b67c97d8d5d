/*
 * Implements the in-game pause overlay. Enabling it marks the game paused, wires the buttons, and
 * picks a multiplayer or local layout depending on whether the player is in a Photon room.
 * Disabling it unwires every button and resumes the game. An optional ad float unit, registered
 * through the greedy manager, grows or shrinks the panel to make room for its button.
 */
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Modules;

public class RestMenuContainer : MonoBehaviour
{

    public RectTransform panel;
    public Button closeButton;
    public Button backButton;
    public Button settingButton;
    public Button exitButton;
    public Button exitMultiplayerButton;
    public Button floatUnitButton;
    public Button reportLiveryButton;
    public UIPositioner uiPositioner;

    private UIController _uiManager;
    private GreedyManager _ggManager;
    private GameController _gc;

    /// <summary>
    /// Mirrors whether the float unit button is currently shown. Only ShowFloatUnit writes it.
    /// </summary>
    private bool isFloatUnitOn = false;

    void Awake()
    {        
        _gc = GameController.Instance;
        _ggManager = _gc.greedyManager;
    }

    private void Start()
    {
        if (_ggManager.isGreedyAdsAvailable)
        {
            // The show and hide callbacks let the manager decide at runtime whether the unit
            // appears. When ads are unavailable, the unit is hidden immediately.
            _ggManager.RegisterFloatUnit(floatUnitButton,
                _ggManager.getUnitID("PauseFloat"),
                () => ShowFloatUnit(true),
                () => ShowFloatUnit(false), null);
        }
        else
        {
            ShowFloatUnit(false);
        }
    }

    void OnDestroy()
    {
        _ggManager.UnregisterFloatUnit(floatUnitButton);
    }

    private void ShowFloatUnit(bool on)
    {                
        Vector2 panelSize = panel.sizeDelta;
        if (on)
        {
            // The panel is 264.8 tall with the float unit and 200 without it, so the extra 64.8 is
            // the room the float button takes up.
            panelSize.y = 264.8f;
        }
        else
        {
            panelSize.y = 200;
        }
        panel.sizeDelta = panelSize;
        floatUnitButton.gameObject.SetActive(on);
        isFloatUnitOn = on;
    }

    void OnEnable()
    {
        _gc.GameState = GameState.ON_PAUSED;
        _uiManager = _gc.uiController;
        // Listeners are added on every enable. OnDisable removes them all, so repeated pause and
        // resume cycles never stack duplicate handlers.
        closeButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
        backButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
        settingButton.onClick.AddListener(() =>
        {
            _uiManager.GotoMenu(gameObject, _uiManager.settingMenu);
        });
        exitMultiplayerButton.onClick.AddListener(() =>
        {
            Debug.Log("Exit multiplayer game");
            // The multiplayer exit differs from the local exit only by calling ClearLastJoinedRoom
            // before ExitGame.
            BOContinue.ClearLastJoinedRoom();
            _uiManager.ExitGame();
        });
        exitButton.onClick.AddListener(() =>
        {
            _uiManager.ExitGame();
        });

        // The multiplayer layout requires both a Photon connection and a joined room. Being
        // connected without a room gets the local layout.
        if (PhotonNetwork.connected && PhotonNetwork.inRoom)
        {
            reportLiveryButton.gameObject.SetActive(true);
            reportLiveryButton.onClick.AddListener(ReportLiveryButton_OnClick);

            exitMultiplayerButton.gameObject.SetActive(true);
            exitButton.gameObject.SetActive(false);
            uiPositioner.SetPosition("multiplayer");
        }
        else
        {
            exitButton.gameObject.SetActive(true);
            exitMultiplayerButton.gameObject.SetActive(false);
            reportLiveryButton.gameObject.SetActive(false);
            uiPositioner.SetPosition("local");
        }
    }

    void OnDisable()
    {        
        closeButton.onClick.RemoveAllListeners();
        backButton.onClick.RemoveAllListeners();
        settingButton.onClick.RemoveAllListeners();
        exitButton.onClick.RemoveAllListeners();
        reportLiveryButton.onClick.RemoveAllListeners();
        exitMultiplayerButton.onClick.RemoveAllListeners();
        // The state history is cleared and NOT_STARTED is pushed before ON_GOING is set, so the
        // resumed game starts from a fresh state sequence.
        GameController.Instance.GameState.Clear();
        GameController.Instance.GameState.Push(GameState.NOT_STARTED);
        GameController.Instance.GameState = GameState.ON_GOING;
    }

    private void ReportLiveryButton_OnClick()
    {
        EventManager.TriggerEvent(new UIEvent.ShowLiveryReporter());
    }
}
