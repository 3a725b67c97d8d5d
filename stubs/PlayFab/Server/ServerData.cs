// Stand-in for the PlayFab title's configuration: title data, catalogs, stores and account settings read from data/.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab.LocalServer
{
    /// <summary>
    /// data/titledata.json (key → value; non-string values are kept as their JSON text),
    /// data/catalogs/&lt;version&gt;.json (catalog items; CustomData may be an object),
    /// data/stores/&lt;storeId&gt;.json ({CatalogVersion, Store}) and data/server.json (the fields below).
    /// </summary>
    public class ServerData
    {
        public Dictionary<string, string> TitleData = new Dictionary<string, string>();
        public Dictionary<string, List<CatalogItem>> Catalogs = new Dictionary<string, List<CatalogItem>>();
        public Dictionary<string, StoreData> Stores = new Dictionary<string, StoreData>();

        public string CashCurrency = "RP";
        public string GoldCurrency = "GD";
        public Dictionary<string, int> StartingCurrencies = new Dictionary<string, int>();
        public List<string> GiftItems = new List<string>();
        public Dictionary<string, int> GiftCurrencies = new Dictionary<string, int>();
        public string GiftCatalogVersion = "bus-main";
        public string PlayerDataPrefix = "BUSSID_";
        public List<string> WealthStatistics = new List<string>();
        public Dictionary<string, string> StatisticResets = new Dictionary<string, string>();
        public float StartingFuel;
        public float ExchangedFuel;
        public Dictionary<string, TimeTokenSetting> TimeTokens = new Dictionary<string, TimeTokenSetting>();
        public string StaminaToken = "Stamina";
        public int CareerStaminaCost = 1;
        public int StaminaBonus = 1;
        public int FuelExchangeStaminaCost = 1;

        public class StoreData
        {
            public string CatalogVersion;
            public List<StoreItem> Store = new List<StoreItem>();
        }

        public class TimeTokenSetting
        {
            public int Max;
            public int RechargeSeconds;
        }

        public static ServerData Load()
        {
            string folder = FindFolder();
            var data = new ServerData();
            // If no data/ folder holding titledata.json is found, the title has no title data,
            // catalogs or stores, so every catalog, store and purchase request fails. A PlayFab
            // title keeps this configuration on the service instead.
            if (folder == null) return data;

            string server = Path.Combine(folder, "server.json");
            if (File.Exists(server)) JsonConvert.PopulateObject(File.ReadAllText(server), data);

            string title = Path.Combine(folder, "titledata.json");
            if (File.Exists(title))
                foreach (var pair in JObject.Parse(File.ReadAllText(title)))
                    data.TitleData[pair.Key] = pair.Value.Type == JTokenType.String ? (string)pair.Value : pair.Value.ToString(Formatting.None);

            string catalogs = Path.Combine(folder, "catalogs");
            if (Directory.Exists(catalogs))
                foreach (var file in Directory.GetFiles(catalogs, "*.json"))
                {
                    var items = new List<CatalogItem>();
                    string version = Path.GetFileNameWithoutExtension(file);
                    foreach (JObject item in JArray.Parse(File.ReadAllText(file)))
                    {
                        var custom = item["CustomData"];
                        if (custom != null && custom.Type != JTokenType.String) item["CustomData"] = custom.ToString(Formatting.None);
                        var catalogItem = item.ToObject<CatalogItem>();
                        catalogItem.CatalogVersion = version;
                        items.Add(catalogItem);
                    }
                    data.Catalogs[version] = items;
                }

            string stores = Path.Combine(folder, "stores");
            if (Directory.Exists(stores))
                foreach (var file in Directory.GetFiles(stores, "*.json"))
                    data.Stores[Path.GetFileNameWithoutExtension(file)] = JsonConvert.DeserializeObject<StoreData>(File.ReadAllText(file));
            return data;
        }

        /// <summary>data/ next to the running assembly, else the first data/ holding titledata.json up from there or from the working folder.</summary>
        public static string FindFolder()
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "data");
                    if (File.Exists(Path.Combine(candidate, "titledata.json"))) return candidate;
                }
            return null;
        }
    }
}
