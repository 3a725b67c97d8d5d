/*
 * Serializable log entry: level and message strings plus an untyped data object.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class LogStatement
	{
		public string Level;
		public string Message;
		public object Data;
	}
}
