/*
 * Lets the player pick how much fuel to add with a slider, shows the litres and the price, and
 * starts the refill through callbacks supplied by the owner. Enabling the menu pauses the game and
 * refreshes the display, and disabling it restores the previous game state. The slider is held at
 * or above the current fuel level, and the gap becomes the amount needed. When the game mode
 * reports IsPayBuyFuel, paying goes through a BuyFuel gameplay event, and the ad button offers a
 * rewarded video whose reward calls OnPay(false). In other modes the refill starts straight away.
 */
using UnityEngine;
using UnityEngine.UI;

public class FuelMenu : MonoBehaviour
{
    

    public Slider slider;
    public Text totalFuelText;
    public Text totalPriceText;
    public Button cancelButton;
    public Button payButton;
    public Button adButton;

    private float _capacity;
    private float _fuelLevel;
    /// <summary>
    /// Slider value minus the current level, recomputed by Initialize and OnSliderChanged; OnPay
    /// does nothing while it is zero or less.
    /// </summary>
    private float _fuelNeeded;

    /// <summary>
    /// Invoked without a null check by OnMenuClose, so the owner must assign it before any pay or
    /// close path runs.
    /// </summary>
    public System.Action OnCloseMenu;
    /// <summary>
    /// Receives a price and a fuel level; every refill path invokes it without a null check, so it
    /// must be assigned before paying.
    /// </summary>
    public System.Action<float, float> StartRefill;

    public FuelMenu()
    {
    }

    public float Capacity
    {
        get => _capacity;
        set
        {
            _capacity = value;
            // The maximum is rounded to a whole number, so a capacity of 79.6 gives a slider
            // maximum of 80.
            slider.maxValue = Mathf.RoundToInt(_capacity);
        }
    }

    public float CurrentLevel
    {
        get => _fuelLevel;
        set
        {
            _fuelLevel = value;
            // Once Start has added the listener, a changed slider value fires onValueChanged,
            // which recomputes the amount needed and the texts.
            slider.value = _fuelLevel;
        }
    }

    public float FuelNeeded => _fuelNeeded;

    void Start()
    {
        _capacity = 0;
        slider.onValueChanged.AddListener(OnSliderChanged);
    }
    void OnEnable()
    {
        // Pauses on enable; OnDisable undoes it through GameState.Back().
        GameController.Instance.GameState = BusSimulator.Modules.GameState.ON_PAUSED;
        Initialize();
    }

    private void OnDisable()
    {
        GameController.Instance.GameState = GameController.Instance.GameState.Back();
    }

    void Initialize()
    {
        // Lifts the slider up to the current level so the amount needed is never negative. For
        // example, with level 30 and slider 20, the slider becomes 30 and the amount needed is 0.
        if (slider.value < _fuelLevel)
        {
            slider.value = _fuelLevel;
        }

        _fuelNeeded = slider.value - _fuelLevel;
        // "{0,3:0}" rounds to a whole number and right-aligns it in three characters, so 12.6
        // shows as " 13 L".
        totalFuelText.text = string.Format("{0,3:0}", _fuelNeeded) + " L";
        // The price is litres times the per-litre price of "solar" fuel, rounded and padded to
        // five characters. For example, 10 L at 5 shows as "   50".
        totalPriceText.text = string.Format("{0,5:0}", ((slider.value - _fuelLevel) * Database.GetFuel("solar").price));
        
        // The ad button is shown only in the pay-to-buy mode, where WatchRewardedAd actually plays
        // an ad.
        if (GameController.Instance.gameMode.IsPayBuyFuel())
            adButton.gameObject.SetActive(true);
        else
            adButton.gameObject.SetActive(false);
    }

    public void OnMenuClose()
    {
        OnCloseMenu();
    }

