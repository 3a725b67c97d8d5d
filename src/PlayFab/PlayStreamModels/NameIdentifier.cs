/*
 * Serializable name-and-id pair, the ScheduledTask in task created, deleted, started and updated
 * events.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class NameIdentifier
	{
		public string Name;
		public string Id;
	}
}
