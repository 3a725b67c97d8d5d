/*
 * PlayStreamEventBase payload for a secret key event; disabled, expiry and deleted are nullable,
 * so each may be absent.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleSecretKeyEventData : PlayStreamEventBase
	{
		public string SecretKeyId;
		public string SecretKeyName;
		public bool? Disabled;
		public System.DateTime? ExpiryDate;
		public bool? Deleted;
		public string UserId;
		public string DeveloperId;
	}
}
