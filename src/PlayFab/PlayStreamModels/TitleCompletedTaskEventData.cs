/*
 * PlayStreamEventBase payload for a finished task: type, instance id, abort flag and time,
 * nullable result, untyped summary.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleCompletedTaskEventData : PlayStreamEventBase
	{
		public string TaskType;
		public string TaskInstanceId;
		public bool IsAborted;
		public System.DateTime? AbortedAt;
		public TaskInstanceStatus? Result;
		public object Summary;
	}
}
