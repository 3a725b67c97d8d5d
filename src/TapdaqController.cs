/*
 * Wraps the Tapdaq ad SDK in static calls. Initialize subscribes handlers to TDCallbacks, reads
 * the ad settings and starts AdManager; once the SDK config loads, interstitials and optionally a
 * rewarded video are preloaded. SDK events are passed on through static delegates, and some closed
 * ads trigger a reload. LoadAd initializes first while the config has not loaded, and ShowAd shows
 * a ready ad or requests one otherwise.
 */
using System;
using Tapdaq;
using UnityEngine;

public class TapdaqController : MonoBehaviour
{
    /// <summary>
    /// Static hooks that other code subscribes to. Each is raised only when it has listeners, and
    /// it receives the SDK's event unchanged.
    /// </summary>
    public delegate void AdEvent(TDAdEvent e);
    public static AdEvent AdAvailable;
    public static AdEvent AdNotAvailable;
    public static AdEvent AdDidDisplay;
    public static AdEvent AdClosed;
    public static Action OnRewarded;
    public static Action OnError;

    static AdSetting config;

    static bool TapdaqConfigLoaded = false;
    public static void Initialize()
    {
        // Removing each handler before adding it keeps it subscribed once. Initialize can run many
        // times, because LoadAd calls it until the config loads.
        TDCallbacks.AdAvailable -= OnAdAvailable;
        TDCallbacks.AdAvailable += OnAdAvailable;

        TDCallbacks.AdNotAvailable -= OnAdNotAvailable;
        TDCallbacks.AdNotAvailable += OnAdNotAvailable;

        TDCallbacks.AdDidDisplay -= OnAdDidDisplay;
        TDCallbacks.AdDidDisplay += OnAdDidDisplay;

        TDCallbacks.AdClosed -= OnAdClosed;
        TDCallbacks.AdClosed += OnAdClosed;

        TDCallbacks.RewardVideoValidated -= OnRewardVideoValidated;
        TDCallbacks.RewardVideoValidated += OnRewardVideoValidated;

        TDCallbacks.TapdaqConfigLoaded -= OnTapdaqConfigLoaded;
        TDCallbacks.TapdaqConfigLoaded += OnTapdaqConfigLoaded;

        // Reads the ad settings and starts the SDK; OnTapdaqConfigLoaded arrives later through
        // TDCallbacks.
        config = GameController.Instance.database.adSetting;
        AdManager.Init();
    }

    private static void OnTapdaqConfigLoaded()
    {
        // Once this is set, LoadAd stops calling Initialize.
        TapdaqConfigLoaded = true;

        // Preloads the interstitial tagged "main-menu" and an untagged one. A rewarded video is
        // preloaded only when loadRvEarly is set.
        LoadAd(TDAdType.TDAdTypeInterstitial, "main-menu");
        LoadAd(TDAdType.TDAdTypeInterstitial);

        if (GameController.Instance.database.adSetting.loadRvEarly) { 
            LoadAd(TDAdType.TDAdTypeRewardedVideo);
        } 
    }

    private static void OnAdAvailable(TDAdEvent e)
    {
        if (AdAvailable != null)
        {
            AdAvailable(e);
        }
    }
    private static void OnAdNotAvailable(TDAdEvent e)
    {
        if (AdNotAvailable != null)
        {
            AdNotAvailable(e);
        }
    }
    private static void OnAdDidDisplay(TDAdEvent e)
    {
        if (AdDidDisplay != null)
        {
            AdDidDisplay(e);
        }
    }
    private static void OnAdClosed(TDAdEvent e)
    {
        if (AdClosed != null)
        {
            AdClosed(e);
        }


        // Closing an interstitial also raises OnRewarded, so OnRewarded listeners run both for
        // closed interstitials and for validated rewarded videos. Only ads tagged "default" are
        // reloaded here, and a rewarded video only when loadRvAfterClosed is set.
        if (e.IsInterstitialEvent())
        {
            if (OnRewarded != null)
            {
                OnRewarded();
            }
            if (e.tag == "default") { 
                LoadAd(TDAdType.TDAdTypeInterstitial);
            }
        } 
        else if (GameController.Instance.database.adSetting.loadRvAfterClosed && e.IsRewardedVideoEvent() && e.tag == "default")  
        {
            LoadAd(TDAdType.TDAdTypeRewardedVideo);
        }

    }
    /// <summary>
    /// When OnRewarded has no listeners, nothing is raised, even for an invalid reward. OnError
    /// runs only for an invalid reward while OnRewarded is subscribed.
    /// </summary>
    private static void OnRewardVideoValidated(TDVideoReward e)
    {
        if (OnRewarded != null)
        {
            if (e.RewardValid)
            {
                OnRewarded();
            }
            else if (OnError != null)
            {
                OnError();
            }
        }
    }

