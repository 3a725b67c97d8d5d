// Stand-in for the Tapdaq SDK's TDAdType: the kinds of ad the game loads and shows.
namespace Tapdaq
{
    public enum TDAdType
    {
        TDAdTypeInterstitial,
        TDAdTypeRewardedVideo,
    }
}
