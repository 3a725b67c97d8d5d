/*
 * Serializable shop entry pairing a bus id with per-currency prices and an in-inventory flag.
 */
using System.Collections.Generic;
using System;
namespace BusSimulator.Shop
{
    [Serializable]
    public class ShopBusModel
    {
        public string BusId;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public bool IsInInventory;
    }
}
