// Stand-in for a player account on the PlayFab server: what the in-process server stores per player.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab.LocalServer
{
    /// <summary>One player's stored state. Tests may read it and set it directly (e.g. SetCurrency).</summary>
    public class ServerAccount
    {
        public string PlayFabId;
        public string AndroidDeviceId;
        public string FacebookId;
        public string DisplayName;
        public DateTime Created;
        public bool Banned;
        public string SessionTicket;
        public string PhotonToken;
        public readonly Dictionary<string, UserDataRecord> ReadOnlyData = new Dictionary<string, UserDataRecord>();
        public readonly List<ItemInstance> Inventory = new List<ItemInstance>();
        public readonly Dictionary<string, int> Currencies = new Dictionary<string, int>();
        /// <summary>Statistic name → (value, period stamp it was written in).</summary>
        public readonly Dictionary<string, KeyValuePair<int, int>> Statistics = new Dictionary<string, KeyValuePair<int, int>>();

        // CloudScript state
        public bool GiftGranted;
        public float Fuel;
        public string CareerToken = string.Empty;
        public int SideJobsDone;
        public DateTime SideJobsDay;
        public int SideJobsUtcOffset;
        /// <summary>Time token id → (value at Since, Since).</summary>
        public readonly Dictionary<string, KeyValuePair<int, DateTime>> TimeTokens = new Dictionary<string, KeyValuePair<int, DateTime>>();

        public int Balance(string currency)
        {
            int value;
            return Currencies.TryGetValue(currency, out value) ? value : 0;
        }

        /// <summary>Sets a balance; the wealth statistics follow the cash balance.</summary>
        public void SetCurrency(string currency, int value)
        {
            Currencies[currency] = value;
            if (currency == PlayFabServer.Data.CashCurrency)
                foreach (var name in PlayFabServer.Data.WealthStatistics)
                    Statistics[name] = new KeyValuePair<int, int>(value, PlayFabServer.Period(name));
        }

        public void SetData(string key, string value)
        {
            ReadOnlyData[key] = new UserDataRecord { Value = value, LastUpdated = PlayFabServer.Now() };
        }

        public string GetData(string key)
        {
            UserDataRecord record;
            return ReadOnlyData.TryGetValue(key, out record) ? record.Value : null;
        }
    }

    /// <summary>A request the server refuses; the client hands Error to the request's error callback.</summary>
    public class ServerError : Exception
    {
        public readonly PlayFabError Error;

        public ServerError(PlayFabErrorCode code, string message, int httpCode = 400) : base(message)
        {
            Error = new PlayFabError { Error = code, ErrorMessage = message, HttpCode = httpCode };
        }
    }
}
