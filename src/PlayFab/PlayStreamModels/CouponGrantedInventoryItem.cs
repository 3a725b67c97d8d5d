/*
 * Serializable reference to one inventory item instance, with its item id and catalog version.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class CouponGrantedInventoryItem
	{
		public string InstanceId;
		public string ItemId;
		public string CatalogVersion;
	}
}
