/*
 * Serializable cloud script error with error, message and stack trace strings, held by
 * ExecuteCloudScriptResult.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class ScriptExecutionError
	{
		public string Error;
		public string Message;
		public string StackTrace;
	}
}
