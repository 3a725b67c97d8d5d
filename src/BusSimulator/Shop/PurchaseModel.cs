using System;
namespace BusSimulator.Shop
{
    /// <summary>
    /// One store purchase as PlayFab's PurchaseItemRequest takes it: the item, its store and
    /// catalog, and the expected price in the given virtual currency code.
    /// </summary>
    [Serializable]
    public class PurchaseModel
    {
        public string CatalogVersion;
        public string ItemId;
        public string StoreId;
        public string VirtualCurrency;
        public int Price;
    }
}
