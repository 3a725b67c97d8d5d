/*
 * Serializable name-and-id pair, the ScheduledTask of scheduled cloud script events.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class NameId
	{
		public string Name;
		public string Id;
	}
}
