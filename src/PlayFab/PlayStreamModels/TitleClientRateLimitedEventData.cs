/*
 * PlayStreamEventBase alert payload for client rate limiting; same fields as
 * TitleHighErrorRateEventData, with nullable level and state.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleClientRateLimitedEventData : PlayStreamEventBase
	{
		public string GraphUrl;
		public string AlertEventId;
		public string API;
		public string ErrorCode;
		public AlertLevel? Level;
		public AlertStates? AlertState;
	}
}
