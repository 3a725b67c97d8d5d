/*
 * Serializable record of parent trigger and event ids with a triggered-events flag.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class PlayStreamEventHistory
	{
		public string ParentTriggerId;
		public string ParentEventId;
		public bool TriggeredEvents;
	}
}
