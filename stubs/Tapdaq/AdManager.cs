// Stand-in for the Tapdaq SDK's AdManager: no ad is ready, shown or rewarded unless a test makes one ready and closes it.
using System.Collections.Generic;
using UnityEngine;

namespace Tapdaq
{
    /// <summary>
    /// Events come on the next frame, as from the SDK. Init loads the config. A load answers AdAvailable when a test
    /// has made that ad ready (StandInMakeReady), else AdNotAvailable. Showing a ready ad uses it up and raises
    /// AdDidDisplay; the ad stays on screen until the test closes it (StandInCloseAd). Tags: empty means "default".
    /// </summary>
    public static class AdManager
    {
        const string DefaultTag = "default";
        static readonly HashSet<string> ready = new HashSet<string>();

        static AdManager()
        {
            StandIn.OnReset += () =>
            {
                ready.Clear();
                StandInShowing = null;
                StandInShown.Clear();
                initialized = false;
            };
        }

        static bool initialized;

        /// <summary>Stand-in only: the ad on screen now, or null.</summary>
        public static TDAdEvent StandInShowing { get; private set; }

        /// <summary>Stand-in only: every ad shown so far.</summary>
        public static readonly List<TDAdEvent> StandInShown = new List<TDAdEvent>();

        /// <summary>Stand-in only: the ad of this type and tag becomes ready (a later load finds it).</summary>
        public static void StandInMakeReady(TDAdType type, string tag = "")
        {
            ready.Add(Key(type, tag));
        }

        /// <summary>Stand-in only: the player closes the ad on screen; a rewarded video reports whether it earned the reward.</summary>
        public static void StandInCloseAd(bool rewardValid)
        {
            TDAdEvent shown = StandInShowing;
            if (shown == null) return;
            StandInShowing = null;
            StandIn.Post(() =>
            {
                if (shown.IsRewardedVideoEvent()) TDCallbacks.RaiseRewardValidated(new TDVideoReward(shown.tag, rewardValid));
                TDCallbacks.RaiseClosed(shown);
            });
        }

        public static void Init()
        {
            if (initialized) return;
            initialized = true;
            StandIn.Post(TDCallbacks.RaiseConfigLoaded);
        }

        public static bool IsInterstitialReady(string tag = "") { return ready.Contains(Key(TDAdType.TDAdTypeInterstitial, tag)); }
        public static bool IsRewardedVideoReady(string tag = "") { return ready.Contains(Key(TDAdType.TDAdTypeRewardedVideo, tag)); }

        public static void LoadInterstitial(string tag = "") { Load(TDAdType.TDAdTypeInterstitial, tag); }
        public static void LoadRewardedVideo(string tag = "") { Load(TDAdType.TDAdTypeRewardedVideo, tag); }
        public static void ShowInterstitial(string tag = "") { Show(TDAdType.TDAdTypeInterstitial, tag); }
        public static void ShowRewardVideo(string tag = "") { Show(TDAdType.TDAdTypeRewardedVideo, tag); }

        static string Tag(string tag) { return string.IsNullOrEmpty(tag) ? DefaultTag : tag; }
        static string Key(TDAdType type, string tag) { return type + "/" + Tag(tag); }

        static void Load(TDAdType type, string tag)
        {
            bool isReady = ready.Contains(Key(type, tag));
            var e = new TDAdEvent(type, isReady ? "Ad loaded" : "No fill", Tag(tag));
            StandIn.Post(() =>
            {
                if (isReady) TDCallbacks.RaiseAvailable(e);
                else TDCallbacks.RaiseNotAvailable(e);
            });
        }

        static void Show(TDAdType type, string tag)
        {
            if (!ready.Remove(Key(type, tag)) || StandInShowing != null) return;
            var e = new TDAdEvent(type, "Ad displayed", Tag(tag));
            StandInShowing = e;
            StandInShown.Add(e);
            StandIn.Post(() => TDCallbacks.RaiseDidDisplay(e));
        }
    }
}
