// Stand-in for the PlayFab server (the game's backend): accounts, links, player data, inventory, currencies and leaderboards, kept in a folder of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PlayFab.ClientModels;

namespace PlayFab.LocalServer
{
    /// <summary>
    /// The in-process server behind PlayFabClientAPI. Its state lives in memory until Reset, and
    /// in the folder that Open names, across starts.
    /// Tests reach it here: CurrentPlayer, Find*, CreateAccount, ServerAccount.SetCurrency, Data.TitleData, Now.
    /// </summary>
    public static class PlayFabServer
    {
        static ServerData data;
        static readonly List<ServerAccount> accounts = new List<ServerAccount>();
        static long serial;
        static string folder;

        /// <summary>What the server keeps across starts: every account as stored, and the serial its ids count on from.</summary>
        class State
        {
            public List<ServerAccount> Accounts;
            public long Serial;
        }

        /// <summary>The server's clock (UTC). Tests may replace it; Reset restores the real clock.</summary>
        public static Func<DateTime> Now = () => DateTime.UtcNow;

        /// <summary>Who a Facebook access token belongs to. By default the token string is the Facebook id.</summary>
        public static Func<string, string> FacebookIdOfToken = token => token;

        public static ServerData Data { get { return data ?? (data = ServerData.Load()); } }

        /// <summary>Clears the server with the engine stand-in's StandIn.Reset (its OnReset event, once the engine declares it).</summary>
        static PlayFabServer()
        {
            var onReset = typeof(UnityEngine.StandIn).GetEvent("OnReset");
            if (onReset != null) onReset.AddEventHandler(null, (Action)Reset);
        }

        public static IList<ServerAccount> Accounts { get { return accounts; } }

        /// <summary>The account the client is signed in to, or null.</summary>
        public static ServerAccount CurrentPlayer { get { return AccountOfTicket(PlayFabClientAPI.SessionTicket); } }

        /// <summary>Forgets every account, the client's session and the folder, and reloads data/ on next use.</summary>
        public static void Reset()
        {
            accounts.Clear();
            folder = null;
            data = null;
            serial = 0;
            Now = () => DateTime.UtcNow;
            FacebookIdOfToken = token => token;
            PlayFabClientAPI.SessionTicket = null;
        }

        /// <summary>Keeps the server's state in the folder: loads what an earlier start stored there; Store writes it back.</summary>
        public static void Open(string path)
        {
            folder = path;
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "state.json");
            if (!File.Exists(file)) return;
            State state = JsonConvert.DeserializeObject<State>(File.ReadAllText(file));
            accounts.Clear();
            accounts.AddRange(state.Accounts);
            serial = state.Serial;
        }

        /// <summary>Writes the state to the folder that Open named (PlayFabClientAPI calls it after each request).</summary>
        internal static void Store()
        {
            if (folder != null) File.WriteAllText(Path.Combine(folder, "state.json"), JsonConvert.SerializeObject(new State { Accounts = accounts, Serial = serial }, Formatting.Indented));
        }

        public static ServerAccount Find(string playFabId) { return accounts.FirstOrDefault(a => a.PlayFabId == playFabId); }

        public static ServerAccount FindByDevice(string deviceId) { return accounts.FirstOrDefault(a => a.AndroidDeviceId == deviceId); }

        public static ServerAccount FindByFacebook(string facebookId) { return accounts.FirstOrDefault(a => a.FacebookId == facebookId); }

        internal static ServerAccount AccountOfTicket(string ticket)
        {
            return ticket == null ? null : accounts.FirstOrDefault(a => a.SessionTicket == ticket);
        }

        /// <summary>A new account with the starting currencies and fuel of data/server.json.</summary>
        public static ServerAccount CreateAccount(string androidDeviceId = null, string facebookId = null)
        {
            var account = new ServerAccount
            {
                PlayFabId = (0x5A00000000000000L + ++serial).ToString("X16"),
                AndroidDeviceId = androidDeviceId,
                FacebookId = facebookId,
                Created = Now(),
                Fuel = Data.StartingFuel,
            };
            foreach (var pair in Data.StartingCurrencies) account.SetCurrency(pair.Key, pair.Value);
            accounts.Add(account);
            return account;
        }

        /// <summary>For the Photon stand-in: true when token is the last Photon token issued to playFabId.</summary>
        public static bool IsPhotonTokenValid(string playFabId, string token)
        {
            var account = Find(playFabId);
            return account != null && token != null && account.PhotonToken == token;
        }

