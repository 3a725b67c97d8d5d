/*
 * PlayStreamEventBase payload naming a created scheduled task and the acting user and developer
 * ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleCreatedTaskEventData : PlayStreamEventBase
	{
		public PlayFab.PlayStreamModels.NameIdentifier ScheduledTask;
		public string UserId;
		public string DeveloperId;
	}
}
