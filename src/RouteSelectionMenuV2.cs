/*
 * Runs a three-step tab wizard for choosing a route on mapMenu. Every tab click goes through
 * ManageTab, which sets CurrentTab and updates the arrows and the detail panel. The next arrow
 * refuses to advance until the required city is chosen. The go flow copies the selected track into
 * GameController and starts the game through gameMode. Enabling the menu hooks the
 * continue-previous-game path, and disabling it clears the selection.
 */
using BusSimulator;
using BusSimulator.Modules;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Menu;
using PlayFab;

public class RouteSelectionMenuV2 : MenuController
{

    /// <summary>
    /// The values are used as indices into tabButton, so the declaration order must match the order
    /// of the tab buttons.
    /// </summary>
    public enum TabType
    {
        Source,
        Destination,
        Ready
    }

    public MapMenu mapMenu;
    public RectTransform tabPanel;
    public Button[] tabButton;
    public Color tabSelected;
    public Color tabNormal;
    public Button nextTabButton;
    public Button previousTabButton;
    [Tooltip("Button to start the game")]
    public Button goButton;
    public Button resetButton;
    public RouteDetailMenu detailPanel;
    public MultiplayerLobby MultiplayerMenu;

    private int _currentTab = 0;
    private GameController _gc;

    public int CurrentTab
    {
        get
        {
            return _currentTab;
        }
        set
        {
            // The old tab's colour is restored before the index changes. The new tab is made
            // interactable and highlighted, and it stays clickable until Initialize disables all
            // tabs again. Example: moving from 0 to 2 resets tab 0's colour and enables and
            // highlights tab 2.
            ChangeButtonNormalColor(tabButton[_currentTab], tabNormal);
            _currentTab = value;
            tabButton[_currentTab].interactable = true;
            ChangeButtonNormalColor(tabButton[_currentTab], tabSelected);
        }
    }

    void Awake()
    {
        _gc = GameController.Instance;
        for (int i = 0; i < tabButton.Length; i++)
        {
            // A per-iteration copy, so each closure calls ManageTab with its own index and not the
            // loop's final value.
            int captured = i;
            tabButton[i].onClick.AddListener(delegate
            {
                ManageTab(captured);
            });
        }
        resetButton.onClick.AddListener(ResetButtonOnClick);        
        previousTabButton.onClick.AddListener(PreviousTabButtonOnClick);
        nextTabButton.onClick.AddListener(NextTabButtonOnClick);        
    }

    void OnEnable()
    {
        EventManager.TriggerEvent(new UIEvent.ShowDisplayHeader(true, PlayFabClientAPI.IsClientLoggedIn()));
        Holder.SetupNavigator(MenusHolder.NavigatorType.Back);
        // OnContinue is assigned before the saved state is loaded and the continue popup is shown,
        // so choosing to continue reaches ContinueGameplay.
        _gc.gameMode.OnContinue = ContinueGameplay;
        _gc.gameMode.LoadGameplayState();
        _gc.gameMode.ShowContinueGamePopup();
        
        if (_gc.gameMode == GameMode.MULTIPLAYER_MODE)
        {
            MultiplayerMenu.Show();
        }
        else
        {
            MultiplayerMenu.Hide();
        }
    }

    void Start()
    {
        Initialize();
    }

    void OnDisable()
    {
        ResetSelection();
    }

    private void Initialize()
    {
        for (int i = 0; i < tabButton.Length; i++)
        {
            tabButton[i].interactable = false;
        }
        // Clicking tab 0 through its listener runs ManageTab(0), which re-enables and selects it
        // after all tabs were disabled above.
        tabButton[0].onClick.Invoke();
        previousTabButton.gameObject.SetActive(false);
    }

    private void ManageTab(int index)
    {        
        CurrentTab = index;
        // Keeps the arrow cursor in sync when a tab is clicked directly, so the previous arrow
        // steps back from the tab on screen.
        tryChangeTab = index;

        // The first tab shows only the next arrow, the last shows only the previous arrow, and
        // middle tabs show both. With three tabs, index 1 is the only middle tab.
        if (CurrentTab == 0)
        {
            previousTabButton.gameObject.SetActive(false);
            nextTabButton.gameObject.SetActive(true);
        }
        else if (CurrentTab > 0 && CurrentTab < tabButton.Length - 1)
        {
            previousTabButton.gameObject.SetActive(true);
            nextTabButton.gameObject.SetActive(true);
        }
        else
        {
            previousTabButton.gameObject.SetActive(true);
            nextTabButton.gameObject.SetActive(false);
        }
        if (CurrentTab == (int)TabType.Ready)
        {
            // Entering the Ready tab fills the detail panel with the current shortest path and the
            // world map's distance results.
            detailPanel.CityList = mapMenu.ShortestPath;
            detailPanel.DistanceList = GameController.Instance.database.worldMap.DistanceResult;
            detailPanel.SetVisible(true);
        }
        else
        {
            detailPanel.SetVisible(false);
        }
    }

