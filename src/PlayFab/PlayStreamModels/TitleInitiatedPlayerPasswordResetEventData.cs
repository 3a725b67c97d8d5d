/*
 * PlayStreamEventBase payload for a title-started player password reset, with player, email, reset
 * and acting ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleInitiatedPlayerPasswordResetEventData : PlayStreamEventBase
	{
		public string PlayerId;
		public string PlayerRecoveryEmailAddress;
		public string PasswordResetId;
		public string UserId;
		public string DeveloperId;
	}
}
