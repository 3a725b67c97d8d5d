/*
 * PlayStreamEventBase alert payload for a high error rate: API, error code, graph link, nullable
 * level and state.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleHighErrorRateEventData : PlayStreamEventBase
	{
		public string GraphUrl;
		public string AlertEventId;
		public string API;
		public string ErrorCode;
		public AlertLevel? Level;
		public AlertStates? AlertState;
	}
}
