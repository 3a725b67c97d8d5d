// Stand-in for the game's CloudScript on the PlayFab server: one handler per function the client calls, computed from the request and the stored state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab.LocalServer
{
    public static class CloudScriptFunctions
    {
        static readonly Dictionary<string, Func<ServerAccount, JObject, object>> functions = new Dictionary<string, Func<ServerAccount, JObject, object>>
        {
            { "ProcessAvailableSideJobs", ProcessAvailableSideJobs },
            { "RewardProcess", RewardProcess },
            { "PlayCareer", PlayCareer },
            { "GetCareerToken", (a, p) => a.CareerToken ?? string.Empty },
            { "StaminaExchangeToFuel", (a, p) => Refuel(a, SpendToken(a, PlayFabServer.Data.StaminaToken, PlayFabServer.Data.FuelExchangeStaminaCost)) },
            { "StaminaBonusReward", StaminaBonusReward },
            { "GetTimeTokenInfo", (a, p) => TokenInfo(a, (string)p["tokenId"]) },
            { "MoneyExchangeEmptyFuel", (a, p) => Refuel(a, Charge(a, "ExchangeEmptyFuel", 1)) },
            { "CustomLivery", (a, p) => Charge(a, "CustomLivery", 1) },
            { "CustomHorn", (a, p) => Charge(a, "CustomHorn", 1) },
            { "CraneService", (a, p) => Charge(a, "CraneService", 1) },
            { "PlayMultiplayerConvoy", (a, p) => Charge(a, "PlayMultiplayerConvoy", 1) },
            { "PlayMultiplayerLodger", (a, p) => Charge(a, "PlayMultiplayerLodger", 1) },
            { "RepairBus", (a, p) => Charge(a, "RepairBus", 1) },
            { "BuyFuel", BuyFuel },
            { "GetUserFuel", (a, p) => a.Fuel },
            { "ResetUserFuel", (a, p) => a.Fuel = PlayFabServer.Data.StartingFuel },
            { "FarePayment", FarePayment },
            { "TollPayment", TollPayment },
            { "PurchaseAccessories", PurchaseAccessories },
            { "GetCash", (a, p) => a.Balance(PlayFabServer.Data.CashCurrency) },
            { "GetGold", (a, p) => a.Balance(PlayFabServer.Data.GoldCurrency) },
            { "UpdatePlayerData", UpdatePlayerData },
            { "DeletePlayerData", DeletePlayerData },
            { "CreateCharacter", CreateCharacter },
            { "RemoveDuplicateBus", RemoveDuplicateBus },
            { "GiftForNewUser", GiftForNewUser },
            { "LoginFailsafe", LoginFailsafe },
            { "RemoveJoinHistory", (a, p) => { a.ReadOnlyData.Remove("JoinHistory"); return null; } },
            { "ConvertJoinedOperatorToBus", ConvertJoinedOperatorToBus },
            { "ResetAccount", ResetAccount },
            { "ResetCurrency", ResetCurrency },
            { "DeleteUsers", (a, p) => { PlayFabServer.Accounts.Remove(a); return null; } },
            { "CheckCurrentPlayerNoFBThenDelete", (a, p) => a.FacebookId == null && PlayFabServer.Accounts.Remove(a) },
        };

        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new EntryListConverter() } });

        /// <summary>
        /// Runs one function. Arguments reach it as JSON (dictionaries with object keys as [{key, value}]); its
        /// return value comes back as the SDK deserialises JSON: bool, long, double, string, or a JObject/JArray.
        /// </summary>
        internal static ExecuteCloudScriptResult Execute(ServerAccount account, string functionName, object parameter)
        {
            Func<ServerAccount, JObject, object> function;
            if (functionName == null || !functions.TryGetValue(functionName, out function))
                throw new ServerError(PlayFabErrorCode.CloudScriptNotFound, "No CloudScript function " + functionName);
            var args = parameter == null ? new JObject() : JToken.FromObject(parameter, serializer) as JObject ?? new JObject();
            object value;
            // A PlayFab script error also carries a stack trace and any logs written before the
            // throw; here the error holds only a type and a message, and Logs is empty.
            try { value = function(account, args); }
            catch (Exception e)
            {
                // A script that throws still answers through the success path, with the error set.
                return new ExecuteCloudScriptResult { FunctionName = functionName, Logs = new List<LogStatement>(), Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message } };
            }
            JToken token = value == null ? null : JToken.Parse(JsonConvert.SerializeObject(value, serializer.Converters[0]));
            var plain = token as JValue;
            // Logs is always empty in this stub, whereas PlayFab returns the statements that the
            // script logged.
            return new ExecuteCloudScriptResult
            {
                FunctionName = functionName,
                FunctionResult = plain != null ? plain.Value : token,
                Logs = new List<LogStatement>(),
            };
        }

        static string Title(string key)
        {
            string value;
            return PlayFabServer.Data.TitleData.TryGetValue(key, out value) ? value : null;
        }

        static int TitleInt(string key)
        {
            int value;
            return int.TryParse(Title(key), out value) ? value : 0;
        }

        /// <summary>A CurrencyType in title data, by name or number (money = 0, gold = 1): gold, or else cash.</summary>
        static string CurrencyOf(JToken type)
        {
            return type != null && (string.Equals(type.ToString(), "gold", StringComparison.OrdinalIgnoreCase) || type.ToString() == "1") ? PlayFabServer.Data.GoldCurrency : PlayFabServer.Data.CashCurrency;
        }

        static JObject Transaction(string id)
        {
            string json = Title("transactionType");
            if (json == null || id == null) return null;
            return JObject.Parse(json)["transaction"]?.Children<JObject>().FirstOrDefault(t => (string)t["TransactionID"] == id);
        }

        static void Add(ServerAccount account, string currency, int amount)
        {
            account.SetCurrency(currency, account.Balance(currency) + amount);
        }

        /// <summary>Takes the fee that title data names for the transaction; false when it is unknown or the balance is short.</summary>
        static bool Charge(ServerAccount account, string transactionId, int multiplier)
        {
            var transaction = Transaction(transactionId);
            if (transaction == null || multiplier < 1) return false;
            string currency = CurrencyOf(transaction["Currency"]);
            int cost = (int)transaction["Value"] * multiplier;
            if (account.Balance(currency) < cost) return false;
            Add(account, currency, -cost);
            return true;
        }

        /// <summary>A paid exchange of an empty tank: the server keeps the third of the tank that the client refills to.</summary>
        static bool Refuel(ServerAccount account, bool paid)
        {
            if (paid) account.Fuel = PlayFabServer.Data.ExchangedFuel;
            return paid;
        }

        static object TollPayment(ServerAccount account, JObject p)
        {
            string id = (string)p["paymentId"];
            bool known = Transaction(id) != null;
            bool paid = Charge(account, id, (int?)p["paymentMultiplier"] ?? 1);
            return new
            {
                isSuccess = paid,
                currentMoney = account.Balance(PlayFabServer.Data.CashCurrency),
                errorMessage = paid ? string.Empty : known ? "Insufficient funds" : "Unknown payment " + id,
            };
        }

        static object BuyFuel(ServerAccount account, JObject p)
        {
            string cash = PlayFabServer.Data.CashCurrency;
            JToken fuel = null;
            string json = Title("fuels");
            if (json != null) fuel = JObject.Parse(json)["fuels"]?.Children<JObject>().FirstOrDefault(f => (string)f["id"] == (string)p["fuelId"]);
            float current = (float?)p["currentAmount"] ?? 0f, amount = (float?)p["fuelAmount"] ?? 0f;
            int cost = (bool?)p["useMoney"] == true && fuel != null ? (int)Math.Round((float)fuel["price"] * amount) : 0;
            bool success = fuel != null && amount > 0 && account.Balance(cash) >= cost;
            if (success)
            {
                Add(account, cash, -cost);
                account.Fuel = current + amount;
            }
            return new { success = success, currentFuel = account.Fuel, currentMoney = account.Balance(cash) };
        }

        /// <summary>Side jobs count per local day (the client sends its UTC offset in hours); a new day starts the count again.</summary>
        static void RollSideJobDay(ServerAccount account)
        {
            DateTime today = PlayFabServer.Now().AddHours(account.SideJobsUtcOffset).Date;
            if (account.SideJobsDay != today)
            {
                account.SideJobsDay = today;
                account.SideJobsDone = 0;
            }
        }

        static object ProcessAvailableSideJobs(ServerAccount account, JObject p)
        {
            account.SideJobsUtcOffset = (int?)p["data"] ?? 0;
            RollSideJobDay(account);
            return Math.Max(0, TitleInt("maxSideJobs") - account.SideJobsDone);
        }

        /// <summary>Pays the reward of the next side job of the day (reward id = jobs done + 1); nothing when none is left.</summary>
        static object RewardProcess(ServerAccount account, JObject p)
        {
            RollSideJobDay(account);
            if (account.SideJobsDone >= TitleInt("maxSideJobs") || Title("rewards") == null) return null;
            var reward = JObject.Parse(Title("rewards"))["rewards"]?.Children<JObject>().FirstOrDefault(r => (int?)r["id"] == account.SideJobsDone + 1);
            if (reward == null) return null;
            Add(account, CurrencyOf(reward["type"]), (int)reward["value"]);
            account.SideJobsDone++;
            return reward;
        }

        /// <summary>A time-recharged token (stamina): +1 every RechargeSeconds up to Max; bonuses may pass Max.</summary>
        static int Settle(ServerAccount account, string tokenId, ServerData.TimeTokenSetting setting)
        {
            DateTime now = PlayFabServer.Now();
            KeyValuePair<int, DateTime> state;
            if (!account.TimeTokens.TryGetValue(tokenId, out state)) state = new KeyValuePair<int, DateTime>(setting.Max, now);
            int value = state.Key;
            DateTime since = state.Value;
            if (value >= setting.Max || setting.RechargeSeconds <= 0) since = now;
            else
            {
                int gained = (int)((now - since).TotalSeconds / setting.RechargeSeconds);
                value = Math.Min(setting.Max, value + gained);
                since = value >= setting.Max ? now : since.AddSeconds(gained * setting.RechargeSeconds);
            }
            account.TimeTokens[tokenId] = new KeyValuePair<int, DateTime>(value, since);
            return value;
        }

        static void SetToken(ServerAccount account, string tokenId, int value)
        {
            account.TimeTokens[tokenId] = new KeyValuePair<int, DateTime>(value, account.TimeTokens[tokenId].Value);
        }

        static bool SpendToken(ServerAccount account, string tokenId, int cost)
        {
            ServerData.TimeTokenSetting setting;
            if (!PlayFabServer.Data.TimeTokens.TryGetValue(tokenId, out setting)) return false;
            int value = Settle(account, tokenId, setting);
            if (value < cost) return false;
            SetToken(account, tokenId, value - cost);
            return true;
        }

        static object TokenInfo(ServerAccount account, string tokenId)
        {
            ServerData.TimeTokenSetting setting;
            if (tokenId == null || !PlayFabServer.Data.TimeTokens.TryGetValue(tokenId, out setting))
                return new { CurrentValue = 0, RechargeTime = 0, RechargeMax = 0, SecondsToRecharge = 0, Error = "Unknown time token " + tokenId };
            int value = Settle(account, tokenId, setting);
            int toRecharge = value >= setting.Max ? 0 : setting.RechargeSeconds - (int)(PlayFabServer.Now() - account.TimeTokens[tokenId].Value).TotalSeconds;
            return new { CurrentValue = value, RechargeTime = setting.RechargeSeconds, RechargeMax = setting.Max, SecondsToRecharge = toRecharge, Error = (string)null };
        }

        static object StaminaBonusReward(ServerAccount account, JObject p)
        {
            string id = PlayFabServer.Data.StaminaToken;
            ServerData.TimeTokenSetting setting;
            if (PlayFabServer.Data.TimeTokens.TryGetValue(id, out setting)) SetToken(account, id, Settle(account, id, setting) + PlayFabServer.Data.StaminaBonus);
            return TokenInfo(account, id);
        }

        /// <summary>Spends stamina for a career run and issues the run's token, which GetCareerToken and FarePayment check.</summary>
        static object PlayCareer(ServerAccount account, JObject p)
        {
            bool success = SpendToken(account, PlayFabServer.Data.StaminaToken, PlayFabServer.Data.CareerStaminaCost);
            if (success) account.CareerToken = Guid.NewGuid().ToString("N");
            return new { success = success, careerToken = success ? account.CareerToken : string.Empty };
        }

        static int Fare(JToken fares, string source, string destination)
        {
            var city = fares?.Children<JObject>().FirstOrDefault(f => (string)f["cityID"] == source);
            var neighbor = city?["neighbors"]?.Children<JObject>().FirstOrDefault(n => (string)n["cityID"] == destination);
            return neighbor == null ? 0 : (int)neighbor["fare"];
        }

        /// <summary>
        /// Pays the fares of the riders dropped: per trip, riders × the fares along its route (leg i → i−1, as the
        /// client counts), times bonusMultiplier when the bonus was taken. −1 when the career token is not this run's.
        /// </summary>
        static object FarePayment(ServerAccount account, JObject p)
        {
            string token = (string)p["careerToken"];
            if (string.IsNullOrEmpty(token) || token != account.CareerToken) return -1;
            JToken fares = Title("fares") == null ? null : JObject.Parse(Title("fares"))["fares"];
            int earned = 0;
            foreach (var trip in (p["tripRecords"] as JArray ?? new JArray()).Children<JObject>())
            {
                int riders = (int?)trip["value"] ?? 0;
                var route = trip["key"]?["routePassed"]?.Select(c => (string)c).ToArray() ?? new string[0];
                if (riders <= 0) continue;
                int fare = 0;
                for (int i = route.Length - 1; i >= 1; i--) fare += Fare(fares, route[i], route[i - 1]);
                if (fare > 0) earned += fare * riders;
            }
            if ((bool?)p["bonusTaken"] == true) earned *= Math.Max(1, TitleInt("bonusMultiplier"));
            Add(account, PlayFabServer.Data.CashCurrency, earned);
            return earned;
        }

        /// <summary>
        /// Buys accessories for an owned bus and refunds removed ones (refundRate of their price), by the price ids of
        /// title data accessoryPrice; the bus's owned accessory list is kept under &lt;prefix&gt;Accessories_&lt;bus&gt;.
        /// </summary>
        static object PurchaseAccessories(ServerAccount account, JObject p)
        {
            string cash = PlayFabServer.Data.CashCurrency, busId = (string)p["busID"];
            var prices = Title("accessoryPrice") == null ? new JObject() : JObject.Parse(Title("accessoryPrice"));
            Func<string, int?> price = id => (int?)prices["priceList"]?.Children<JObject>().FirstOrDefault(x => (string)x["id"] == id)?["value"];
            Func<string, List<string>> list = key => (p[key] as JArray)?.Select(x => (string)x).ToList() ?? new List<string>();
            var buy = list("accessoriesToPurchase");
            var remove = list("accessoriesToRemove");
            var buyPrices = list("purchasePriceIDs").Select(price).ToList();
            var refundPrices = list("refundPriceIDs").Select(price).ToList();
            bool valid = account.Inventory.Any(i => i.ItemId == busId) && buyPrices.All(x => x.HasValue) && refundPrices.All(x => x.HasValue);
            float refundRate = (float?)prices["refundRate"] ?? 0f;
            int cost = valid ? buyPrices.Sum(x => x.Value) - refundPrices.Sum(x => (int)(refundRate * x.Value)) : 0;
            if (!valid || account.Balance(cash) < cost) return new { success = false, currentMoney = account.Balance(cash) };
            Add(account, cash, -cost);
            string key = PlayFabServer.Data.PlayerDataPrefix + "Accessories_" + busId;
            var owned = account.GetData(key) == null ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(account.GetData(key)) ?? new List<string>();
            foreach (var id in remove) owned.Remove(id);
            owned.AddRange(buy.Where(id => !owned.Contains(id)));
            account.SetData(key, JsonConvert.SerializeObject(owned));
            return new { success = true, currentMoney = account.Balance(cash) };
        }

        static object UpdatePlayerData(ServerAccount account, JObject p)
        {
            foreach (var pair in p["data"] as JObject ?? new JObject())
                if (pair.Value.Type == JTokenType.Null) account.ReadOnlyData.Remove(pair.Key);
                else account.SetData(pair.Key, pair.Value.Type == JTokenType.String ? (string)pair.Value : pair.Value.ToString(Formatting.None));
            return null;
        }

        static object DeletePlayerData(ServerAccount account, JObject p)
        {
            foreach (var key in p["data"] as JArray ?? new JArray()) account.ReadOnlyData.Remove((string)key);
            return null;
        }

        /// <summary>Gives the new character its name, when the name is valid and free.</summary>
        static object CreateCharacter(ServerAccount account, JObject p)
        {
            try { PlayFabServer.SetDisplayName(account, (string)p["data"]); }
            catch (ServerError) { }
            return null;
        }

        static object RemoveDuplicateBus(ServerAccount account, JObject p)
        {
            var seen = new HashSet<string>();
            account.Inventory.RemoveAll(i => !seen.Add(i.ItemId));
            return null;
        }

        static void GrantMissing(ServerAccount account, IEnumerable<string> itemIds)
        {
            foreach (var itemId in itemIds)
                if (!account.Inventory.Any(i => i.ItemId == itemId)) PlayFabServer.Grant(account, PlayFabServer.Data.GiftCatalogVersion, itemId);
        }

        /// <summary>Once per account: the gift items and currencies of data/server.json, and the first gift bus selected.</summary>
        static object GiftForNewUser(ServerAccount account, JObject p)
        {
            if (account.GiftGranted) return null;
            account.GiftGranted = true;
            GrantMissing(account, PlayFabServer.Data.GiftItems);
            foreach (var pair in PlayFabServer.Data.GiftCurrencies) Add(account, pair.Key, pair.Value);
            return LoginFailsafe(account, p);
        }

        /// <summary>Mends what a login needs: an empty inventory after the gift gets the gift items again; the selected bus must be owned.</summary>
        static object LoginFailsafe(ServerAccount account, JObject p)
        {
            if (account.GiftGranted && account.Inventory.Count == 0) GrantMissing(account, PlayFabServer.Data.GiftItems);
            string key = PlayFabServer.Data.PlayerDataPrefix + "SelectedBusId";
            string selected = account.GetData(key);
            if (account.Inventory.Count > 0 && !account.Inventory.Any(i => i.ItemId == selected)) account.SetData(key, account.Inventory[0].ItemId);
            return null;
        }

        /// <summary>JoinHistory (a JSON list of bus ids the player drove for operators) becomes owned buses; the history is then cleared.</summary>
        static object ConvertJoinedOperatorToBus(ServerAccount account, JObject p)
        {
            string history = account.GetData("JoinHistory");
            if (string.IsNullOrEmpty(history)) return false;
            List<string> ids;
            try { ids = JsonConvert.DeserializeObject<List<string>>(history) ?? new List<string>(); }
            catch (JsonException) { ids = history.Split(',').Select(s => s.Trim()).ToList(); }
            var catalog = PlayFabServer.CatalogItems(PlayFabServer.Data.GiftCatalogVersion);
            GrantMissing(account, ids.Where(id => catalog.Any(c => c.ItemId == id)));
            account.SetData("JoinHistory", string.Empty);
            return true;
        }

        static object ResetCurrency(ServerAccount account, JObject p)
        {
            foreach (var currency in account.Currencies.Keys.ToList()) account.SetCurrency(currency, 0);
            foreach (var pair in PlayFabServer.Data.StartingCurrencies) account.SetCurrency(pair.Key, pair.Value);
            return null;
        }

        /// <summary>Back to a fresh account: data, inventory, currencies, fuel, tokens, side jobs and the gift.</summary>
        static object ResetAccount(ServerAccount account, JObject p)
        {
            account.ReadOnlyData.Clear();
            account.Inventory.Clear();
            account.TimeTokens.Clear();
            account.Fuel = PlayFabServer.Data.StartingFuel;
            account.CareerToken = string.Empty;
            account.SideJobsDone = 0;
            account.GiftGranted = false;
            return ResetCurrency(account, p);
        }

        /// <summary>Writes a dictionary whose keys are objects as [{key, value}], so no key is lost to ToString.</summary>
        class EntryListConverter : JsonConverter
        {
            public override bool CanRead { get { return false; } }

            public override bool CanConvert(Type type)
            {
                var dictionary = type.GetInterfaces().Concat(new[] { type }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
                if (dictionary == null) return false;
                var key = dictionary.GetGenericArguments()[0];
                return !(key.IsPrimitive || key.IsEnum || key == typeof(string) || key == typeof(decimal) || key == typeof(Guid) || key == typeof(DateTime));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartArray();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("key");
                    serializer.Serialize(writer, entry.Key);
                    writer.WritePropertyName("value");
                    serializer.Serialize(writer, entry.Value);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }

            public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
