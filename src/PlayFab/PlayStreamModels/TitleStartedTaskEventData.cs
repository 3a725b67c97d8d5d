/*
 * PlayStreamEventBase payload for a started task: the task as a NameIdentifier, type, untyped
 * parameter, instance id, scheduler and acting ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleStartedTaskEventData : PlayStreamEventBase
	{
		public PlayFab.PlayStreamModels.NameIdentifier ScheduledTask;
		public string TaskType;
		public object Parameter;
		public string TaskInstanceId;
		public string ScheduledByUserId;
		public string UserId;
		public string DeveloperId;
	}
}
