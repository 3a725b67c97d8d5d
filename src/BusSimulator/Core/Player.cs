/*
 * Holds the player's currencies, selected bus, accessories, settings and inventory, and moves them
 * between memory, local PlayerPrefs storage and PlayFab user data. Local saves and loads use fixed
 * preference keys. GetKeys, GetDictionary and ConvertFromDictionary share one key list whose order
 * follows Database.GetAllBus, so a key's position tells which bus it belongs to. Stamina values
 * are only copied from a server time token and exposed read-only.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BusSimulator.Core
{
    public class Player : IPlayerData<Player>
    {
        public ObscuredInt cash;
        public int gold;
        private int _stamina;
        private DateTime _lastStaminaUpdated;
        private int _secondsToRecharge;
        private int _maxStaminaRecharge;
        private int _staminaRechargeRate;

        public string selectedBusID;
        public BusAccessoryData busAccessory;
        public GameSettings settings;
        public List<ItemInstance> inventory;
        /// <summary>
        /// Prepended to every PlayFab data key that GetKeys builds.
        /// </summary>
        private string prefix = "BUSSID_";

        public Player()
        {
            cash = 0;
            gold = 0;
            selectedBusID = string.Empty;
            settings = new GameSettings();
            inventory = new List<ItemInstance>();
        }

        public int Stamina
        {
            get
            {
                return _stamina;
            }
        }
        public DateTime LastStaminaUpdated
        {
            get
            {
                return _lastStaminaUpdated;
            }
        }
        public int SecondsToRecharge
        {
            get
            {
                return _secondsToRecharge;
            }
        }
        public int MaxStaminaRecharge
        {
            get
            {
                return _maxStaminaRecharge;
            }
        }
        public int StaminaRechargeRate
        {
            get
            {
               return _staminaRechargeRate;
            }
        }

        /// <summary>
        /// Takes the stamina from the server's time token, as of now.
        /// </summary>
        public void SetStamina(TimeTokenBackend.ReturnData token)
        {
            _stamina = token.CurrentValue;
            // The timestamp is taken from the local device clock when the token arrives, not from
            // the server.
            _lastStaminaUpdated = DateTime.Now;
            _secondsToRecharge = token.SecondsToRecharge;
            _maxStaminaRecharge = token.RechargeMax;
            _staminaRechargeRate = token.RechargeTime;
        }

        public void ResetCurrency(Action OnComplete, Action OnError)
        {
            // The loading overlay is hidden on both the success path and the failure path before
            // the caller's callback runs.
            EventManager.TriggerEvent(new UIEvent.ShowLoading("Reset Currency", LoadingMode.Plain, true));

            EventManager.TriggerEvent(new BackendEvent.ResetCurrency(() =>
            {
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                OnComplete();
            }, () =>
            {
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                OnError();
            }));
        }

        public void SaveToPlayerPref(string Name)
        {
            // A null name is stored as an empty string.
            if (string.IsNullOrEmpty(Name))
            {
                Name = string.Empty;
            }
            PlayerPrefs.SetString("name", Name);
            PlayerPrefs.Save();
        }
        public void SaveToPlayerPref()
        {
            PlayerPrefs.SetInt("cash", cash);
            PlayerPrefs.SetInt("gold", gold);
            PlayerPrefs.SetString("busId", selectedBusID);
            // Accessories are stored as JSON through ObscuredPrefs, under their own key.
            ObscuredPrefs.SetString("Accessories", JsonUtility.ToJson(busAccessory));
        }
        /// <summary>
        /// A negative argument means leave that value unchanged. For example, (-1, 50) sets only
        /// gold to 50, and each accepted value is updated both in memory and in PlayerPrefs.
        /// </summary>
        public void SaveToPlayerPref(int Cash, int Gold)
        {
            if (Cash > -1)
            {
                cash = Cash;
                PlayerPrefs.SetInt("cash", Cash);
            }
            if (Gold > -1)
            {
                gold = Gold;
                PlayerPrefs.SetInt("gold", Gold);
            }
            PlayerPrefs.Save();
        }
        public bool LoadFromPlayerPref()
        {
            try
            {
                // Settings are loaded first, whether or not the player keys exist.
                settings.Load();

                // Returns true only when cash, gold and bus ID were all saved before. The name key
                // is optional, and any exception during loading yields false.
                if (PlayerPrefs.HasKey("cash") && PlayerPrefs.HasKey("gold") && PlayerPrefs.HasKey("busId"))
                {
                    cash = PlayerPrefs.GetInt("cash");
                    gold = PlayerPrefs.GetInt("gold");
                    selectedBusID = PlayerPrefs.GetString("busId");
                    busAccessory = JsonUtility.FromJson<BusAccessoryData>(ObscuredPrefs.GetString("Accessories"));
                    if (PlayerPrefs.HasKey("name"))
                    {
                        string name = PlayerPrefs.GetString("name", string.Empty);
                        if (!name.Equals(string.Empty))
                        {
                            // Creates the account info and title info objects when they are
                            // missing, so the saved display name has somewhere to go.
                            if (GameController.Instance.userAccountInfo == null)
                            {
                                GameController.Instance.userAccountInfo = new UserAccountInfo();
                            }
                            if (GameController.Instance.userAccountInfo.TitleInfo == null)
                            {
                                GameController.Instance.userAccountInfo.TitleInfo = new UserTitleInfo();
                            }
                            if (GameController.Instance.userAccountInfo.TitleInfo.DisplayName == null)
                            {
                                GameController.Instance.userAccountInfo.TitleInfo.DisplayName = string.Empty;
                            }
                            GameController.Instance.userAccountInfo.TitleInfo.DisplayName = name;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public Dictionary<string, string> GetDictionary()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            List<string> keys = GetKeys();

            // Only the selected bus ID is sent. ConvertFromDictionary reads the accessory keys
            // from GetKeys, but this method does not write them.
            data.Add(keys[0], selectedBusID);

            return data;
        }

        /// <summary>
        /// Builds and returns a new Player from PlayFab user data without changing this instance.
        /// </summary>
        public Player ConvertFromDictionary(Dictionary<string, UserDataRecord> data)
        {
            Player playerData = new Player();
            List<string> keys = GetKeys();

            if (data.ContainsKey(keys[0]))
            {
                playerData.selectedBusID = data[keys[0]].Value;
            }

            playerData.busAccessory = new BusAccessoryData();
            // Key i belongs to bus i - 1 of Database.GetAllBus, because GetKeys puts one key in
            // front. Example: with buses A and B, a record under key 2 alone produces one model,
            // for B.
            for (int i = 1; i < keys.Count; i++)
            {
                if (data.ContainsKey(keys[i]))
                {
                    playerData.busAccessory.accModels.Add(new BusAccessoryModel
                    {
                        busID = Database.GetAllBus()[i - 1].id
                    });

                    // The stored value is a JSON list of purchase IDs, attached to the model just
                    // added.
                    playerData.busAccessory.accModels[playerData.busAccessory.accModels.Count - 1].purchaseIDs = PlayFab.Json.JsonWrapper.DeserializeObject<List<string>>(data[keys[i]].Value);

                    // Texts, colors and strobe colors come from the locally saved accessories, not
                    // from the server data. Each matching key replaces them with copies of the
                    // same local lists.
                    BusAccessoryData accessoryData = JsonUtility.FromJson<BusAccessoryData>(ObscuredPrefs.GetString("Accessories"));
                    if (accessoryData != null)
                    {
                        playerData.busAccessory.accTexts = new List<BusAccessoryText>(accessoryData.accTexts);
                        playerData.busAccessory.accColors = new List<BusAccessoryColor>(accessoryData.accColors);
                        playerData.busAccessory.strobeColors = new List<BusStrobeColor>(accessoryData.strobeColors);
                    }
                }
            }

            return playerData;
        }

        /// <summary>
        /// Key 0 is the selected bus. Keys 1 to n are the per-bus accessory keys, in
        /// Database.GetAllBus order.
        /// </summary>
        public List<string> GetKeys()
        {
            List<string> keys = new List<string>();

            keys.Add(prefix + "SelectedBusId");

            Bus[] buses = Database.GetAllBus();

            foreach (Bus bus in buses)
            {
                keys.Add(prefix + "Accessories_" + bus.id);
            }
            return keys;
        }

        /// <summary>
        /// Linear scan comparing each item's ItemId; it returns false for an empty inventory.
        /// </summary>
        public bool IsInventoryHasId(string itemId)
        {
            for (int i = 0; i < inventory.Count; i++)
            {
                ItemInstance item = inventory[i];
                if (item.ItemId == itemId)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
