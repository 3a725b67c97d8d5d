/*
 * Drives the menu header: it shows the player's name, cash prefixed with "Rp." and stamina, a
 * PlayFab login icon and a side-job badge, and sends its buttons to other menus through Holder.
 * Awake subscribes to player-data UI events and fills the header from locally held state, then
 * asks the backend for the side-job count and stamina when logged in. Start registers the float
 * unit button with the greedy manager, and OnDestroy undoes that. While side jobs are pending,
 * Update runs two timers that make the side-job button shake at intervals and play a sound only
 * while the main menu is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Menu;
using DG.Tweening;
using PlayFab;
using BusSimulator;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab.ClientModels;

public class HeaderMenu : MenuController
{       
    [SerializeField] private Text playerName;
    [SerializeField] private Text playerMoney;
    
    [Header("Navigations")]
    [SerializeField] private Button floatUnitButton;
    [SerializeField] private Button leaderboardButton;
    [SerializeField] private Button sideJobButton;
    [SerializeField] private Button profileButton;
    [SerializeField] private Button addMoneyButton;
    [Space(10)]
    [SerializeField] private GameObject Notif;
    [SerializeField] private Text AvailableSideJobsText;

    [SerializeField] private GameObject LeaderboardMenu;

    [SerializeField] private Image LoggedInIcon;

    [Header("Stamina")]
    [SerializeField] private TTCountdown panelEnergy = null;

    [Space(10)]
    public GameObject pageNavigation;
    public Image NotLoginIcon;
    
    [Header("Animations")]
    public float intervalSideJob;
    public float intervalSideJobSound;
    public AudioClip sideJobSound;
    public AudioSource audioSource;

    GameController _gc;
    GameObject garage = null;
    Animator sideJobAnimator;
    /// <summary>
    /// Seconds since the silent shake cycle last restarted; Update compares it against both
    /// intervals.
    /// </summary>
    float sideJobTimerSilent;
    /// <summary>
    /// Seconds since the side-job sound last played; reset each time the sound plays.
    /// </summary>
    float sideJobTimerSound;

    /// <summary>
    /// Taken from the parent in Start; until then AnimateSideJobButton plays no sound.
    /// </summary>
    private MenusHolder menusHolder;
    
    private void Awake()
    {
        _gc = GameController.Instance;
        // Removed again in OnDestroy, so the handler does not outlive this object.
        EventManager.AddListener<UIEvent.SetPlayerDataUI>(UpdatePlayerInfo);

        leaderboardButton.onClick.AddListener(LeaderBoardBtnOnClick);
        sideJobButton.onClick.AddListener(SideJobButtonOnClick);
        addMoneyButton.onClick.AddListener(AddMoneyButtonOnClick);
        profileButton.onClick.AddListener(AwakeButtonOnClick);

        sideJobAnimator = sideJobButton.gameObject.GetComponent<Animator>();
        sideJobTimerSilent = sideJobTimerSound = 0;

        ResetData();        
    }

    private void OnDestroy()
    {
        EventManager.RemoveListener<UIEvent.SetPlayerDataUI>(UpdatePlayerInfo);
        _gc.greedyManager.isFloatUnitApplied = false;
        _gc.greedyManager.UnregisterFloatUnit(floatUnitButton);
    }

    private void Start()
    {
        // The two callbacks let the greedy manager show or hide the button; OnDestroy clears
        // isFloatUnitApplied and unregisters it.
        _gc.greedyManager.RegisterFloatUnit(
            floatUnitButton,
            _gc.greedyManager.getUnitID("MenuFloat"),
            () => floatUnitButton.gameObject.SetActive(true),
            () => floatUnitButton.gameObject.SetActive(false)
        );

        // Opening this header marks the game state as not started.
        GameController.Instance.GameState = BusSimulator.Modules.GameState.NOT_STARTED;

        menusHolder = transform.parent.GetComponent<MenusHolder>();
    }

    /// <summary>
    /// When ticked, the next Update sets the player's cash to zero and unticks it, so it acts once
    /// per tick.
    /// </summary>
    public bool debugDuit;
    private void Update()
    {
        if(debugDuit)
        {
            GameController.Instance.player.cash = 0;
            debugDuit = false;
        }

        // Either a visible badge or a count text other than "0" counts as pending side jobs.
        if (Notif.activeInHierarchy || AvailableSideJobsText.text != "0")
        {
            // Example with intervalSideJob 2 and intervalSideJobSound 5: the button is still until
            // 2 s, shakes from 2 s, gets the sound at 5 s, and on the frame after that the silent
            // timer resets, so the cycle repeats about every 5 s.
            sideJobTimerSilent += Time.deltaTime;
            sideJobTimerSound += Time.deltaTime;

            if (sideJobTimerSilent >= intervalSideJob)
            {
                AnimateSideJobButton(false);
            }
            else
            {
                sideJobAnimator.SetBool("isShake", false);
            }

            // The sound resets only its own timer. On the next frame the silent timer is past the
            // sound interval too, so the final else resets it and ends the shake; before that the
            // shake lasts.
            if (sideJobTimerSound >= intervalSideJobSound)
            {
                AnimateSideJobButton(true);
                sideJobTimerSound = 0;
            } else if (sideJobTimerSilent < intervalSideJob) {
                sideJobAnimator.SetBool("isShake", false);
            }
            else if (sideJobTimerSilent >= intervalSideJobSound)
                sideJobTimerSilent = 0;
        }
        else
        {
            // Restarting both timers means that when side jobs appear again, the first shake comes
            // a full interval later.
            sideJobTimerSilent = 0;
            sideJobTimerSound = 0;
        }
    }
    
    /// <summary>
    /// Reloads the player's stamina from the server and counts down from it.
    /// </summary>
    public void SetAvailableStamina() =>
        EventManager.TriggerEvent(new BackendEvent.GetAvailableStamina(
            () => panelEnergy.StartUpdateStamina(new TTCountdown.StartCountdownRequest
            {
                Stamina = GameController.Instance.player.Stamina,
                MaxStamina = GameController.Instance.player.MaxStaminaRecharge,
                StaminaRechargeRate = GameController.Instance.player.StaminaRechargeRate,
                SecondsToRecharge = GameController.Instance.player.SecondsToRecharge,
                OnUpdate = stamina => { }
            }), null
        ));

    /// <summary>
    /// A negative value, the default, fetches the count from the backend and sets the text and
    /// badge in the callback; zero or more is shown as given.
    /// </summary>
    public void SetAvailableSideJobs(int value = -1)
    {
        if (value < 0)
        {
            EventManager.TriggerEvent(new BackendEvent.CheckAvailableSideJobs(
                result =>
                {
                    if (AvailableSideJobsText != null)
                    {
                        AvailableSideJobsText.text = result.ToString();
                        if(Notif != null)
                        {
                            Notif.SetActive(result > 0);
                        }
                    }
                    else if (Notif != null)
                        Notif.SetActive(false);
                },
                null
            ));
        }
        else
        {
            if(AvailableSideJobsText != null)
                AvailableSideJobsText.text = value.ToString();
        }

        // For the default -1 this hides the badge at once; the backend callback then sets it from
        // the fetched count.
        if (value > 0)
        {
            Notif.SetActive(true);
        }
        else
        {
            Notif.SetActive(false);
        }

    }

    /// <summary>
    /// Handles three kinds of event: name only, currency only, or everything (name, cash and
    /// stamina).
    /// </summary>
    private void UpdatePlayerInfo(UIEvent.SetPlayerDataUI e)
    {
        Debug.Log("currencyOnly: " + e.CurrencyOnly + " nameOnly:" + e.NameOnly);
        if(e.PlayerData != null)
        {
            Debug.Log("currency: " + e.PlayerData.cash);
        }

        if(e.Name != null)
        {
            Debug.Log("name: " + e.Name);            
        }

        if (e.NameOnly)
        {
            // An empty name leaves the current name in place.
            if (!e.Name.Equals(string.Empty))
                playerName.text = e.Name;
        }
        else if (e.CurrencyOnly)
        {
            // A cash of -1 means unchanged and is skipped. The format groups thousands, so 1500000
            // shows as "Rp. 1,500,000" where the current culture uses commas.
            if (e.PlayerData.cash != -1)
                playerMoney.text = "Rp. " + e.PlayerData.cash.ToString("#,##0");
            if (e.PlayerData.gold != -1)
            {
            }
        }
        else
        {
            if (!e.Name.Equals(string.Empty))
                playerName.text = e.Name;
            if (e.PlayerData != null)
            {
                playerMoney.text = "Rp. " + e.PlayerData.cash.ToString("#,##0");
                panelEnergy.FillStamina(e.PlayerData.Stamina);
            }
        }
        
        // Runs for every kind of event, so the login icon follows each player-data refresh.
        UpdateLoggedInIcon();
    }

    public void UpdateLoggedInIcon()
    {
        // Exactly one of the two icons is active at a time.
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            NotLoginIcon.gameObject.SetActive(false);
            LoggedInIcon.gameObject.SetActive(true);
        }
        else
        {
            NotLoginIcon.gameObject.SetActive(true);
            LoggedInIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reads only locally held values, so it works before any backend call.
    /// </summary>
    public void DisplayPlayerInfo()
    {
        playerName.text = BusSimulator.BackendController.AccountController.Instance.PlayerName;
        playerMoney.text = "Rp. " + GameController.Instance.player.cash.ToString("#,##0");
        panelEnergy.FillStamina(GameController.Instance.player.Stamina);
    }

    /// <summary>
    /// Called from Awake, and public so the whole header can be refreshed again later.
    /// </summary>
    public void ResetData()
    {
        DisplayPlayerInfo();
        UpdateLoggedInIcon();
        
        // The side-job count and the stamina come from the backend, so they are requested only
        // when logged in to PlayFab.
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            SetAvailableSideJobs();
            SetAvailableStamina();
        }
    }

    public override void Show()
    {
        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }

    public void AnimateSideJobButton(bool withSound)
    {
        if (sideJobAnimator != null)
        {
            // Sound plays only while the current menu is MainMenu; otherwise the button just
            // shakes.
            if(withSound && menusHolder != null)
            {
                MenuModel model = menusHolder.GetCurrentMenu();
                if(model != null && model.Id == "MainMenu")
                {
                    if (audioSource == null)
                        audioSource = Camera.main.GetComponentInChildren<AudioSource>();

                    if (audioSource != null)
                    {
                        // Skipping while the source is playing keeps sounds from overlapping, even
                        // when it plays something other than the side-job sound.
                        if (!audioSource.isPlaying)
                            audioSource.PlayOneShot(sideJobSound);
                    }
                }
            }

            sideJobAnimator.SetBool("isShake", true);
        }
    }

    #region Navigator

    private void LeaderBoardBtnOnClick()
    {        
        Holder.Goto("LeaderboardMenu");
    }

    private void SideJobButtonOnClick()
    {        
        Holder.Goto("SideJobMenu");
    }

    /// <summary>
    /// Adding money leads to the side-job menu, the same target as the side-job button.
    /// </summary>
    private void AddMoneyButtonOnClick()
    {        
        Holder.Goto("SideJobMenu");
    }

    /// <summary>
    /// Bound to the profile button in Awake.
    /// </summary>
    private void AwakeButtonOnClick()
    {        
        Holder.Goto("ProfileMenu");
    }

    #endregion

}
