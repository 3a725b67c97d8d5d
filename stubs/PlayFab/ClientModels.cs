// Stand-in for the PlayFab SDK's PlayFab.ClientModels: the request and result models the game's code uses.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public enum CloudScriptRevisionOption { Live, Latest, Specific }

    /// <summary>
    /// The SDK's version also has GetPlayerProfile and ProfileConstraints, which this stub lacks.
    /// </summary>
    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetCharacterInventories;
        public bool GetCharacterList;
        public bool GetPlayerStatistics;
        public bool GetTitleData;
        public bool GetUserAccountInfo;
        public bool GetUserData;
        public bool GetUserInventory;
        public bool GetUserReadOnlyData;
        public bool GetUserVirtualCurrency;
        public List<string> PlayerStatisticNames;
        public List<string> TitleDataKeys;
        public List<string> UserDataKeys;
        public List<string> UserReadOnlyDataKeys;
    }

    /// <summary>
    /// The SDK's payload also holds character lists, statistics, the player profile and data
    /// versions; this one has no field for them, so the matching request flags bring nothing back.
    /// </summary>
    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo;
        public Dictionary<string, string> TitleData;
        public Dictionary<string, UserDataRecord> UserData;
        public Dictionary<string, UserDataRecord> UserReadOnlyData;
        public List<ItemInstance> UserInventory;
        public Dictionary<string, int> UserVirtualCurrency;
    }

    public class LoginWithAndroidDeviceIDRequest
    {
        public string TitleId;
        public bool? CreateAccount;
        public string AndroidDeviceId;
        public string OS;
        public string AndroidDevice;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithFacebookRequest
    {
        public string TitleId;
        public bool? CreateAccount;
        public string AccessToken;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    /// <summary>
    /// The SDK's LoginResult also carries EntityToken, LastLoginTime and SettingsForUser, which
    /// this stub lacks.
    /// </summary>
    public class LoginResult
    {
        public string PlayFabId;
        public string SessionTicket;
        public bool NewlyCreated;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class LinkFacebookAccountRequest
    {
        public string AccessToken;
        public bool? ForceLink;
    }

    public class LinkFacebookAccountResult { }

    public class UnlinkFacebookAccountRequest { }

    public class UnlinkFacebookAccountResult { }

    public class LinkAndroidDeviceIDRequest
    {
        public string AndroidDeviceId;
        public string OS;
        public string AndroidDevice;
        public bool? ForceLink;
    }

    public class LinkAndroidDeviceIDResult { }

    public class UnlinkAndroidDeviceIDRequest
    {
        public string AndroidDeviceId;
    }

    public class UnlinkAndroidDeviceIDResult { }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
        public string DisplayName;
    }

    public class GetAccountInfoRequest
    {
        public string PlayFabId;
    }

    public class GetAccountInfoResult
    {
        public UserAccountInfo AccountInfo;
    }

    public class UserAccountInfo
    {
        public string PlayFabId;
        public string Username;
        public DateTime Created;
        public UserTitleInfo TitleInfo;
        public UserFacebookInfo FacebookInfo;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
        public DateTime Created;
    }

    public class UserFacebookInfo
    {
        public string FacebookId;
    }

    public class UserDataRecord
    {
        public string Value;
        public DateTime LastUpdated;
    }

    public class GetUserDataRequest
    {
        public string PlayFabId;
        public List<string> Keys;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class GetPlayerCombinedInfoRequest
    {
        public string PlayFabId;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class GetPlayerCombinedInfoResult
    {
        public string PlayFabId;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetTitleDataRequest
    {
        public List<string> Keys;
    }

    public class GetTitleDataResult
    {
        public Dictionary<string, string> Data;
    }

    public class GetLeaderboardRequest
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetLeaderboardAroundPlayerRequest
    {
        public string PlayFabId;
        public string StatisticName;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardAroundPlayerResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId;
        public string DisplayName;
        public int Position;
        public int StatValue;
    }

    public class GetStoreItemsRequest
    {
        public string CatalogVersion;
        public string StoreId;
    }

    public class GetStoreItemsResult
    {
        public string CatalogVersion;
        public string StoreId;
        public List<StoreItem> Store;
    }

    public class StoreItem
    {
        public string ItemId;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }

    public class GetCatalogItemsRequest
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult
    {
        public List<CatalogItem> Catalog;
    }

    public class CatalogItem
    {
        public string ItemId;
        public string ItemClass;
        public string CatalogVersion;
        public string DisplayName;
        public string CustomData;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }

    public class PurchaseItemRequest
    {
        public string CatalogVersion;
        public string ItemId;
        public int Price;
        public string StoreId;
        public string VirtualCurrency;
    }

    public class PurchaseItemResult
    {
        public List<ItemInstance> Items;
    }

    public class ItemInstance
    {
        public string ItemId;
        public string ItemInstanceId;
        public string ItemClass;
        public string CatalogVersion;
        public string DisplayName;
        public DateTime? PurchaseDate;
        public string UnitCurrency;
        public uint UnitPrice;
    }

    public class GetUserInventoryRequest { }

    public class GetUserInventoryResult
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
    }

    public class GetPhotonAuthenticationTokenRequest
    {
        public string PhotonApplicationId;
    }

    public class GetPhotonAuthenticationTokenResult
    {
        public string PhotonCustomAuthenticationToken;
    }

    /// <summary>
    /// The SDK request also has SpecificRevision, which goes with RevisionSelection Specific; this
    /// stub lacks it, so Specific has no revision number to name.
    /// </summary>
    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
        public CloudScriptRevisionOption? RevisionSelection;
    }

    /// <summary>
    /// The SDK result also reports execution time, API and HTTP request counts, memory use and the
    /// revision run; this stub lacks them.
    /// </summary>
    public class ExecuteCloudScriptResult
    {
        public string FunctionName;
        /// <summary>Deserialised JSON as the SDK gives it: bool, long, double, string, or a JObject/JArray for objects.</summary>
        public object FunctionResult;
        public List<LogStatement> Logs;
        public ScriptExecutionError Error;
    }

    /// <summary>
    /// The SDK's ScriptExecutionError also has a StackTrace, which this stub lacks.
    /// </summary>
    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
    }

    public class LogStatement
    {
        public string Level;
        public string Message;
        public object Data;
    }
}
