/*
 * PlayStreamEventBase payload for an ended session: end time, length in milliseconds, crash flag,
 * optional kilobytes written.
 */
namespace PlayFab.PlayStreamModels
{
	public class SessionEndedEventData : PlayStreamEventBase
	{
		public System.DateTime EndTime;
		public string UserId;
		public double? KilobytesWritten;
		public double SessionLengthMs;
		public bool Crashed;
		public string TitleId;
	}
}
