// Stand-in for the PlayFab SDK's PlayStream base type and enums that the game's PlayStreamModels files build on.
namespace PlayFab.PlayStreamModels
{
    public abstract class PlayStreamEventBase { }

    public enum Region { }
    public enum AlertLevel { }
    public enum AlertStates { }
    public enum TaskInstanceStatus { }
    public enum MetricUnit { }
    public enum NewsStatus { }
    public enum StatisticResetIntervalOption { }
    public enum ContinentCode { }
    public enum CountryCode { }
    public enum PushNotificationPlatform { }
    public enum LoginIdentityProvider { }
}
