/*
 * PlayStreamEventBase payload for a catalog version update, with a deleted flag and acting ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleCatalogUpdatedEventData : PlayStreamEventBase
	{
		public string CatalogVersion;
		public bool Deleted;
		public string UserId;
		public string DeveloperId;
	}
}
