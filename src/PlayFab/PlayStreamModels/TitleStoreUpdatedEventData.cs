/*
 * PlayStreamEventBase payload for a store update in a catalog version, with a deleted flag and
 * acting ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleStoreUpdatedEventData : PlayStreamEventBase
	{
		public string CatalogVersion;
		public string StoreId;
		public bool Deleted;
		public string UserId;
		public string DeveloperId;
	}
}
