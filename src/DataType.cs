/*
 * Plain [Serializable] data classes with public fields: a currency transaction, an SDK entry, an
 * external link with browser and app targets, and ad settings with per-network config objects.
 */
using PlayFab;
using PlayFab.ClientModels;
using BusSimulator;
using System;
using BusSimulator.Core;
using BusSimulator.Shop;

[Serializable]
public class Transaction
{
    public string TransactionID;
    public CurrencyType Currency;
    public int Value;
}

[Serializable]
public class SDK
{
    public string SDKName;
    public string SDKID;
    public string CustomKeys;
}

[Serializable]
public class ExternalLink
{
    public string Name;
    public string BrowserLink;
    public string AppLink;
    public string BundleId;
}

[Serializable]
public class AdSetting
{
    /// <summary>
    /// Values are numbered from 0 in declared order, with Disable as 0. This matters wherever the
    /// mode is stored as a number.
    /// </summary>
    public enum LoadAdsMode
    {
        Disable,
        Always,
        Odd,
        Even,
    }

    public bool enableRvToInterFallback;
    public bool enableAlwaysInterWhenNoWifi;
    public bool loadRvEarly;
    public bool loadRvAfterClosed;
    public LoadAdsMode inGameMapLoadMode;
    public TapdaqConfig tapdaq;
    public GreedyConfig greedygame;
}
