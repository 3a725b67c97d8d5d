/*
 * Serializable result of a cloud script run: the function's return value, its log statements,
 * resource counters and any error as a ScriptExecutionError;
 * TitleScheduledCloudScriptExecutedEventData holds one.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class ExecuteCloudScriptResult
	{
		public string FunctionName;
		public int Revision;
		public object FunctionResult;
		public System.Collections.Generic.List<PlayFab.PlayStreamModels.LogStatement> Logs;
		public double ExecutionTimeSeconds;
		public double ProcessorTimeSeconds;
		public uint MemoryConsumedBytes;
		public int APIRequestsIssued;
		public int HttpRequestsIssued;
		public PlayFab.PlayStreamModels.ScriptExecutionError Error;
	}
}
