/*
 * Runs the side-job dialog. Each time it is enabled, it asks the backend through EventManager
 * events how many side jobs remain, then shows either the reward for the next job or a retry
 * popup. DoSideJob attaches handlers to TapdaqController's events and shows or loads a rewarded
 * video, falling back to an interstitial when the ad setting allows it. When the video reports a
 * reward, the handlers are detached and CheckReward sends the reward request. That request's
 * result ends in a popup that leads back through the menu holder. Handlers are also detached on ad
 * failure, on the error event and in OnDisable, so a late ad event does not reach this dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BusSimulator.BackendController;
using BusSimulator.Core;
using BusSimulator.Menu;
using Fabric.Answers;
using UnityEngine;
using UnityEngine.UI;

public class SideJobsDialog : MenuController
{
    public HeaderMenu Header;

    /// <summary>
    /// Filled by SetUI with the reward for the next side job; its type picks how UpahValueText is
    /// formatted.
    /// </summary>
    public Reward Reward;
    public Text UpahValueText, CeperanTersediaText, CeperanTungguNoticeText;
    /// <summary>
    /// Selects which of the three side-job buttons EnableSideJobButton leaves visible.
    /// </summary>
    public enum SideJobButtonType
    {
        Available,
        Runout,
        Wait
    }

    public Button CeperanTersedia, CeperanHabis, CeperanTunggu;
    [SerializeField] private Button CloseButton;

    public GameObject DialogObject;
    public GameObject PopupAdLoader;

    // Start is called before the first frame update
    void Start()
    {
        // Attached once in Start rather than in OnEnable, so showing the dialog again does not
        // stack click listeners.
        CloseButton.onClick.AddListener(CloseButtonOnClick);
    }

    void OnEnable()
    {
        Holder.SetupNavigator(MenusHolder.NavigatorType.Back);

        // Every enable starts a fresh count check, so each Show refreshes the numbers.
        CheckAvailableSideJobsProcess();

        // On an offline error the dialog deactivates itself right after sending the check, which
        // also runs OnDisable.
        if (AccountController.isOfflineError())
        {
            gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {
        // Detaching here keeps ad events that arrive after the dialog closes from reaching its
        // handlers.
        RemoveTapdaqDelegates();
    }

    void CloseSideJobMenu()
    {
        Holder.Goback();
    }

    /// <summary>
    /// Wraps CheckAvailableSideJobs in a loading indicator. A positive count only updates the
    /// header, because SetUI has already filled the panel. Zero, or -1 from a failed request, opens
    /// a popup whose try-again action calls this method again and whose cancel action navigates
    /// back.
    /// </summary>
    void CheckAvailableSideJobsProcess()
    {
        EventManager.TriggerEvent(new UIEvent.ShowLoading("check available side jobs", LoadingMode.Plain));

        CheckAvailableSideJobs(delegate(int result)
        {
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            if (result > 0)
            {
                Header.SetAvailableSideJobs(result);
            }
            else
            {
                EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
                {
                    mode = PopupMode.Notification,
                    title = "popuptitle_sidejob",
                    message = "warning_checkavailablesidejobs_notavailable",
                    actions = new List<PopupAction>()
                    {
                        new PopupAction("popup_tryagain", CheckAvailableSideJobsProcess),
                        new PopupAction("popup_cancel", CloseSideJobMenu)
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Ends a request: it passes -1 to the header, hides the loading indicator, then either
    /// navigates back at once when no message is given or shows the message in a popup. With retry
    /// set, the popup's try-again action reruns RewardProcess; otherwise its one button closes the
    /// menu.
    /// </summary>
    void BackToMainMenu(string confirmationMessage = "", PopupMode mode = PopupMode.Notification, bool retry = false)
    {
        Header.SetAvailableSideJobs(-1);

        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

        if (confirmationMessage.Equals(string.Empty))
        {
            CloseSideJobMenu();
        }
        else
        {
            var param = new PopupParam();
            param.mode = mode;
            param.title = "popuptitle_sidejob";
            param.message = confirmationMessage;

            if (!retry)
            {
                param.actions = new List<PopupAction>()
                {
                    new PopupAction("popup_yes", CloseSideJobMenu),
                };

                EventManager.TriggerEvent(new UIEvent.ShowPopup(param));
            }
            else
            {
                param.actions = new List<PopupAction>()
                {
                    new PopupAction("popup_tryagain", RewardProcess),
                    new PopupAction("popup_cancel", CloseSideJobMenu),
                };

                EventManager.TriggerEvent(new UIEvent.ShowPopup(param));
            }
        }
    }

    /// <summary>
    /// Shows exactly one of the three buttons for the given type; the wait notice text is visible
    /// only for Wait.
    /// </summary>
    void EnableSideJobButton(SideJobButtonType type)
    {
        if (type == SideJobButtonType.Available)
        {
            CeperanTersedia.gameObject.SetActive(true);
            CeperanHabis.gameObject.SetActive(false);
            CeperanTunggu.gameObject.SetActive(false);
            CeperanTungguNoticeText.gameObject.SetActive(false);
        }

        if (type == SideJobButtonType.Runout)
        {
            CeperanTersedia.gameObject.SetActive(false);
            CeperanHabis.gameObject.SetActive(true);
            CeperanTunggu.gameObject.SetActive(false);
            CeperanTungguNoticeText.gameObject.SetActive(false);
        }

        if (type == SideJobButtonType.Wait)
        {
            CeperanTersedia.gameObject.SetActive(false);
            CeperanHabis.gameObject.SetActive(false);
            CeperanTunggu.gameObject.SetActive(true);
            CeperanTungguNoticeText.gameObject.SetActive(true);
        }
    }

    void SetUI(int ceperanTersedia)
    {

        if (ceperanTersedia > 0)
        {
            // Counts above the maximum are clamped, so a count of 8 with maxSideJobs 5 is treated
            // as 5.
            if (ceperanTersedia > Database.maxSideJobs)
            {
                ceperanTersedia = Database.maxSideJobs;
            }

            // Turns the count still available into the 1-based number of the next job. With
            // maxSideJobs 5, a count of 5 gives 1 and a count of 1 gives 5, so GetReward receives
            // a later index as jobs are used up.
            int remainingSideJobCount = Database.maxSideJobs - ceperanTersedia + 1;
            Reward = Database.GetReward(remainingSideJobCount);

            if (Reward.type == CurrencyType.money)
            {
                // Money is shown with thousands grouping, for example 15000 as "Rp. 15,000" (the
                // separator comes from the current culture); any other currency type is shown as
                // gold.
                UpahValueText.text = "Rp. " + Reward.value.ToString("#,##0");
            }
            else
            {
                UpahValueText.text = Reward.value.ToString() + " Gold";
            }

            CeperanTersediaText.text = ceperanTersedia.ToString();
            EnableSideJobButton(SideJobButtonType.Available);
        }
        else
        {
            // Zero or negative counts show the run-out state with no reward.
            UpahValueText.text = "-";
            CeperanTersediaText.text = "0";
            EnableSideJobButton(SideJobButtonType.Runout);
        }
    }

    /// <summary>
    /// Sends the backend request and reports to OnComplete on both success and failure. Only a
    /// non-negative result reaches SetUI, and a request error is reported as -1, so callers handle
    /// both kinds of failure through the same value check.
    /// </summary>
    void CheckAvailableSideJobs(System.Action<int> OnComplete)
    {
        EventManager.TriggerEvent(new BackendEvent.CheckAvailableSideJobs(delegate(int result)
        {
            Header.SetAvailableSideJobs(result);
            if (result >= 0)
            {
                SetUI(result);
                OnComplete.Invoke(result);
            }
            else
            {
                OnComplete.Invoke(result);
            }
        },
        delegate
        {
            Debug.Log("error while get available side jobs");
            OnComplete.Invoke(-1);
        }));
    }

    /// <summary>
    /// Asks the backend to grant the reward. A reward with a negative id counts as failure just
    /// like the error callback, and both show an error popup whose try-again action reruns this
    /// method.
    /// </summary>
    void RewardProcess()
    {
        EventManager.TriggerEvent(new UIEvent.LogText("start reward process"));
        EventManager.TriggerEvent(new UIEvent.ShowLoading("reward process", LoadingMode.Plain));
        EventManager.TriggerEvent(new BackendEvent.RewardProcess(
            delegate(Reward reward)
            {
                Debug.Log("User rewarded");
                EventManager.TriggerEvent(new UIEvent.LogText("reward process finish id : " + reward.id.ToString()));
                if (reward.id < 0)
                {
                    BackToMainMenu("sidejob_rewardprocess_error", PopupMode.Error, true);
                    return;
                }
                else
                {
                    // Before the success popup, the grant is logged as a custom analytics event
                    // with the reward's id, currency type and value.
                    Dictionary<string, object> info = new Dictionary<string, object>();
                    info.Add("RewardId", reward.id);
                    info.Add("Currency", reward.type.ToString());
                    info.Add("Value", reward.value);

                    Answers.LogCustom("Nyeper", info);

                    BackToMainMenu("sidejob_rewardprocess_success");
                    return;
                }
            },
            delegate
            {
                EventManager.TriggerEvent(new UIEvent.LogText("reward process error"));
                BackToMainMenu("sidejob_rewardprocess_error", PopupMode.Error, true);

                return;
            }));
    }

    /// <summary>
    /// Started by OnVideoRewarded. StartCoroutine runs the body up to the yield immediately, so the
    /// dialog content hides and RewardProcess begins during that call.
    /// </summary>
    public IEnumerator CheckReward()
    {
        Debug.Log("This is executed from the main thread");
        DialogObject.SetActive(false);
        RewardProcess();
        yield return null;
    }

    void RemoveTapdaqDelegates()
    {
        // Removing a delegate that is not attached leaves the delegate list unchanged, so this can
        // run from any state, including from its own OnError subscription.
        TapdaqController.AdAvailable -= LoadAdSuccess;
        TapdaqController.AdNotAvailable -= LoadAdFailed;
        TapdaqController.AdDidDisplay -= CloseAdLoader;
        TapdaqController.OnRewarded -= OnVideoRewarded;
        TapdaqController.OnError -= RemoveTapdaqDelegates;
    }

    public void DoSideJob()
    {
        Debug.Log("Do sidejob");

        // Each handler is removed before it is added, so repeated calls, such as from the Retry
        // popup, leave one subscription per event.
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

        // A ready video is shown at once. Otherwise a loading indicator appears, carrying
        // RemoveTapdaqDelegates as its close action, and the load result comes back through
        // AdAvailable or AdNotAvailable.
        if (TapdaqController.IsRewardedVideoReady())
        {
            TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
        }
        else
        {
            EventManager.TriggerEvent(
                new UIEvent.ShowLoading("Loading ad", LoadingMode.Ad, true, RemoveTapdaqDelegates));
            TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
        }
    }

    void LoadAdSuccess(Tapdaq.TDAdEvent e)
    {
        // Detached first, so a later availability event does not show a second ad.
        TapdaqController.AdAvailable -= LoadAdSuccess;

        // Shows the type that loaded, which may be the interstitial fallback, and only while the
        // dialog is still active.
        if (gameObject.activeSelf)
        {
            TapdaqController.ShowAd(e.GetTypeOfEvent());
        }
    }

    void LoadAdFailed(Tapdaq.TDAdEvent e)
    {
        // A failed rewarded video tries an interstitial when adSetting.enableRvToInterFallback is
        // on; a failed interstitial load returns here through the branch below.
        if (e.IsRewardedVideoEvent())
        {
            if (GameController.Instance.database.adSetting.enableRvToInterFallback)
            {
                if (TapdaqController.IsInterstitialReady())
                {
                    // The failure handler is detached before the ready interstitial is shown, so a
                    // later failure event cannot also open the retry popup.
                    TapdaqController.AdNotAvailable -= LoadAdFailed;
                    TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeInterstitial);
                }
                else
                {
                    // All handlers stay attached: a successful load goes to LoadAdSuccess, and a
                    // failed one goes to the interstitial branch.
                    TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeInterstitial);
                }
            }
            else
            {
                RemoveTapdaqDelegates();
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                PopRetryDialog();
            }
        }
        else if (e.IsInterstitialEvent())
        {
            RemoveTapdaqDelegates();
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            PopRetryDialog();
        }
    }

    /// <summary>
    /// Retry runs DoSideJob again from the start; Close navigates back.
    /// </summary>
    void PopRetryDialog()
    {
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
        {
            mode = PopupMode.Error,
            title = "Error",
            message = "Can't load ad",
            actions = new List<PopupAction>()
                {
                    new PopupAction("Retry", DoSideJob),
                    new PopupAction("Close", CloseSideJobMenu)
                }
        }));
    }

    void CloseAdLoader(Tapdaq.TDAdEvent e)
    {
        // Once an ad is on screen, the loading indicator is hidden and this handler detaches
        // itself.
        TapdaqController.AdDidDisplay -= CloseAdLoader;
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
    }

    void OnVideoRewarded()
    {
        // All handlers are detached before the reward request, so later reward events no longer
        // call this method.
        TapdaqController.OnRewarded -= OnVideoRewarded;
        RemoveTapdaqDelegates();
        StartCoroutine(CheckReward());
    }

    /// <summary>
    /// Activating runs OnEnable, so each Show starts a new side-job check; Hide runs OnDisable and
    /// detaches the ad handlers.
    /// </summary>
    public override void Show()
    {
        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }

    void CloseButtonOnClick()
    {
        Holder.Goback();
    }
}
