/*
 * PlayStreamEventBase payload for a scheduled cloud script run: the task as a NameId, the function
 * name and its ExecuteCloudScriptResult.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleScheduledCloudScriptExecutedEventData : PlayStreamEventBase
	{
		public PlayFab.PlayStreamModels.NameId ScheduledTask;
		public string FunctionName;
		public PlayFab.PlayStreamModels.ExecuteCloudScriptResult CloudScriptExecutionResult;
	}
}
