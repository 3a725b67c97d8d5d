/*
 * Serializable push registration: optional platform plus the notification endpoint string.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class PushNotificationRegistration
	{
		public PushNotificationPlatform? Platform;
		public string NotificationEndpointARN;
	}
}