        internal static LoginResult LoginWithDevice(string deviceId, bool create, GetPlayerCombinedInfoRequestParams info)
        {
            if (string.IsNullOrEmpty(deviceId)) throw new ServerError(PlayFabErrorCode.InvalidParams, "AndroidDeviceId is required");
            return Login(FindByDevice(deviceId), create, () => CreateAccount(androidDeviceId: deviceId), info);
        }

        internal static LoginResult LoginWithFacebook(string accessToken, bool create, GetPlayerCombinedInfoRequestParams info)
        {
            // The token is never checked with Facebook: unless a test replaces FacebookIdOfToken,
            // any non-empty token signs in or links as the Facebook id of the same text, whereas
            // PlayFab validates the access token with Facebook.
            string facebookId = string.IsNullOrEmpty(accessToken) ? null : FacebookIdOfToken(accessToken);
            if (string.IsNullOrEmpty(facebookId)) throw new ServerError(PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook access token");
            return Login(FindByFacebook(facebookId), create, () => CreateAccount(facebookId: facebookId), info);
        }

        static LoginResult Login(ServerAccount account, bool create, Func<ServerAccount> creator, GetPlayerCombinedInfoRequestParams info)
        {
            bool created = false;
            if (account == null)
            {
                if (!create) throw new ServerError(PlayFabErrorCode.AccountNotFound, "User not found");
                account = creator();
                created = true;
            }
            if (account.Banned) throw new ServerError(PlayFabErrorCode.AccountBanned, "The account making this request is currently banned", 403);
            // A ticket here has no expiry and stays valid until the next login to the same account
            // replaces it, whereas PlayFab session tickets expire after a time.
            account.SessionTicket = account.PlayFabId + "-" + Guid.NewGuid().ToString("N");
            return new LoginResult
            {
                PlayFabId = account.PlayFabId,
                SessionTicket = account.SessionTicket,
                NewlyCreated = created,
                InfoResultPayload = Payload(account, info),
            };
        }

        internal static void LinkDevice(ServerAccount account, string deviceId, bool force)
        {
            if (string.IsNullOrEmpty(deviceId)) throw new ServerError(PlayFabErrorCode.InvalidParams, "AndroidDeviceId is required");
            var owner = FindByDevice(deviceId);
            if (owner == account) return;
            if (owner != null && !force) throw new ServerError(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This device is already linked to another account");
            if (account.AndroidDeviceId != null && !force) throw new ServerError(PlayFabErrorCode.AccountAlreadyLinked, "This account is already linked to a device");
            if (owner != null) owner.AndroidDeviceId = null;
            account.AndroidDeviceId = deviceId;
        }

        internal static void UnlinkDevice(ServerAccount account, string deviceId)
        {
            if (account.AndroidDeviceId == null || (deviceId != null && deviceId != account.AndroidDeviceId))
                throw new ServerError(PlayFabErrorCode.AccountNotLinked, "This device is not linked to the account");
            account.AndroidDeviceId = null;
        }

        internal static void LinkFacebook(ServerAccount account, string accessToken, bool force)
        {
            string facebookId = string.IsNullOrEmpty(accessToken) ? null : FacebookIdOfToken(accessToken);
            if (string.IsNullOrEmpty(facebookId)) throw new ServerError(PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook access token");
            var owner = FindByFacebook(facebookId);
            if (owner == account) return;
            if (owner != null && !force) throw new ServerError(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This Facebook account is already linked to another account");
            if (account.FacebookId != null && !force) throw new ServerError(PlayFabErrorCode.AccountAlreadyLinked, "This account is already linked to Facebook");
            if (owner != null) owner.FacebookId = null;
            account.FacebookId = facebookId;
        }

        internal static void UnlinkFacebook(ServerAccount account)
        {
            if (account.FacebookId == null) throw new ServerError(PlayFabErrorCode.AccountNotLinked, "This account is not linked to Facebook");
            account.FacebookId = null;
        }

        internal static string SetDisplayName(ServerAccount account, string name)
        {
            if (name == null || name.Length < 3 || name.Length > 25) throw new ServerError(PlayFabErrorCode.InvalidParams, "DisplayName must be between 3 and 25 characters");
            if (accounts.Any(a => a != account && string.Equals(a.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
                throw new ServerError(PlayFabErrorCode.NameNotAvailable, "Name not available");
            account.DisplayName = name;
            return name;
        }

        /// <summary>The account named by playFabId, or the caller's own when none is named.</summary>
        internal static ServerAccount Other(ServerAccount caller, string playFabId)
        {
            if (string.IsNullOrEmpty(playFabId) || playFabId == caller.PlayFabId) return caller;
            var account = Find(playFabId);
            if (account == null) throw new ServerError(PlayFabErrorCode.AccountNotFound, "User not found");
            return account;
        }

        internal static UserAccountInfo AccountInfo(ServerAccount account)
        {
            return new UserAccountInfo
            {
                PlayFabId = account.PlayFabId,
                Created = account.Created,
                TitleInfo = new UserTitleInfo { DisplayName = account.DisplayName, Created = account.Created },
                FacebookInfo = account.FacebookId == null ? null : new UserFacebookInfo { FacebookId = account.FacebookId },
            };
        }

        internal static Dictionary<string, UserDataRecord> ReadOnlyData(ServerAccount account, List<string> keys)
        {
            var result = new Dictionary<string, UserDataRecord>();
            foreach (var pair in account.ReadOnlyData)
                if (keys == null || keys.Count == 0 || keys.Contains(pair.Key))
                    result[pair.Key] = new UserDataRecord { Value = pair.Value.Value, LastUpdated = pair.Value.LastUpdated };
            return result;
        }

        internal static Dictionary<string, string> TitleDataFor(List<string> keys)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in Data.TitleData)
                if (keys == null || keys.Count == 0 || keys.Contains(pair.Key)) result[pair.Key] = pair.Value;
            return result;
        }

        internal static GetPlayerCombinedInfoResultPayload Payload(ServerAccount account, GetPlayerCombinedInfoRequestParams info)
        {
            if (info == null) return null;
            // When UserData is asked for, this always gives an empty dictionary, because accounts
            // here keep only read-only data, whereas PlayFab returns the player's stored user
            // data.
            return new GetPlayerCombinedInfoResultPayload
            {
                AccountInfo = info.GetUserAccountInfo ? AccountInfo(account) : null,
                TitleData = info.GetTitleData ? TitleDataFor(info.TitleDataKeys) : null,
                UserData = info.GetUserData ? new Dictionary<string, UserDataRecord>() : null,
                UserReadOnlyData = info.GetUserReadOnlyData ? ReadOnlyData(account, info.UserReadOnlyDataKeys) : null,
                UserInventory = info.GetUserInventory ? InventoryCopy(account) : null,
                UserVirtualCurrency = info.GetUserVirtualCurrency ? new Dictionary<string, int>(account.Currencies) : null,
            };
        }

        internal static List<ItemInstance> InventoryCopy(ServerAccount account)
        {
            return account.Inventory.Select(i => new ItemInstance
            {
                ItemId = i.ItemId, ItemInstanceId = i.ItemInstanceId, ItemClass = i.ItemClass, CatalogVersion = i.CatalogVersion,
                DisplayName = i.DisplayName, PurchaseDate = i.PurchaseDate, UnitCurrency = i.UnitCurrency, UnitPrice = i.UnitPrice,
            }).ToList();
        }

        internal static List<CatalogItem> CatalogItems(string version)
        {
            List<CatalogItem> catalog;
            // A null catalog version fails with CatalogNotFound here, whereas PlayFab takes a null
            // CatalogVersion to mean the title's primary catalog.
            if (version == null || !Data.Catalogs.TryGetValue(version, out catalog)) throw new ServerError(PlayFabErrorCode.CatalogNotFound, "Catalog not found: " + version);
            return catalog.Select(c => new CatalogItem
            {
                ItemId = c.ItemId, ItemClass = c.ItemClass, CatalogVersion = c.CatalogVersion, DisplayName = c.DisplayName, CustomData = c.CustomData,
                VirtualCurrencyPrices = c.VirtualCurrencyPrices == null ? null : new Dictionary<string, uint>(c.VirtualCurrencyPrices),
            }).ToList();
        }

        internal static List<StoreItem> StoreItems(string version, string storeId)
        {
            ServerData.StoreData store;
            if (storeId == null || !Data.Stores.TryGetValue(storeId, out store) || (version != null && store.CatalogVersion != version))
                throw new ServerError(PlayFabErrorCode.StoreNotFound, "Store not found: " + storeId);
            return store.Store.Select(s => new StoreItem { ItemId = s.ItemId, VirtualCurrencyPrices = new Dictionary<string, uint>(s.VirtualCurrencyPrices) }).ToList();
        }

        internal static List<ItemInstance> Purchase(ServerAccount account, string version, string storeId, string itemId, string currency, int price)
        {
            var item = StoreItems(version, storeId).FirstOrDefault(s => s.ItemId == itemId);
            if (item == null) throw new ServerError(PlayFabErrorCode.ItemNotFound, "Item not in store: " + itemId);
            uint storePrice;
            if (currency == null || !item.VirtualCurrencyPrices.TryGetValue(currency, out storePrice))
                throw new ServerError(PlayFabErrorCode.WrongVirtualCurrency, "Item has no price in " + currency);
            if (price != storePrice) throw new ServerError(PlayFabErrorCode.WrongPrice, "Price " + price + " does not match " + storePrice);
            if (account.Balance(currency) < price) throw new ServerError(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
            account.SetCurrency(currency, account.Balance(currency) - price);
            return new List<ItemInstance> { Grant(account, Data.Stores[storeId].CatalogVersion, itemId, currency, (uint)price) };
        }

        /// <summary>Adds one catalog item to the account's inventory.</summary>
        public static ItemInstance Grant(ServerAccount account, string version, string itemId, string currency = null, uint price = 0)
        {
            var catalogItem = CatalogItems(version).FirstOrDefault(c => c.ItemId == itemId);
            if (catalogItem == null) throw new ServerError(PlayFabErrorCode.ItemNotFound, "Item not in catalog: " + itemId);
            var instance = new ItemInstance
            {
                ItemId = itemId, ItemInstanceId = (0x1700000000000000L + ++serial).ToString("X16"), ItemClass = catalogItem.ItemClass,
                CatalogVersion = version, DisplayName = catalogItem.DisplayName, PurchaseDate = Now(), UnitCurrency = currency, UnitPrice = price,
            };
            account.Inventory.Add(instance);
            return instance;
        }

        internal static string NewPhotonToken(ServerAccount account)
        {
            account.PhotonToken = Guid.NewGuid().ToString("N");
            return account.PhotonToken;
        }

        /// <summary>Which reset period a statistic's value belongs to now (data/server.json StatisticResets: Week or Month).</summary>
        public static int Period(string statistic)
        {
            string reset;
            // Only Week and Month reset here: a statistic that is not listed, or that has any
            // other interval such as Hour or Day, stays in period 0 and never resets, whereas
            // PlayFab also resets hourly and daily.
            if (!Data.StatisticResets.TryGetValue(statistic, out reset)) return 0;
            DateTime now = Now();
            if (reset == "Month") return now.Year * 100 + now.Month;
            if (reset == "Week") return (int)((now.Date - new DateTime(2001, 1, 1)).TotalDays / 7);
            return 0;
        }

        static List<PlayerLeaderboardEntry> Ranking(string statistic, ServerAccount include)
        {
            int period = Period(statistic);
            var entries = new List<KeyValuePair<ServerAccount, int>>();
            foreach (var account in accounts)
            {
                KeyValuePair<int, int> stat;
                if (account.Statistics.TryGetValue(statistic, out stat) && stat.Value == period) entries.Add(new KeyValuePair<ServerAccount, int>(account, stat.Key));
                else if (account == include) entries.Add(new KeyValuePair<ServerAccount, int>(account, 0));
            }
            return entries.OrderByDescending(e => e.Value).Select((e, i) => new PlayerLeaderboardEntry
            {
                PlayFabId = e.Key.PlayFabId, DisplayName = e.Key.DisplayName, Position = i, StatValue = e.Value,
            }).ToList();
        }

        internal static List<PlayerLeaderboardEntry> Leaderboard(string statistic, int start, int max)
        {
            return Ranking(statistic, null).Skip(Math.Max(0, start)).Take(Math.Min(Math.Max(max, 0), 100)).ToList();
        }

        internal static List<PlayerLeaderboardEntry> LeaderboardAround(ServerAccount player, string statistic, int max)
        {
            var ranking = Ranking(statistic, player);
            max = Math.Min(Math.Max(max, 1), 100);
            int index = ranking.FindIndex(e => e.PlayFabId == player.PlayFabId);
            int start = Math.Max(0, Math.Min(index - max / 2, ranking.Count - max));
            return ranking.Skip(start).Take(max).ToList();
        }
    }
}
