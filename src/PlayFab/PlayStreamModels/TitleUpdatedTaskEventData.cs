/*
 * PlayStreamEventBase payload naming an updated scheduled task, whether it was renamed, and the
 * acting ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleUpdatedTaskEventData : PlayStreamEventBase
	{
		public PlayFab.PlayStreamModels.NameIdentifier ScheduledTask;
		public bool HasRenamed;
		public string UserId;
		public string DeveloperId;
	}
}
