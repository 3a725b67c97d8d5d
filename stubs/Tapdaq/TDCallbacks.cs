// Stand-in for the Tapdaq SDK's TDCallbacks, TDAdEvent and TDVideoReward: the events the ad stand-in raises, and what they carry.
using System;

namespace Tapdaq
{
    public static class TDCallbacks
    {
        public static event Action TapdaqConfigLoaded;
        public static event Action<TDAdEvent> AdAvailable;
        public static event Action<TDAdEvent> AdNotAvailable;
        public static event Action<TDAdEvent> AdDidDisplay;
        public static event Action<TDAdEvent> AdClosed;
        public static event Action<TDVideoReward> RewardVideoValidated;

        internal static void RaiseConfigLoaded() { if (TapdaqConfigLoaded != null) TapdaqConfigLoaded(); }
        internal static void RaiseAvailable(TDAdEvent e) { if (AdAvailable != null) AdAvailable(e); }
        internal static void RaiseNotAvailable(TDAdEvent e) { if (AdNotAvailable != null) AdNotAvailable(e); }
        internal static void RaiseDidDisplay(TDAdEvent e) { if (AdDidDisplay != null) AdDidDisplay(e); }
        internal static void RaiseClosed(TDAdEvent e) { if (AdClosed != null) AdClosed(e); }
        internal static void RaiseRewardValidated(TDVideoReward r) { if (RewardVideoValidated != null) RewardVideoValidated(r); }
    }

    public class TDAdEvent
    {
        public readonly TDAdType adType;
        public readonly string message;
        public readonly string tag;

        public TDAdEvent(TDAdType adType, string message, string tag)
        {
            this.adType = adType;
            this.message = message;
            this.tag = tag;
        }

        public TDAdType GetTypeOfEvent() { return adType; }
        public bool IsInterstitialEvent() { return adType == TDAdType.TDAdTypeInterstitial; }
        public bool IsRewardedVideoEvent() { return adType == TDAdType.TDAdTypeRewardedVideo; }
    }

    public class TDVideoReward
    {
        public readonly string tag;
        public readonly bool RewardValid;

        public TDVideoReward(string tag, bool rewardValid)
        {
            this.tag = tag;
            RewardValid = rewardValid;
        }
    }
}
