/*
 * Serializable linked account: optional platform plus user id, username and email strings.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class PlayerLinkedAccount
	{
		public LoginIdentityProvider? Platform;
		public string PlatformUserId;
		public string Username;
		public string Email;
	}
}