    private void ChangeButtonNormalColor(Button b, Color color)
    {
        ColorBlock cb = b.colors;
        cb.normalColor = color;
        b.colors = cb;
    }

    public delegate void _OnClickReadyAction();
    public _OnClickReadyAction OnClickReadyAction;

    public void OnClickReady(bool isContinue)
    {        
        // Disabled so a second tap cannot start another game. Both StartGame callbacks turn it
        // back on, and only the second also hooks OnContinue again and closes the menu.
        goButton.interactable = false;
        PrepareMapData();

        if(OnClickReadyAction != null)
        {
            OnClickReadyAction();
        }

        _gc.gameMode.StartGame(isContinue, delegate () {
            goButton.interactable = true;
        }, delegate () {
            goButton.interactable = true;
            _gc.gameMode.OnContinue = ContinueGameplay;
            Finish();
        });
    }

    public void PrepareMapData()
    {
        GameController.Instance.playerTracks = mapMenu.SelectedTrack;
        GameController.Instance.minimapIDs = mapMenu.SelectedMinimapList;
    }

    public void ContinueGameplay()
    {
        // Unsubscribes first, so this handler runs once per hook-up. OnEnable or OnClickReady
        // registers it again.
        _gc.gameMode.OnContinue -= ContinueGameplay;
        var route = _gc.gameMode.LastRoute;
        // Recomputes the path between the last route's cities, passing the destination before the
        // source, to rebuild the track before starting in continue mode.
        var distance = _gc.database.worldMap.shortest_path(route.destinationCity, route.sourceCity);
        mapMenu.GetDetailTrack(distance);
        OnClickReady(true);
    }

    public delegate void _OnResetSelection();
    public _OnResetSelection OnResetSelection;

    public void ResetSelection()
    {
        Initialize();
        mapMenu.SourceCity = null;
        mapMenu.DestinationCity = null;
        mapMenu.ClearLine();
        goButton.interactable = true;
        if(OnResetSelection != null)
        {
            OnResetSelection();
        }
    }

    public void MoveResetButton(bool right)
    {
        // Moves the button to one of two top corners. Right anchors it top-right at (-50, -90),
        // and left anchors it top-left at (50, -130).
        RectTransform r = resetButton.GetComponent<RectTransform>();
        float y;
        if (right)
        {
            r.anchorMin = new Vector2(1, 1);
            r.anchorMax = new Vector2(1, 1);
            y = -90;
            r.anchoredPosition = new Vector2(-50, y);
        }
        else
        {
            r.anchorMin = new Vector2(0, 1);
            r.anchorMax = new Vector2(0, 1);
            y = -130;
            r.anchoredPosition = new Vector2(50, y);
        }


    }

    public override void Show()
    {
        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        Debug.Log("route hide");
        gameObject.SetActive(false);
    }

    private void ResetButtonOnClick()
    {
        ResetSelection();
    }

    /// <summary>
    /// The tab the arrows would move to next. It is kept separate from CurrentTab so a blocked move
    /// can be undone without touching the displayed tab.
    /// </summary>
    private int tryChangeTab = 0;
    public void NextTabButtonOnClick()
    {        
        tryChangeTab = CurrentTab;
        tryChangeTab++;
        // Clamped so pressing next on the last tab re-clicks that tab rather than indexing past
        // the array.
        if(tryChangeTab >= tabButton.Length)
        {
            tryChangeTab = tabButton.Length - 1;
        }

        if(tryChangeTab == (int)TabType.Destination)
        {
            // A destination cannot be chosen before a source, nor Ready reached before a
            // destination. Example: on tab 0 with no source, the cursor goes to 1, drops back to
            // 0, and nothing is clicked.
            if(mapMenu.SourceCity == null)
            {
                tryChangeTab--;
                return;
            }
        }
        else if(tryChangeTab == (int)TabType.Ready)
        {
            if(mapMenu.DestinationCity == null)
            {
                tryChangeTab--;
                return;
            }
        }

        tabButton[tryChangeTab].onClick.Invoke();
    }

    private void PreviousTabButtonOnClick()
    {
        tryChangeTab--;
        // Clamped at 0, so pressing previous on the first tab just clicks tab 0 again.
        if(tryChangeTab < 0)
        {
            tryChangeTab = 0;
        }

        tabButton[tryChangeTab].onClick.Invoke();
    }
}
