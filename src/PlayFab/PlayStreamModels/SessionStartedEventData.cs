/*
 * PlayStreamEventBase payload for a started session, carrying a temporary write URL and title id.
 */
namespace PlayFab.PlayStreamModels
{
	public class SessionStartedEventData : PlayStreamEventBase
	{
		public string TemporaryWriteUrl;
		public string TitleId;
	}
}