    /// <summary>
    /// A null or empty tag uses the SDK's untagged overload; the load and show helpers below follow
    /// the same rule.
    /// </summary>
    public static bool IsRewardedVideoReady(string tag = "")
    {
        if (string.IsNullOrEmpty(tag))
        {
            return AdManager.IsRewardedVideoReady();
        }
        else
        {
            return AdManager.IsRewardedVideoReady(tag);
        }
    }
    public static bool IsInterstitialReady(string tag = "")
    {
        if (string.IsNullOrEmpty(tag))
        {
            return AdManager.IsInterstitialReady();
        }
        else
        {
            return AdManager.IsInterstitialReady(tag);
        }
    }


    #region LoadAdSection
    static void LoadStaticInterstitial(string tag = "")
    {
        if (string.IsNullOrEmpty(tag))
        {
            AdManager.LoadInterstitial();
        }
        else
        {
            AdManager.LoadInterstitial(tag);
        }
    }
    static void LoadRewardedVideoInterstitial(string tag = "")
    {
        if (string.IsNullOrEmpty(tag))
        {
            AdManager.LoadRewardedVideo();
        }
        else
        {
            AdManager.LoadRewardedVideo(tag);
        }
    }

    public static void LoadAd(TDAdType type, string tag = "")
    {
        // Until the config-loaded callback arrives, every load re-subscribes the handlers and
        // calls AdManager.Init again.
        if (!TapdaqConfigLoaded)
        {
            Initialize();
        }

        if (type == TDAdType.TDAdTypeInterstitial)
        {
            LoadStaticInterstitial(tag);
        }
        else if (type == TDAdType.TDAdTypeRewardedVideo)
        {
            // Despite this helper's name, it loads a rewarded video through
            // AdManager.LoadRewardedVideo.
            LoadRewardedVideoInterstitial(tag);
        }
    }
    #endregion

    #region ShowAdSection

    public static void ShowStaticInterstitial(string tag = "")
    {
        if (string.IsNullOrEmpty(tag))
        {
            AdManager.ShowInterstitial();
        }
        else
        {
            AdManager.ShowInterstitial(tag);
        }
    }
    public static void ShowRewardedVideoInterstitial(string tag = "")
    {
        if (string.IsNullOrEmpty(tag))
        {
            AdManager.ShowRewardVideo();
        }
        else
        {
            AdManager.ShowRewardVideo(tag);
        }
    }

    /// <summary>
    /// An ad that isn't ready is requested instead of shown, so a later call can show it. The
    /// caller gets no result either way.
    /// </summary>
    public static void ShowAd(TDAdType type, string tag = "")
    {
        if (type == TDAdType.TDAdTypeInterstitial)
        {
            if (IsInterstitialReady(tag))
            {
                ShowStaticInterstitial(tag);
            }
            else {
                LoadAd(type, tag);
            }
        }
        else if (type == TDAdType.TDAdTypeRewardedVideo)
        {
            if (IsRewardedVideoReady(tag))
            {
                ShowRewardedVideoInterstitial(tag);
            }
            else
            {
                LoadAd(type, tag);
            }
        }
    }

    /// <summary>
    /// Always returns true on every call, Even when the counter is even, and Odd when counter % 2
    /// is 1. For a negative odd counter such as -3, C# gives -1, so Odd returns false.
    /// </summary>
    public static bool ShouldShowAd(AdSetting.LoadAdsMode mode, int loadingCounter) { 
        if (mode == AdSetting.LoadAdsMode.Always) {
            return true;
        }
        if (mode == AdSetting.LoadAdsMode.Even && loadingCounter % 2 == 0) {
            return true;
        }
        if (mode == AdSetting.LoadAdsMode.Odd && loadingCounter % 2 == 1)
        {
            return true;
        }
        return false;
    }
    #endregion
}