    public void OnPay(bool useMoney)
    {
        // With nothing to add, pressing pay neither closes the menu nor refills.
        if (_fuelNeeded > 0)
        {
            if (GameController.Instance.gameMode.IsPayBuyFuel())
            {
                // Both the success and the error callback below hide this loading screen again.
                EventManager.TriggerEvent(new UIEvent.ShowLoading("processing payment"));
                
                // The event carries the fuel id, the current level, the amount and whether money
                // is spent, plus a result callback and an error callback. Either callback closes
                // the menu.
                EventManager.TriggerEvent(new GameplayEvent.BuyFuel("solar", _fuelLevel, _fuelNeeded, useMoney, busBenzin =>
                {
                    EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                    OnMenuClose();

                    if (busBenzin.success)
                    {
                        // The cost handed on is the database price when money was spent and 0
                        // otherwise, which is the case for the rewarded-ad path.
                        var cost = useMoney
                            ? Database.GetFuel("solar").price
                            : 0;
                        StartRefill(cost, busBenzin.currentFuel);
                    }
                    else
                    {
                        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
                        {
                            mode = PopupMode.Notification,
                            title = "fbwarning_title",
                            message = "popup_buyfuel_failed",
                            actions = new System.Collections.Generic.List<PopupAction>
                            {
                                new PopupAction("popup_ok")
                            }
                        }));
                    }
                }, () =>
                {
                    // A failed request ends the same way as an unsuccessful result: the menu
                    // closes and the same notification popup appears.
                    OnMenuClose();
                    EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                    EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
                    {
                        mode = PopupMode.Notification,
                        title = "fbwarning_title",
                        message = "popup_buyfuel_failed",
                        actions = new System.Collections.Generic.List<PopupAction>
                        {
                            new PopupAction("popup_ok")
                        }
                    }));
                }));
            }
            else
            {
                OnMenuClose();
                // Outside the pay-to-buy mode the refill starts at once, with -1 in place of the
                // fuel level that the purchase result would supply.
                StartRefill(Database.GetFuel("solar").price, -1);
            }
        }
    }

    public void OnSliderChanged(float value)
    {
        // Reads slider.value afterwards rather than the argument, so a value below the current
        // level is replaced by the clamped one.
        if (value < _fuelLevel)
        {
            slider.value = _fuelLevel;
        }

        _fuelNeeded = slider.value - _fuelLevel;
        
        totalFuelText.text = string.Format("{0,3:0}", _fuelNeeded) + " L";
        totalPriceText.text = string.Format("{0,5:0}", (slider.value - _fuelLevel) * Database.GetFuel("solar").price);
    }

    private void RemoveTapdaqDelegates()
    {
        // Detaches all five handlers. It is also the loading screen's cancel action, the OnError
        // handler and the "Close" popup action, so each way of abandoning the ad clears the
        // subscriptions.
        TapdaqController.AdAvailable -= LoadAdSuccess;
        TapdaqController.AdNotAvailable -= LoadAdFailed;
        TapdaqController.OnRewarded -= OnVideoRewarded;
        TapdaqController.OnError -= RemoveTapdaqDelegates;
        TapdaqController.AdDidDisplay -= CloseAdLoader;
    }

    public void WatchRewardedAd()
    {
        if (GameController.Instance.gameMode.IsPayBuyFuel())
        {
            // Each handler is removed before it is added, so repeated calls, such as "Retry" from
            // the popup, leave exactly one subscription per event.
            TapdaqController.AdAvailable -= LoadAdSuccess;
            TapdaqController.AdAvailable += LoadAdSuccess;
            TapdaqController.AdNotAvailable -= LoadAdFailed;
            TapdaqController.AdNotAvailable += LoadAdFailed;
            TapdaqController.AdDidDisplay -= CloseAdLoader;
            TapdaqController.AdDidDisplay += CloseAdLoader;
            TapdaqController.OnRewarded -= OnVideoRewarded;
            TapdaqController.OnRewarded += OnVideoRewarded;
            TapdaqController.OnError -= RemoveTapdaqDelegates;
            TapdaqController.OnError += RemoveTapdaqDelegates;

            // A ready video is shown at once. Otherwise a cancellable loading screen appears and a
            // load is requested, and LoadAdSuccess shows the ad when it arrives.
            if (TapdaqController.IsRewardedVideoReady())
            {
                TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
            }
            else
            {
                EventManager.TriggerEvent(new UIEvent.ShowLoading("Loading ad", LoadingMode.Ad, true, RemoveTapdaqDelegates));
                TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
            }
        }
        else
        {
            // Outside the pay-to-buy mode no ad is needed, and the refill starts directly as in
            // OnPay.
            OnMenuClose();
            StartRefill(Database.GetFuel("solar").price, -1);
        }
    }

    private void LoadAdSuccess(Tapdaq.TDAdEvent e)
    {
        // Only this handler detaches; the display, reward and failure handlers stay attached for
        // the rest of the ad flow.
        TapdaqController.AdAvailable -= LoadAdSuccess;

        // If the menu was closed while the ad loaded, the loaded ad is not shown.
        if (gameObject.activeSelf)
        {
            TapdaqController.ShowAd(e.GetTypeOfEvent());
        }

    }

    private void LoadAdFailed(Tapdaq.TDAdEvent e)
    {
        if (e.IsRewardedVideoEvent())
        {
            // When the ad settings allow a fallback, a failed rewarded video falls back to an
            // interstitial. A ready interstitial is shown now. Otherwise a load is requested while
            // LoadAdFailed stays attached, so an interstitial failure reaches the branch below and
            // a success reaches LoadAdSuccess, which shows the ad by its event type.
            if (GameController.Instance.database.adSetting.enableRvToInterFallback)
            {
                if (TapdaqController.IsInterstitialReady())
                {
                    TapdaqController.AdNotAvailable -= LoadAdFailed;
                    TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeInterstitial);
                }
                else
                {
                    TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeInterstitial);
                }
            }
            else
            {
                // With no fallback allowed, the attempt ends: the handlers detach, the loader
                // hides and the retry dialog opens.
                RemoveTapdaqDelegates();
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                PopRetryDialog();
            }
        }
        else if (e.IsInterstitialEvent())
        {
            // A failed interstitial ends the attempt the same way as a rewarded failure with no
            // fallback.
            RemoveTapdaqDelegates();
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            PopRetryDialog();
        }
    }

    private void PopRetryDialog()
    {
        // "Retry" re-runs WatchRewardedAd, which re-subscribes every handler; "Close" only
        // detaches them.
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
        {
            mode = PopupMode.Error,
            title = "Error",
            message = "Can't load ad",
            actions = new System.Collections.Generic.List<PopupAction>
                            {
                                new PopupAction("Retry", WatchRewardedAd),
                                new PopupAction("Close", RemoveTapdaqDelegates)
                            }
        }));
    }

    private void CloseAdLoader(Tapdaq.TDAdEvent e)
    {
        // Hides the ad loading screen once the ad is on screen, and detaches so later displays
        // leave the loader alone.
        TapdaqController.AdDidDisplay -= CloseAdLoader;
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
    }

    private void OnVideoRewarded()
    {
        // Detaches before paying. The reward counts as payment without money, so OnPay(false)
        // makes the purchase with a cost of 0.
        TapdaqController.OnRewarded -= OnVideoRewarded;
        RemoveTapdaqDelegates();

        OnPay(false);
    }
}
