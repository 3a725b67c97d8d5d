/*
 * PlayStreamEventBase payload naming a deleted scheduled task and the acting user and developer
 * ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleDeletedTaskEventData : PlayStreamEventBase
	{
		public PlayFab.PlayStreamModels.NameIdentifier ScheduledTask;
		public string UserId;
		public string DeveloperId;
	}
}
