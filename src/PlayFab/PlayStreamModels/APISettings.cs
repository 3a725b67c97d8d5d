/*
 * Serializable set of on/off switches for a title's API settings; TitleAPISettingsChangedEventData
 * holds two of them, one with the earlier values and one with the current values.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class APISettings
	{
		public bool AllowClientToAddVirtualCurrency;
		public bool AllowClientToSubtractVirtualCurrency;
		public bool AllowClientToPostPlayerStatistics;
		public bool AllowClientToStartGames;
		public bool AllowServerToDeleteUsers;
		public bool UseSandboxPayments;
		public bool UseExternalGameServerProvider;
		public bool AllowNonUniquePlayerDisplayNames;
		public bool EnableClientIPAddressObfuscation;
		public bool RequireCustomDataJSONFormat;
		public bool DisableAPIAccess;
	}
}
