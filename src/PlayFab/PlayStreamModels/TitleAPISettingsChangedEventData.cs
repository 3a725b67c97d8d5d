/*
 * PlayStreamEventBase payload with the APISettings before and after a change, plus the acting user
 * and developer ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleAPISettingsChangedEventData : PlayStreamEventBase
	{
		public PlayFab.PlayStreamModels.APISettings PreviousSettingsValues;
		public PlayFab.PlayStreamModels.APISettings SettingsValues;
		public string UserId;
		public string DeveloperId;
	}
}
