/*
 * PlayStreamEventBase payload naming an aborted task instance and the acting user and developer
 * ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleAbortedTaskEventData : PlayStreamEventBase
	{
		public string TaskInstanceId;
		public string UserId;
		public string DeveloperId;
	}
}
