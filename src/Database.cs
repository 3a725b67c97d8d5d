/*
 * Holds the game's client data (buses, cities, steers, accessories) and the server settings pulled
 * from title data, and serves them through static lookup tables. On Awake, values cached in
 * PlayerPrefs are read back and the lookups are built. When fresh title data arrives, LoadDatabase
 * lines it up by key order, DeserializeTitleData parses each entry into fields and re-caches most
 * of them, and then the lookups are rebuilt and accessory prices overridden. The shop path loads
 * the catalog (kept after the first success), then the store, and joins them by item id into
 * ShopBusModel entries. Starting offline mode with an account runs a completeness check that
 * offers login or exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using BusSimulator.Core;
using BusSimulator.Shop;
using PlayFab.Json;
using CodeStage.AntiCheat.ObscuredTypes;
using BusSimulator;
using BusSimulator.BackendController;
using BusSimulator.GameConfig;

public class Database : MonoBehaviour
{
    /// <summary>
    /// Sent as the catalog version with both the catalog request and the store request, so catalog
    /// and store always come from the same catalog.
    /// </summary>
    public const string CATALOG_VERSION = "bus-main";
    public const string STORE_ID = "bus";

    /// <summary>
    /// Each *_KEY constant names an entry in the server title data. For the entries cached locally,
    /// it is also the PlayerPrefs key that holds that entry's raw string.
    /// </summary>
    public const string REWARDS_KEY = "rewards";

    public const string MAX_SIDE_JOBS_KEY = "maxSideJobs";

    public const string SDK_KEY = "SDK";

    public const string TRANSACTION_TYPE_KEY = "transactionType";

    public const string ACCESSORY_COST_KEY = "accessoryPrice";

    public const string EXTERNAL_LINK_KEY = "externalLink";

    public const string ADSETTING_KEY = "adSetting";

    public const string FUEL_KEY = "fuels";

    public const string FARE_KEY = "fares";

    public const string BONUS_MULTIPLIER_KEY = "bonusMultiplier";

    public const string REPORT_INFOS_KEY = "reportInfos";

    public const string GAME_CONFIG_KEY = "gameConfig";

    [Header ("Client Data")]
    public Bus[] buses;
    public string[] defaultHorns;
    public City[] cities;
    public Steer[] steers;
    public VehicleAccessoryList accessoryList;

	public enum ShopCatalogResult {
		LOADED_NEW,
		LOADED_CACHED,
	}

	/// <summary>
	/// Orders catalog items by ItemId through string.CompareTo. A null x compares as less than
	/// anything, even another null. The shop coroutine sorts with this comparer and then
	/// binary-searches with it, so both calls must keep using the same ordering.
	/// </summary>
	public class CatalogItemComparer : IComparer<CatalogItem> {
		public int Compare (CatalogItem x, CatalogItem y) {
			if (x == null) {
				return -1;
			}
			if (y == null) {
				return 1;
			}
			return x.ItemId.CompareTo (y.ItemId);
		}
	}


	public List<VehicleGroup> vehicleGroups = new List<VehicleGroup> ();

    [Header ("Shop")]
	public List<CatalogItem> catalogItemData = new List<CatalogItem> ();
	public List<StoreItem> storeItemData = new List<StoreItem> ();
	public List<ShopBusModel> shopBusData = new List<ShopBusModel> ();

    [Header ("Server Data")]
    public Fuel[] fuels;
    public Fare[] fares;
    /// <summary>
    /// Static and set only from title data; it is not written to PlayerPrefs, so it is not restored
    /// on the next start.
    /// </summary>
    public static int bonusMultiplier;
    public Reward[] rewards;
    public SDK[] SDKID;
    public Transaction[] transactions;
    public ReportReason[] reportReasons;
    public string secretKey;
    public AccessoryPrice accessoryCost;
    /// <summary>
    /// Static; restored from the PlayerPrefs cache in LoadJsonData and refreshed from title data,
    /// parsed as an integer both times.
    /// </summary>
    public static int maxSideJobs;
    public ExternalLink[] externalLinks;
    public AdSetting adSetting;
    public Dijkstras.Graph worldMap;
    public GameConfig gameConfig;

    [Header ("DEBUG ONLY")]
    public bool DoResetPlayerPrefs;
    public bool DoResetFuel;
    public bool DoResetPlayerBusId;
    public bool DoResetLiveryNameHD;
    public bool DoResetLiveries;

    /// <summary>
    /// The order of this list matters: LoadDatabase builds a list of values by position in it, and
    /// DeserializeTitleData finds each handler's value by IndexOf here. For example, FUEL_KEY sits
    /// at index 7, so its value must be the eighth entry.
    /// </summary>
    private List<string> TitleDataKeys = new List<string> {
        REWARDS_KEY,
        MAX_SIDE_JOBS_KEY,
        SDK_KEY,
        TRANSACTION_TYPE_KEY,
        ACCESSORY_COST_KEY,
        EXTERNAL_LINK_KEY,
        ADSETTING_KEY,
        FUEL_KEY,
        FARE_KEY,
        BONUS_MULTIPLIER_KEY,
        REPORT_INFOS_KEY,
        GAME_CONFIG_KEY
    };

    /// <summary>
    /// Pairs a title-data key with the handler that parses that key's string into fields.
    /// </summary>
    private class TitleDataProcess {
        public string Key;
        public Action<string> Result;
    }

    /// <summary>
    /// Editor debug switches. Each flag clears itself before deleting, so ticking it in the
    /// inspector removes the stored keys once. Save writes the change to disk at once, so it
    /// survives a crash or forced exit.
    /// </summary>
    public void Update () {
        if (DoResetPlayerPrefs) {
            DoResetPlayerPrefs = false;
            PlayerPrefs.DeleteAll ();
            PlayerPrefs.Save ();
        }
        if (DoResetFuel) {
            DoResetFuel = false;
            PlayerPrefs.DeleteKey (Database.FUEL_KEY);
            PlayerPrefs.Save ();
        }
        if (DoResetPlayerBusId) {
            DoResetPlayerBusId = false;
            PlayerPrefs.DeleteKey ("busId");
            PlayerPrefs.Save ();
        }
        if (DoResetLiveryNameHD) {
            DoResetLiveryNameHD = false;
            PlayerPrefs.DeleteKey ("sCustomLiveryHD");
            PlayerPrefs.Save ();
        }
        if (DoResetLiveries) {
            DoResetLiveries = false;
            PlayerPrefs.DeleteKey ("sLiveries");
            PlayerPrefs.Save ();
        }
    }

    /// <summary>
    /// Set after the first Awake so the cached JSON is loaded and the lookups built only once per
    /// instance.
    /// </summary>
    private bool offlinejsonloaded;

    /// <summary>
    /// Cached values are loaded before SetDictionary so the lookups are built from the last server
    /// data where it exists, and from the inspector values otherwise.
    /// </summary>
    void Awake () {
        if (!offlinejsonloaded) {
            LoadJsonData ();
            offlinejsonloaded = true;
            SetDictionary ();
        }
    }

    void OnEnable () {
        EventManager.AddListener<BackendEvent.StartOfflineMode> (OnStartOfflineMode);
    }

    void OnDisable () {
        EventManager.RemoveListener<BackendEvent.StartOfflineMode> (OnStartOfflineMode);
    }

    /// <summary>
    /// Only seven cached entries are read back. The other fields keep their serialized inspector
    /// values until LoadDatabase runs. int.Parse throws if the cached side-job value is not a plain
    /// integer.
    /// </summary>
    private void LoadJsonData () {
        if (PlayerPrefs.HasKey (Database.REWARDS_KEY)) {
            rewards = JsonWrapper.DeserializeObject <JsonDatabase.RewardData> (PlayerPrefs.GetString (Database.REWARDS_KEY)).rewards;
        }
        if (PlayerPrefs.HasKey (Database.MAX_SIDE_JOBS_KEY)) {
            maxSideJobs = int.Parse (PlayerPrefs.GetString (Database.MAX_SIDE_JOBS_KEY));
        }
        if (PlayerPrefs.HasKey (Database.SDK_KEY)) {
            SDKID = JsonWrapper.DeserializeObject <JsonDatabase.SDKData> (PlayerPrefs.GetString (Database.SDK_KEY)).SDK;
        }
        if (PlayerPrefs.HasKey (Database.TRANSACTION_TYPE_KEY)) {
            transactions = JsonWrapper.DeserializeObject <JsonDatabase.TransactionData> (PlayerPrefs.GetString (Database.TRANSACTION_TYPE_KEY)).transaction;
        }
        if (PlayerPrefs.HasKey (Database.EXTERNAL_LINK_KEY)) {
            externalLinks = JsonWrapper.DeserializeObject <JsonDatabase.ExternalLinkData> (PlayerPrefs.GetString (Database.EXTERNAL_LINK_KEY)).Links;
        }
        if (PlayerPrefs.HasKey (Database.ADSETTING_KEY)) {
            adSetting = JsonUtility.FromJson<AdSetting>(PlayerPrefs.GetString (Database.ADSETTING_KEY));
        }
        if (PlayerPrefs.HasKey (Database.FUEL_KEY)) {
            fuels = JsonUtility.FromJson <JsonDatabase.FuelData> (PlayerPrefs.GetString (Database.FUEL_KEY)).fuels;
        }
    }

    /// <summary>
    /// When data is missing, the popup lets the player either retry through login (which reloads
    /// data) or quit the app.
    /// </summary>
    private void CheckDataComplete () {
        if (!IsDataComplete ()) {
            Debug.Log ("Database, data not complete");
            EventManager.TriggerEvent (new UIEvent.ShowPopup () {
                parameter = {
                    mode = PopupMode.Notification,
                    title = GameController.Instance.GetLanguage ("offline_datanotcomplete_title"),
                    message = GameController.Instance.GetLanguage ("offline_datanotcomplete_message"),
                    actions = new List<PopupAction> () {
                        new PopupAction("notlogedin_login", () => {
                            AccountController.Instance.LoginAndLoadData();
                        }),
                        new PopupAction("popup_exit", () => {
                            Application.Quit ();
                        })
                    }
                }
            });
        }
    }

    /// <summary>
    /// Checks the parts in a fixed order and logs only the first one that is missing; it returns
    /// true only when all six are present. For example, with no buses and no fuels, only "Buses not
    /// complete" is logged.
    /// </summary>
    private bool IsDataComplete () {
        bool hasBus = buses.Length > 0;
        bool hasRewards = rewards.Length > 0;
        bool hasTransaction = transactions.Length > 0;
        bool hasExternalLink = externalLinks.Length > 0;
        bool hasFuels = fuels.Length > 0;
        bool hasPlayerBusId = GameController.Instance.player.selectedBusID != null && GameController.Instance.player.selectedBusID != string.Empty;

        if (!hasBus) {
            Debug.Log ("Buses not complete");
        } else if (!hasRewards) {
            Debug.Log ("Rewads not complete");
        } else if (!hasTransaction) {
            Debug.Log ("Transactions not complete");
        } else if (!hasExternalLink) {
            Debug.Log ("External links not complete");
        } else if (!hasFuels) {
            Debug.Log ("Fuel not complete");
        } else if (!hasPlayerBusId) {
            Debug.Log ("bus id not complete");
        } else {
            return true;
        }

        return false;
    }

    /// <summary>
    /// With isObscured set, the value goes through ObscuredPrefs instead of plain PlayerPrefs. In
    /// this class only the accessory price entry uses it.
    /// </summary>
    public void SetJsonToPlayerPrefs (string key, string value, bool isObscured = false) {
        if (isObscured) {
            ObscuredPrefs.SetString (key, value);
        } else {
            PlayerPrefs.SetString (key, value);
        }
    }

    /// <summary>
    /// The result list is positional and must follow TitleDataKeys order. A handler runs only when
    /// its value is non-empty. Otherwise an error is logged and the field keeps its earlier cached
    /// or inspector value.
    /// </summary>
    private void DeserializeTitleData (List<string> result) {
        // Deserialize title data
        List<TitleDataProcess> processes = new List<TitleDataProcess> () {
            new TitleDataProcess () {
                Key = REWARDS_KEY,
                    Result = x => {
                        rewards = JsonWrapper.DeserializeObject <JsonDatabase.RewardData> (x).rewards;
                        SetJsonToPlayerPrefs (REWARDS_KEY, x);
                    }
            },
            new TitleDataProcess () {
                Key = MAX_SIDE_JOBS_KEY,
                    Result = x => {
                        // Throws if the server value is not a plain integer, which stops the
                        // remaining handlers in the loop.
                        maxSideJobs = int.Parse (x);
                        SetJsonToPlayerPrefs (MAX_SIDE_JOBS_KEY, x);
                    }
            },
            new TitleDataProcess () {
                Key = SDK_KEY,
                    Result = x => {
                        SDKID = JsonWrapper.DeserializeObject <JsonDatabase.SDKData> (x).SDK;
                        SetJsonToPlayerPrefs (SDK_KEY, x);
                    }
            },
            new TitleDataProcess () {
                Key = TRANSACTION_TYPE_KEY,
                    Result = x => {
                        transactions = JsonWrapper.DeserializeObject <JsonDatabase.TransactionData> (x).transaction;
                        SetJsonToPlayerPrefs (TRANSACTION_TYPE_KEY, x);
                    }
            },
            new TitleDataProcess () {
                Key = ACCESSORY_COST_KEY,
                    Result = x => {
                        accessoryCost = JsonWrapper.DeserializeObject <AccessoryPrice> (x);
                        // The only entry stored through ObscuredPrefs.
                        SetJsonToPlayerPrefs (ACCESSORY_COST_KEY, x, true);
                    }
            },
            new TitleDataProcess () {
                Key = EXTERNAL_LINK_KEY,
                    Result = x => {
                        externalLinks = JsonWrapper.DeserializeObject <JsonDatabase.ExternalLinkData> (x).Links;
                        SetJsonToPlayerPrefs (EXTERNAL_LINK_KEY, x);
                    }
            },
            new TitleDataProcess () {
                Key = ADSETTING_KEY,
                    Result = x => {
                        adSetting = JsonUtility.FromJson<AdSetting>(x);
                        SetJsonToPlayerPrefs (ADSETTING_KEY, x);
                    }
            },
            new TitleDataProcess () {
                Key = FUEL_KEY,
                    Result = x => {
                        fuels = JsonWrapper.DeserializeObject <JsonDatabase.FuelData> (x).fuels;
                        SetJsonToPlayerPrefs (FUEL_KEY, x);
                    }
            },
            new TitleDataProcess () {
                Key = FARE_KEY,
                    Result = x => {
                        // Fares are read from the top level of a JsonDatabase object and are not
                        // cached, so they exist only after a server load.
                        fares = JsonWrapper.DeserializeObject <JsonDatabase> (x).fares;
                    }
            },
            new TitleDataProcess () {
                Key = BONUS_MULTIPLIER_KEY,
                    Result = x => {
                        // Parsed as a whole number and not cached.
                        bonusMultiplier = int.Parse (x);
                    }
            },
            new TitleDataProcess () {
                Key = REPORT_INFOS_KEY,
                    Result = x => {
                        // One title entry fills two fields, reportReasons and secretKey, and the
                        // whole raw string is cached.
                        var reportInfos = JsonWrapper.DeserializeObject<JsonDatabase.ReportInfos>(x);
                        reportReasons = reportInfos.reportReasons;
                        secretKey = reportInfos.secretKey;
                        SetJsonToPlayerPrefs (REPORT_INFOS_KEY, x);
                    }
            },
            new TitleDataProcess () {
                Key = GAME_CONFIG_KEY,
                    Result = x => {
                        Debug.Log (x);
                        // Not cached, so gameConfig is set only after a server load.
                        gameConfig = JsonWrapper.DeserializeObject<GameConfig> (x);
                    }
            },
        };

        for (int i = 0; i < processes.Count; i++) {
            var process = processes[i];
            // Finds this handler's value by position. For example, ADSETTING_KEY is index 6, so
            // result[6] is used. The Count check guards against a list shorter than the key list.
            int keyIndex = TitleDataKeys.IndexOf (process.Key);
            if ((result.Count > keyIndex) && result[keyIndex] != string.Empty) {
                process.Result (result[keyIndex]);
            } else {
                Debug.LogError ("Title data in server has no key for:" + process.Key);
            }
        }
    }

    /// <summary>
    /// Builds a list in TitleDataKeys order, using an empty string for keys the server did not
    /// send, so those keys are logged by DeserializeTitleData instead of shifting later values.
    /// SetDictionary must run before OverrideAccessoriesPrice, because the override reads the
    /// accessory price lookup it builds.
    /// </summary>
    public void LoadDatabase (Dictionary<string, string> TitleDatas) {
        List<string> newData = new List<string> ();

        foreach (string key in TitleDataKeys) {
            if (TitleDatas.ContainsKey (key)) {
                newData.Add (TitleDatas[key]);
            } else {
                newData.Add (string.Empty);
            }
        }

        DeserializeTitleData (newData);
        SetDictionary ();
        OverrideAccessoriesPrice ();
    }

    /// <summary>
    /// For each local accessory, the server price replaces the local one whenever the lookup
    /// returns 0 or more; -1 means the id is not on the server. For example, server id X at 500
    /// sets X's local value to 500, while an id missing from the server keeps its local price.
    /// </summary>
    private void OverrideAccessoriesPrice () {
        var priceList = accessoryList.accessoryPrice.priceList;
        for (int i = 0; i < priceList.Count; i++) {
            var id = priceList[i].id;
            int price = GetAccessoryPrice (id);
            if (price >= 0) {
                priceList[i].value = price;
            }
        }
    }

    /// <summary>
    /// Runs its body only on the first call per instance. While the stored playCount is below
    /// adSetting.tapdaq.delay, it adds one. Once it reaches the delay, it shows the main-menu
    /// interstitial if one is ready and stops counting. With a delay of 3, calls in runs with
    /// counts 0, 1 and 2 only count up, and runs from count 3 onward try the ad.
    /// </summary>
    public void TapdaqDelayProcess () {
        string tag = "main-menu";
        if (!tapdaqDelayProcessed) {
            tapdaqDelayProcessed = true;
            int playCount = PlayerPrefs.GetInt ("playCount", 0);
            if (playCount >= adSetting.tapdaq.delay) {
                if (TapdaqController.IsInterstitialReady (tag)) {
                    TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeInterstitial, tag);
                }
            } else {
                PlayerPrefs.SetInt ("playCount", playCount + 1);
            }
        }
    }

    private bool tapdaqDelayProcessed;

    /// <summary>
    /// Adds one graph vertex per city, with each neighbor id mapped to its road distance. A
    /// neighbor id repeated within one city throws on Dictionary.Add.
    /// </summary>
    public void SetWorldMap () {
        worldMap = new Dijkstras.Graph ();
        foreach (City city in cities) {
            Dictionary<string, int> neighborRoadDistances = new Dictionary<string, int> ();
            foreach (City.Neighbor n in city.neighbors) {
                neighborRoadDistances.Add (n.id, n.distance);
            }
            worldMap.add_vertex (city.id, neighborRoadDistances);
        }
    }

    /// <summary>
    /// These lookup tables are static, so every Database instance and every static getter share
    /// them. They are filled only by SetDictionary.
    /// </summary>
    private static Dictionary<string, Bus> busLookup = new Dictionary<string, Bus> ();
    private static Dictionary<string, City> cityLookup = new Dictionary<string, City> ();
    private static Dictionary<string, Steer> steerLookup = new Dictionary<string, Steer> ();
    private static Dictionary<int, Reward> rewardLookup = new Dictionary<int, Reward> ();
    private static Dictionary<string, SDK> SDKLookup = new Dictionary<string, SDK> ();
    private static Dictionary<string, Transaction> transactionsLookup = new Dictionary<string, Transaction> ();
    private static Dictionary<string, AccessoryPrice.Price> accessoryPriceDetailLookup = new Dictionary<string, AccessoryPrice.Price> ();
    private static Dictionary<string, ExternalLink> externalLinkLookup = new Dictionary<string, ExternalLink> ();
    private static Dictionary<string, Fuel> fuelLookup = new Dictionary<string, Fuel> ();
    private static Dictionary<int, ReportReason> reportReasonLookup = new Dictionary<int, ReportReason>();

    /// <summary>
    /// Clears and refills each lookup from the current arrays, and runs each city's InitNeighbor
    /// along the way. Dictionary.Add throws on a duplicate id, which stops the rebuild of every
    /// table after that one.
    /// </summary>
    private void SetDictionary () {
        //Buses
        busLookup.Clear ();

        foreach (Bus bus in buses) {
            busLookup.Add (bus.id, bus);
        }

        //Cities
        cityLookup.Clear ();

        foreach (City city in cities) {
            cityLookup.Add (city.id, city);
            city.InitNeighbor ();
        }

        //Steer
        steerLookup.Clear ();

        foreach (var steer in steers) {
            steerLookup.Add (steer.id, steer);
        }

        //Rewards
        rewardLookup.Clear ();

        foreach (Reward reward in rewards) {
            rewardLookup.Add (reward.id, reward);
        }

        //Transactions
        transactionsLookup.Clear ();

        foreach (Transaction transaction in transactions) {
            transactionsLookup.Add (transaction.TransactionID, transaction);
        }

        //Accessory prices
        accessoryPriceDetailLookup.Clear ();

        foreach (var accessory in accessoryCost.priceList) {
            accessoryPriceDetailLookup.Add (accessory.id, accessory);
        }

        //SDK
        SDKLookup.Clear ();

        foreach (SDK SDK in SDKID) {
            SDKLookup.Add (SDK.SDKName, SDK);
        }

        //ExtLinks
        externalLinkLookup.Clear ();

        foreach (var link in externalLinks) {
            externalLinkLookup.Add (link.Name, link);
        }

        //Fuels
        fuelLookup.Clear ();

        foreach (var item in fuels) {
            fuelLookup.Add (item.id, item);
        }

        //Report Reasons
        reportReasonLookup.Clear ();

        foreach (var item in reportReasons) {
            reportReasonLookup.Add (item.id, item);
        }
    }

    /// <summary>
    /// The static getters read only the lookup tables, so until SetDictionary has run they find
    /// nothing and return the default or null.
    /// </summary>
    public static Steer GetSteer (string id) {
        if (steerLookup.ContainsKey (id)) {
            return steerLookup[id];
        }
        return default (Steer);
    }

    public static Bus GetBus (string id) {
        if (busLookup.ContainsKey (id)) {
            return busLookup[id];
        }
        return default (Bus);
    }

    public static Fuel GetFuel (string id) {
        if (fuelLookup.ContainsKey (id)) {
            return fuelLookup[id];
        }

        return null;
    }

    /// <summary>
    /// Built from the dictionary values, so the order follows dictionary enumeration and is not
    /// guaranteed to match the buses array.
    /// </summary>
    public static Bus[] GetAllBus () {
        List<Bus> busList = new List<Bus> ();
        foreach (var bus in busLookup.Values) {
            busList.Add (bus);
        }
        return busList.ToArray ();
    }

    public static Reward GetReward (int id) {
        if (rewardLookup.ContainsKey (id)) {
            return rewardLookup[id];
        }

        return null;
    }

    public static SDK GetSDKKey (string id) {
        if (SDKLookup.ContainsKey (id)) {
            return SDKLookup[id];
        }

        return null;
    }

    public static Transaction GetTransactionData (string id) {
        if (transactionsLookup.ContainsKey (id)) {
            return transactionsLookup[id];
        }

        return null;
    }

    /// <summary>
    /// Returns -1 when the id is unknown; OverrideAccessoriesPrice treats that as "keep the local
    /// price".
    /// </summary>
    public static int GetAccessoryPrice (string id) {
        if (accessoryPriceDetailLookup.ContainsKey (id)) {
            return accessoryPriceDetailLookup[id].value;
        }

        return -1;
    }

    public static ExternalLink GetExternalLink (string name) {
        if (externalLinkLookup.ContainsKey (name)) {
            return externalLinkLookup[name];
        }

        return null;
    }

    public static City GetCity (string id) {
        if (cityLookup.ContainsKey (id)) {
            return cityLookup[id];
        }

        return null;
    }

    /// <summary>
    /// Fares are directional: the entry for sourceID must list destinationID. If fares has A with
    /// neighbor B at 10, GetFare("A","B") is 10, but GetFare("B","A") is 0 unless B lists A. A
    /// missing pair gives 0.
    /// </summary>
    public int GetFare (string sourceID, string destinationID) {
        foreach (Fare f in fares) {
            if (f.cityID == sourceID) {
                foreach (Fare.Neighbor n in f.neighbors) {
                    if (n.cityID == destinationID) {
                        return n.fare;
                    }
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Sums one leg per consecutive pair, from cities[maxIndex] back to cities[0], with each leg
    /// looked up from the later city to the earlier one. For [A,B,C] and maxIndex 2, the result is
    /// GetFare(C,B) + GetFare(B,A). maxIndex must be at least 1 and inside the array.
    /// </summary>
    public int GetAccumulatedFare (string[] cities, int maxIndex) {
        if (maxIndex == 1) {
            return GetFare (cities[maxIndex], cities[maxIndex - 1]);
        } else {
            return GetFare (cities[maxIndex], cities[maxIndex - 1]) + GetAccumulatedFare (cities, maxIndex - 1);
        }
    }

    /// <summary>
    /// Uses the same directional lookup as GetFare, but returns passengerPerRoute, and 0 for a
    /// missing pair.
    /// </summary>
    public int GetPassengerRoute (string sourceID, string destinationID) {
        foreach (Fare f in fares) {
            if (f.cityID == sourceID) {
                foreach (Fare.Neighbor n in f.neighbors) {
                    if (n.cityID == destinationID) {
                        return n.passengerPerRoute;
                    }
                }
            }
        }

        return 0;
    }

    public VehicleGroup GetVehicleGroup (string groupId) {
        for (int i = 0; i < vehicleGroups.Count; i++) {
            var group = vehicleGroups[i];
            if (group.GroupId == groupId) {
                return group;
            }
        }

        return null;
    }

    /// <summary>
    /// A non-empty catalog is handed back at once as LOADED_CACHED, without any request. A fresh
    /// result is stored and sorted in place; because catalogItemData and result are then the same
    /// list, the caller receives it sorted. An empty response leaves Count at 0, so the next call
    /// requests again.
    /// </summary>
    private void LoadCatalogItems (Action<ShopCatalogResult, List<CatalogItem>> onCompleteLoadCatalogItem, Action<string> onError) {
        if (catalogItemData.Count > 0) {
            onCompleteLoadCatalogItem (ShopCatalogResult.LOADED_CACHED, catalogItemData);
            return;
        }
        Debug.Log("Call load catalog");
        EventManager.TriggerEvent (new BackendEvent.LoadCatalogItems (CATALOG_VERSION, (List<CatalogItem> result) => {
            Debug.Log("Complete load catalog");
            catalogItemData = result;
            catalogItemData.Sort (new CatalogItemComparer ());
            onCompleteLoadCatalogItem (ShopCatalogResult.LOADED_NEW, result);
        }, (string error) => {
            Debug.Log("Error load catalog");
            onError (error);
        }));
    }

    /// <summary>
    /// Not cached: every call requests the store and overwrites storeItemData. The backend error
    /// object is passed through unchanged.
    /// </summary>
    private void LoadStore (Action<List<StoreItem>> onCompleteLoadStoreItem, Action<PlayFabError> onError) {
        Debug.Log("Call load store");
        EventManager.TriggerEvent (new BackendEvent.LoadStoreItems (CATALOG_VERSION, STORE_ID, (List<StoreItem> result) => {
            Debug.Log("Complete load store");
            storeItemData = result;
            onCompleteLoadStoreItem (result);
        }, onError));
    }

    /// <summary>
    /// onFinish is called only after both the catalog and the store have loaded and been joined.
    /// </summary>
    public void LoadShop (Action onFinish, Action<ShopCatalogResult, List<CatalogItem>> onCompleteLoadCatalogItem, Action<string> onErrorLoadCatalogItem, Action<List<StoreItem>> onCompleteLoadStoreItem, Action<string> onErrorLoadStoreItem) {
        StartCoroutine (LoadShopCoroutine (onFinish, onCompleteLoadCatalogItem, onErrorLoadCatalogItem, onCompleteLoadStoreItem, onErrorLoadStoreItem));
    }

    /// <summary>
    /// Shared between the coroutine and the load callbacks, and reset at the start of each run, so
    /// overlapping LoadShop calls share the same flags.
    /// </summary>
    private bool _catalogFinishLoaded;
    private bool _storeFinishLoaded;
    private bool _catalogError;
    private bool _storeError;

    /// <summary>
    /// Loads in sequence: the catalog first, then the store. The error callbacks hide the loading
    /// screen themselves, because an error ends the coroutine before the final hide is reached.
    /// </summary>
    private IEnumerator LoadShopCoroutine (Action onFinish, Action<ShopCatalogResult, List<CatalogItem>> onCompleteLoadCatalogItem, Action<string> onErrorLoadCatalogItem, Action<List<StoreItem>> onCompleteLoadStoreItem, Action<string> onErrorLoadStoreItem) {
        EventManager.TriggerEvent (new UIEvent.ShowLoading("Load Store"));
        _catalogFinishLoaded = false;
        _catalogError = false;
        _storeFinishLoaded = false;
        _storeError = false;

        LoadCatalogItems ((ShopCatalogResult result, List<CatalogItem> catalogItemArr) => {
            _catalogFinishLoaded = true;
            onCompleteLoadCatalogItem (result, catalogItemArr);
        }, (string error) => {
            EventManager.TriggerEvent (new UIEvent.ShowLoading (false));
            _catalogFinishLoaded = true;
            _catalogError = true;
            onErrorLoadCatalogItem (error);
        });

        // Resumes once the catalog has finished or failed; an error sets both flags. When the
        // catalog comes from cache, its completion callback has already run synchronously, so the
        // flag is set before this wait begins.
        yield return new WaitWhile (() => {
            return !_catalogFinishLoaded && !_catalogError;
        });

        if (_catalogError) {
            Debug.Log("Catalog load error");
            yield break;
        }

        if (!_catalogError) {
            LoadStore ((List<StoreItem> result) => {
                _storeFinishLoaded = true;
                onCompleteLoadStoreItem (result);
            }, (PlayFabError error) => {
                EventManager.TriggerEvent (new UIEvent.ShowLoading (false));
                _storeFinishLoaded = true;
                _storeError = true;
                onErrorLoadStoreItem (error.ErrorMessage);
                Debug.LogError("Error load store");
            });

            yield return new WaitWhile (() => {
                return !_storeFinishLoaded && !_storeError;
            });

            if (_storeError) {
                Debug.Log("Store load error");
                yield break;
            }

            if (!_storeError) {
                // Rebuilds the joined list on each successful load. Each store item is found in
                // the sorted catalog by BinarySearch with the same comparer. For example, store
                // ids [b2, b1] against catalog [b1, b2] find b2 at index 1. The catalog's
                // CustomData becomes the model, and the store's currency prices are put on it.
                shopBusData.Clear();

                for (int i = 0; i < storeItemData.Count; i++) {
                    StoreItem storeItem = storeItemData[i];
                    string id = storeItem.ItemId;
                    int catalogIndex = catalogItemData.BinarySearch (new CatalogItem () {ItemId = id}, new CatalogItemComparer ());
                    CatalogItem catalogItem = catalogItemData[catalogIndex];
                    ShopBusModel shopBusModel = JsonWrapper.DeserializeObject<ShopBusModel> (catalogItem.CustomData);
                    shopBusModel.VirtualCurrencyPrices = storeItem.VirtualCurrencyPrices;

                    if (GameController.Instance.player.IsInventoryHasId (id)) {
                        shopBusModel.IsInInventory = true;
                    }

                    shopBusData.Add(shopBusModel);
                }

                onFinish();
            } else {
                onErrorLoadStoreItem ("error load store");
            }

            // Hides the loading screen on the success path.
            EventManager.TriggerEvent (new UIEvent.ShowLoading (false));
        }
    }

    /// <summary>
    /// Searches the joined shop list, so it returns null for every id until LoadShop has completed
    /// once.
    /// </summary>
    public ShopBusModel GetBusModel (string busId) {
        for (int i = 0; i < shopBusData.Count; i++) {
            ShopBusModel item = shopBusData[i];
            if (item.BusId.Equals (busId)) {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// The completeness check runs only for players with an account; offline mode without one skips
    /// it.
    /// </summary>
    private void OnStartOfflineMode (BackendEvent.StartOfflineMode eve) {
        if (eve.HasAccount) {
            CheckDataComplete ();
        }
    }

    public static float defaultRefundRate = .6F;
}
