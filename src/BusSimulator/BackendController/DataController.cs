/*
 * Wraps backend requests for the bus game (account data, title status, currency, fuel, career
 * runs, purchases and inventory) and sends most failures through ErrorCode.ProcessError as an
 * AccountError. Most methods forward to a same-named overload or to CloudScript. Several then
 * re-read cash and gold so that GameController.Instance.player and the UI match the server.
 * GetAllPlayerData runs the post-login load as a coroutine that waits on one callback flag per
 * step. That load fills GameController's status, database, player, inventory, currency and
 * stamina. All results arrive through callbacks, so callers should read the shared state only
 * after their callback fires.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using BusSimulator.Backend.Client;
using BusSimulator.Shop;
using BusSimulator.Core;
using UnityEngine;
using System.Collections;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

namespace BusSimulator.BackendController
{

    /// <summary>
    /// Each public wrapper either adds the error routing and shared-state updates or chains
    /// follow-up reads. Some of them call an inner overload whose error callback takes one
    /// argument, so the call binds to that overload instead of recursing into the wrapper.
    /// </summary>
    public class DataController : DataOperation
    {
        public const string KEY_GAME_VERSION = "game_version";
        /// <summary>
        /// The key string itself is what the backend is queried with, so its spelling must match
        /// the stored title data key, whatever the constant is called.
        /// </summary>
        public const string KEY_MAINTENTENANCE_MODE = "maintenance_mode";
        public const string KEY_MAINTENANCE_NOTICE = "maintenance_notice";
        /// <summary>
        /// This key is not in StatusDataKey. It is read only from combined data during
        /// GetAllPlayerData, where it sets AccountController.Instance.StatusCheckDelay.
        /// </summary>
        public const string KEY_STATUS_CHECK_DELAY = "status_check_delay";
        /// <summary>
        /// This is a PlayerPrefs key, not a backend key. It holds 1 once the new-user gift has been
        /// granted on this device, and is absent or 0 otherwise.
        /// </summary>
        public const string KEY_INT_GIFT = "GIFT";

        /// <summary>
        /// The order here sets the result positions used by GetGameStatus: index 0 is the version,
        /// 1 is the maintenance flag and 2 is the notice. Reordering these entries would mix up
        /// those fields.
        /// </summary>
        private List<string> StatusDataKey = new List<string>()
        {
            KEY_GAME_VERSION, KEY_MAINTENTENANCE_MODE, KEY_MAINTENANCE_NOTICE
        };

        #region GET/CHANGE USER'S DATA

        /// <summary>
        /// Save display name for leaderboard
        /// </summary>
        public void SavePlayerName(string displayName, Action OnSuccess = null, Action<PlayFabError> OnError = null)
        {
            // The display name goes to the backend, and any error is wrapped as an AccountError
            // before reaching OnError.
            SetDisplayNameRequest(displayName, OnSuccess, errorCallback: (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        /// <summary>
        /// Save player's data to the backend
        /// </summary>
        public void SavePlayerData(Player PlayerData, Action OnSuccess = null, Action OnError = null)
        {
            SetPlayerDataRequest(PlayerData, () => 
            {
                // The UI is updated with the saved player and an empty string only after the
                // backend confirms the save, so a failed save leaves the screen unchanged.
                EventManager.TriggerEvent(new UIEvent.SetPlayerDataUI(PlayerData, string.Empty));
                if (OnSuccess != null)
                    OnSuccess.Invoke();
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        /// <summary>
        /// Load game version and maintenance notice
        /// </summary>
        public void GetGameStatus(Action<GameStatus> OnComplete, Action OnError)
        {
            // This binds to the LoadTitleData wrapper below, which returns the values in
            // StatusDataKey order. For example, a result of ["12", "0", "closed"] gives version
            // 12, maintenance off and notice "closed".
            LoadTitleData(StatusDataKey, (result) =>
            {
                if (result.Count >= 3)
                {
                    // Both numbers must be integer strings, because Int32.Parse throws otherwise.
                    // For the maintenance flag, "0" means off and any other integer means on.
                    GameStatus gameStatus = new GameStatus(
                        Int32.Parse(result[0]), // game version
                        Int32.Parse(result[1]) == 0 ? false : true, // maintenance mode is started ?
                        result[2]);

                    // The status is cached on the GameController when one exists, so code
                    // elsewhere can compare against the last known version and maintenance state.
                    if (GameController.Instance != null)
                    {
                        GameController.Instance.lastGameStatus = gameStatus;
                    }
                    
                    OnComplete.Invoke(gameStatus);
                }
                else
                {
                    OnError.Invoke();
                }
            }, OnError);
        }
        /// <summary>
        /// This does the same as GetGameStatus, but loads through LoadTitleDataWithoutCheckOffline,
        /// so the result positions and parsing rules are identical.
        /// </summary>
        public void GetGameStatusWithoutCheckOffline(Action<GameStatus> OnComplete, Action OnError)
        {
            LoadTitleDataWithoutCheckOffline(StatusDataKey, (result) =>
            {
                if (result.Count >= 3)
                {
                    GameStatus gameStatus = new GameStatus(
                        Int32.Parse(result[0]), // game version
                        Int32.Parse(result[1]) == 0 ? false : true, // maintenance mode is started ?
                        result[2]);

                    if (GameController.Instance != null)
                    {
                        GameController.Instance.lastGameStatus = gameStatus;
                    }

                    OnComplete.Invoke(gameStatus);
                }
                else
                {
                    OnError.Invoke();
                }
            }, OnError);
        }
        /// <summary>
        /// Get JSON string of player's join history
        /// </summary>
        public void LoadJoinHistory(Action<string> OnComplete, Action OnError)
        {
            GetJoinHistory(OnComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }        

        /// <summary>
        /// The inner call has a one-argument error lambda, so it reaches the lower-level overload.
        /// When setUI is true, the UI event gets the cash value and -1 in the gold position.
        /// </summary>
        public void GetCash(Action<int> OnSuccess, Action OnError, bool setUI = false)
        {
            GetCash((result) =>
            {
                if (setUI)
                    EventManager.TriggerEvent(new UIEvent.SetPlayerDataUI(result, -1));
                OnSuccess.Invoke(result);
            }, error =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        /// <summary>
        /// This mirrors GetCash. The UI event gets -1 in the cash position and the gold value in
        /// the second.
        /// </summary>
        public void GetGold(Action<int> OnSuccess, Action OnError, bool setUI = false)
        {
            GetGold((result) =>
            {
                if (setUI)
                    EventManager.TriggerEvent(new UIEvent.SetPlayerDataUI(-1, result));
                OnSuccess.Invoke(result);
            }, error =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        /// <summary>
        /// The gold read starts only after cash succeeds, so the array is always [cash, gold]. Both
        /// calls go through this class's own wrappers, which already process their own errors. The
        /// callbacks here then report a second error, tagged GetCurrencyError.
        /// </summary>
        public void GetCurrency(Action<int[]> OnSuccess, Action OnError)
        {
            List<int> result = new List<int>();
            GetCash(
                cash =>
                {
                    GetGold(
                        gold =>
                        {
                            result.Add(cash);
                            result.Add(gold);
                            // The UI is refreshed with both balances at once, and only when both
                            // reads have succeeded.
                            EventManager.TriggerEvent(new UIEvent.SetPlayerDataUI(cash, gold));
                            OnSuccess.Invoke(result.ToArray());
                        }, () => 
                        {
                            ErrorCode.ProcessError(new AccountError(DataField.DataOperationStatusCode.GetCurrencyError.ToString()), OnError);
                        });
                },
                () =>
                {
                    ErrorCode.ProcessError(new AccountError(DataField.DataOperationStatusCode.GetCurrencyError.ToString()), OnError);
                });
        }

        /// <summary>
        /// Get Information on player's account
        /// </summary>
        /// <param name="OnSuccess">Success callback is invoked with user's account info as param</param>
        /// <param name="OnError">OPTIONAL Error callback</param>
        public void GetUserAccountInfo(Action<UserAccountInfo> OnSuccess = null, Action OnError = null)
        {
            GetAccountInfoRequest((result) =>
            {
                // A Player is created when none exists, so the display name can be cached before
                // the full login load has run.
                if (GameController.Instance.player == null)
                {
                    GameController.Instance.player = new Player();
                }
                GameController.Instance.player.SaveToPlayerPref(result.TitleInfo.DisplayName);
                // The UI gets an empty string for a missing display name, while SaveToPlayerPref
                // above receives the value unchanged, which may be null.
                EventManager.TriggerEvent(new UIEvent.SetPlayerDataUI(result.TitleInfo.DisplayName == null ? string.Empty : result.TitleInfo.DisplayName));

                if (OnSuccess != null)
                    OnSuccess.Invoke(result);
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        /// <summary>
        /// Roll for a reward in a mystery box and apply it to the user's account
        /// </summary>
        public void RewardProcess(Action<Reward> OnSuccess, Action OnError)
        {
            // The inner call has a one-argument error lambda, so it reaches the overload that
            // rolls the reward. This wrapper then re-reads the balance matching the reward's
            // currency.
            RewardProcess((result) =>
            {                
                // A money reward refreshes cash. Every other type refreshes gold.
                if (result.type.Equals(CurrencyType.money))
                {
                    GetCash((cash) => 
                    {
                        GameController.Instance.player.SaveToPlayerPref(cash, -1);
                        OnSuccess.Invoke(result);
                    }, () =>
                    {
                        // The reward has already been applied, so a failed balance refresh is only
                        // reported without a callback, and OnSuccess still receives the reward.
                        ErrorCode.ProcessError(new AccountError(DataField.DataOperationStatusCode.GetCashError.ToString()));
                        OnSuccess.Invoke(result);
                    }, setUI: true);
                }
                else
                {
                    GetGold((gold) => 
                    {
                        GameController.Instance.player.SaveToPlayerPref(-1, gold);
                        OnSuccess.Invoke(result);
                    }, () =>
                    {
                        ErrorCode.ProcessError(new AccountError(DataField.DataOperationStatusCode.GetGoldError.ToString()));
                        OnSuccess.Invoke(result);
                    }, setUI: true);
                }
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        public void StaminaBonusReward(Action<TimeTokenBackend.ReturnData> onSuccess, Action onError)
        {
            StaminaBonusReward(onSuccess, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }

        /// <summary>
        /// Save Facebook user info to backend
        /// </summary>
        public void SaveFacebookData(FacebookUserInfo data, Action OnSuccess, Action OnError)
        {
            SaveFacebookData(data, OnSuccess, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        public void DeleteFacebookData(FacebookUserInfo data, Action OnSuccess, Action OnError)
        {
            DeleteFacebookData(data, OnSuccess, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        public void LoadFacebookData(Action<FacebookUserInfo> OnSuccess, Action OnError)
        {
            LoadFacebookData(OnSuccess, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        /// <summary>
        /// Load title data of the game and return a list of data for each required key
        /// </summary>
        public void LoadTitleData(List<string> Keys, Action<List<string>> OnSuccess, Action OnError)
        {
            // The inner overload returns a result with a Data dictionary. This wrapper turns it
            // into a list in the same order as Keys, so callers can read values by position.
            LoadTitleData(Keys, (result) =>
            {
                List<string> value = new List<string>();
                for(int i = 0; i < Keys.Count; i++)
                {
                    // The dictionary indexer throws KeyNotFoundException for any key missing from
                    // the returned data, so every requested key must exist in title data.
                    value.Add(result.Data[Keys[i]]);
                }
                OnSuccess.Invoke(value);
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        /// <summary>
        /// This mirrors LoadTitleData, using the load variant whose name says it skips the offline
        /// check. The same ordering and missing-key rules apply.
        /// </summary>
        public void LoadTitleDataWithoutCheckOffline(List<string> Keys, Action<List<string>> OnSuccess, Action OnError)
        {
            LoadTitleDataWithoutCheckOffline(Keys, (result) =>
            {
                List<string> value = new List<string>();
                for (int i = 0; i < Keys.Count; i++)
                {
                    value.Add(result.Data[Keys[i]]);
                }
                OnSuccess.Invoke(value);
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        /// <summary>
        /// Check if a side job path is available for @player based on time
        /// </summary>
        public void CheckAvailableSideJobs(Action<int> OnSuccess, Action OnError)
        {
            // Only the whole-hour part of the local UTC offset is sent. For example, UTC+7 sends
            // 7, UTC+5:30 sends 5 and UTC−3:30 sends −3, because TimeSpan.Hours drops the minutes.
            TimeZone zone = TimeZone.CurrentTimeZone;
            TimeSpan currentOffset = zone.GetUtcOffset(DateTime.Now);
            CloudScript.CheckAvailabeSideJobs(currentOffset.Hours, OnSuccess, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        public void PlayCareer(Action<JsonDatabase.PlayCareerReturnData> onSuccess, Action onError)
        {
            Debug.Log("Data Controller: PlayCareer");
            CloudScript.PlayCareer(onSuccess, (error) => 
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }

        public void GetCareerToken(Action<string> onSuccess, Action onError)
        {
            CloudScript.GetCareerToken(onSuccess, (error) => 
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }

        public void StaminaExchangeToFuel(Action<bool> onSuccess, Action onError)
        {
            CloudScript.StaminaExchangeToFuel(onSuccess, (error) => 
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }

        public void MoneyExchangeToFuel(Action<bool> onSuccess, Action onError)
        {
            CloudScript.MoneyExchangeEmptyFuel(onSuccess, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }

        public void BuyFuel( string fuelId, float currentFuelAmount, float fuelAmount,
                            bool useMoney, Action<JsonDatabase.BuyFuelReturnData> onSuccess, Action onError)
        {
            // The fuel arguments are passed through unchanged, so any checks on the amounts happen
            // in CloudScript.BuyFuel.
            CloudScript.BuyFuel(fuelId, currentFuelAmount, fuelAmount, useMoney, onSuccess, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }

        public void ResetUserFuel(Action<float> onSuccess, Action onError)
        {
            CloudScript.ResetUserFuel(onSuccess, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }

        public void GetUserFuel(Action<float> onSuccess, Action onError)
        {
            CloudScript.GetUserFuel(onSuccess, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }

        /// <summary>
        /// The trip records, the bonus flag and the career token are passed through as given. The
        /// token presumably comes from GetCareerToken for the same run.
        /// </summary>
        public void FarePayment(Dictionary<TripDetail, int> tripRecords, bool bonusTaken, string careerToken, Action<int> onSuccess, Action onError)
        {
            CloudScript.FarePayment(tripRecords, bonusTaken, careerToken, onSuccess, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }
        public void TollPayment(string paymentId, int paymentMultiplier, Action<TollPaymentResult> onComplete, Action onError)
        {
            CloudScript.TollPayment(paymentId, paymentMultiplier, onComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }
        public void RefreshCurrencyAndUIAfterTransaction(Action OnComplete, Action OnError = null)
        {
            // GetCurrency returns [cash, gold], so index 0 is cash and index 1 is gold. Both are
            // written to the in-memory player before OnComplete.
            GetCurrency(result =>
            {
                Debug.LogWarning("RESULT, cash=" + result[0]);
                GameController.Instance.player.cash = result[0];
                GameController.Instance.player.gold = result[1];
                OnComplete.Invoke();
            }, () =>
            {
                // The transaction is already done on the server: without an error handler, a
                // failed refresh still completes it, with the balances left as they were.
                if (OnError != null)
                    OnError.Invoke();
                else
                    OnComplete.Invoke();
            });
        }
        public void CustomLivery(Action<bool> OnComplete, Action OnError)
        {
            // The server operation runs first. Its bool result is held back until balances are
            // refreshed, so the UI shows post-transaction cash and gold when OnComplete fires.
            CloudScript.CustomLivery(result =>
            {
                // Null is passed for OnError, so a failed refresh still calls OnComplete with the
                // server result.
                RefreshCurrencyAndUIAfterTransaction(() => {
                    OnComplete.Invoke(result);
                }, null);
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        public void CustomHorn(Action<bool> OnComplete, Action OnError)
        {
            // This follows the same pattern as CustomLivery: it delivers the result only after the
            // currency refresh, and a failed refresh still completes.
            CloudScript.CustomHorn(result =>
            {
                RefreshCurrencyAndUIAfterTransaction(() => {
                    OnComplete.Invoke(result);
                }, null);
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        public void CraneService(Action<bool> OnComplete, Action OnError)
        {
            // Same pattern: the crane result waits for the currency and UI refresh.
            CloudScript.CraneService(result =>
            {
                RefreshCurrencyAndUIAfterTransaction(() => {
                    OnComplete.Invoke(result);
                }, null);
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        public void PlayMultiplayerConvoy(Action<bool> OnComplete, Action OnError)
        {
            // Same pattern: the convoy start result is delivered after the balances are re-read.
            CloudScript.PlayMultiplayerConvoy(result =>
            {
                RefreshCurrencyAndUIAfterTransaction(() => {
                    OnComplete.Invoke(result);
                }, null);
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        public void PlayMultiplayerLodger(Action<bool> OnComplete, Action OnError)
        {
            // Same pattern: the lodger start result is delivered after the balances are re-read.
            CloudScript.PlayMultiplayerLodger(result =>
            {
                RefreshCurrencyAndUIAfterTransaction(() => {
                    OnComplete.Invoke(result);
                }, null);
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }
        public void RepairBus(Action<bool> OnComplete, Action OnError)
        {
            // Same pattern: the repair result is delivered after the balances are re-read.
            CloudScript.RepairBus(result =>
            {
                RefreshCurrencyAndUIAfterTransaction(() => {
                    OnComplete.Invoke(result);
                }, null);
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        public void ResetCurrency(Action OnComplete, Action OnError)
        {
            // Only the server call happens here. The local player balances are not refreshed, so
            // callers that need them must call RefreshCurrencyAndUIAfterTransaction or
            // GetCurrency.
            CloudScript.ResetCurrency(OnComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        public void ResetAccount(Action OnComplete, Action OnError)
        {
            CloudScript.ResetAccount(OnComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }
        #endregion

        #region LEADERBOARD
        /// <summary>
        /// Get the leaderboard from the backend
        /// </summary>
        /// <param name="arroundPlayer">True for only players in the same pack</param>
        /// <param name="leaderboardName">Name of the board</param>
        /// <param name="maxResult">How many includes in the board ?</param>
        /// <param name="OnComplete">Callback with array of data</param>
        public void GetLeaderboard(bool arroundPlayer, string leaderboardName, int maxResult, Action<LeaderboardItemData[]> OnComplete, Action OnError)
        {
            // The arguments are forwarded to the overload with a one-argument error callback. Only
            // the error wrapping is added here.
            GetLeaderboard(arroundPlayer, leaderboardName, maxResult, OnComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }
        #endregion

        #region PLAYER'S DATA/RESOURCES
        public void RemoveJoinHistory(Action OnComplete, Action OnError)
        {
            CloudScript.RemoveJoinHistory(OnComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }
        #endregion

        #region DATA CONVERSION
        /// <summary>
        /// This fetches the same combined payload GetAllPlayerData uses, but applies none of it to
        /// GameController. onComplete may be null.
        /// </summary>
        public void GetPlayerCombinedInfo(Action<GetPlayerCombinedInfoResult> onComplete, Action onError)
        {
            GetPlayerCombinedInfoResult combinedDataResult = null;
            GetCombinedData(result =>
            {
                combinedDataResult = result;
                if (onComplete != null)
                    onComplete.Invoke(combinedDataResult);
            },
            (playFabError) =>
            {
                ErrorCode.ProcessError(new AccountError(playFabError), onError);
            });
        }

        public void GetAllPlayerData(bool createAccount, Action OnComplete, Action OnError, Account.LoginResultCode resultCode = Account.LoginResultCode.ExistingAccount)
        {
            // The routine runs as a coroutine on this component. If the component's object is
            // disabled or destroyed mid-load, it stops without calling OnComplete or OnError.
            StartCoroutine(GetAllPlayerDataRoutine(createAccount, OnComplete, OnError, resultCode));
        }

        /// <summary>
        /// Runs the post-login load as one fixed sequence: gift, login fail-safe, combined data,
        /// status, player, Facebook conversion, inventory, operator conversion, currency, stamina.
        /// Each backend step sets its own flag or __errorFlag, and the routine yields until one of
        /// them is set. A callback that never fires leaves the routine waiting for good. Any error
        /// ends it with yield break, so OnComplete is reached only after every step succeeded.
        /// </summary>
        private IEnumerator GetAllPlayerDataRoutine(bool createAccount, Action OnComplete, Action OnError, Account.LoginResultCode resultCode)
        {
            bool __errorFlag = false;
            bool __giftForNewUserFlag = false;
            bool __getCombinedDataFlag = false;
            bool __POMigrationFlag = false;
            bool __loadInventoryFlag = false;
            bool __loginFailSafe = false;
            bool __checkDuplicateFlag = false;
            bool __convertFacebookHistoryFlag = false;
            bool __loadCurrencyFlag = false;
            bool __loadStaminaFlag = false;

            // A new account clears this device's gift flag, so the gift step runs again for the
            // new account.
            if (resultCode.Equals(Account.LoginResultCode.NewAccount))
            {
                PlayerPrefs.DeleteKey(KEY_INT_GIFT);
            }

            // PlayerPrefs returns 0 when the key is absent, so the gift is requested unless a 1
            // was stored.
            bool playerHadGift = PlayerPrefs.GetInt(KEY_INT_GIFT, 0) == 1 ? true : false;

            Debug.Log("Player had gift? " + playerHadGift);

            if(!playerHadGift)
            {
                GiftForNewUser(() =>
                {
                    // The flag is stored only after the backend grants the gift. A failed grant
                    // leaves it unset, so the next login retries.
                    PlayerPrefs.SetInt(KEY_INT_GIFT, 1);
                    __giftForNewUserFlag = true;
                }, (error) =>
                {
                    ErrorCode.ProcessError(new AccountError(error), OnError);
                    __errorFlag = true;
                });

                // WaitWhile checks this condition every frame until the success flag or the error
                // flag is set.
                yield return new WaitWhile(() => { return __giftForNewUserFlag == false && __errorFlag == false; });
                if (__errorFlag)
                {
                    yield break;
                }
            }            

            LoginFailSafe(() =>
            {
                __loginFailSafe = true;
            }, error => 
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
                __errorFlag = true;
            });

            yield return new WaitWhile(() => { return __loginFailSafe == false && __errorFlag == false; });
            if(__errorFlag)
            {
                yield break;
            }

            // The combined result is captured in a local variable because everything below reads
            // from its payload.
            GetPlayerCombinedInfoResult combinedDataResult = null;
            GetCombinedData(result =>
            {
                combinedDataResult = result;
                __getCombinedDataFlag = true;
            },
            (playFabError) =>
            {
                ErrorCode.ProcessError(new AccountError(playFabError), OnError);
                __errorFlag = true;
            });
            yield return new WaitWhile(() => { return __getCombinedDataFlag == false && __errorFlag == false; });
            if(__errorFlag)
            {
                yield break;
            }
            
            GetPlayerCombinedInfoResultPayload payload = combinedDataResult.InfoResultPayload;
            // A fresh GameStatus replaces the old one, so any key missing from title data leaves
            // that field at its default rather than keeping an older value.
            GameController.Instance.lastGameStatus = new GameStatus();

            if (payload.TitleData.ContainsKey(KEY_GAME_VERSION))
                GameController.Instance.lastGameStatus.Version = Int32.Parse(payload.TitleData[KEY_GAME_VERSION]);

            if (payload.TitleData.ContainsKey(KEY_MAINTENTENANCE_MODE))
                GameController.Instance.lastGameStatus.MaintenanceMode = Int32.Parse(payload.TitleData[KEY_MAINTENTENANCE_MODE]) == 0 ? false : true;

            if (payload.TitleData.ContainsKey(KEY_MAINTENANCE_NOTICE))
                GameController.Instance.lastGameStatus.MaintenanceNotice = payload.TitleData[KEY_MAINTENANCE_NOTICE];

            if (payload.TitleData.ContainsKey(KEY_STATUS_CHECK_DELAY))
                AccountController.Instance.StatusCheckDelay = Int32.Parse(payload.TitleData[KEY_STATUS_CHECK_DELAY]);

            // The game database is built from the full title data dictionary, not just the status
            // keys.
            GameController.Instance.database.LoadDatabase(payload.TitleData);
            Player player = new Player();
            // The server copy of the player wins when it converts. If it converts to null, the
            // player is rebuilt from PlayerPrefs. Otherwise the server copy is written back to
            // PlayerPrefs.
            GameController.Instance.player = player.ConvertFromDictionary(payload.UserReadOnlyData);

            if (GameController.Instance.player == null)
            {
                GameController.Instance.player = new Player();
                GameController.Instance.player.LoadFromPlayerPref();
            }
            else
            {
                GameController.Instance.player.SaveToPlayerPref();
            }

            // Settings come from the local "sGameSetting" preference when it is non-empty, and are
            // reset to defaults otherwise.
            if(!string.IsNullOrEmpty(PlayerPrefs.GetString("sGameSetting")))
            {
                GameController.Instance.player?.settings.Load();
            }
            else
            {
                GameController.Instance.player?.settings.Reset();
            }

            if(AccountController.Instance.isConnectedWithFB())
            {
                FacebookUserInfo userInfo = new FacebookUserInfo();
                string data = string.Empty;

                // The JSON profile is cached and applied only when the player is linked to
                // Facebook and the record exists.
                if(payload.UserReadOnlyData.ContainsKey("facebookData"))
                {
                    data = payload.UserReadOnlyData["facebookData"].Value;
                    userInfo = userInfo.ConvertFromJson(data);
                    userInfo.SaveToPlayerPref();
                    AccountController.Instance.FacebookUserInfo = userInfo;
                }
            }

            // This handles the older Facebook format, where each field sits under its own
            // read-only key. The flag is set by any key from GetKeys that is present, even one the
            // switch below does not copy.
            bool hasOldFacebookData = false;

            FacebookUserInfo newFbInfo = new FacebookUserInfo();
            List<string> fbDataKeys = newFbInfo.GetKeys();
            for (int i = 0; i < fbDataKeys.Count; i++)
            {
                string key = fbDataKeys[i];
                if (combinedDataResult.InfoResultPayload.UserReadOnlyData.ContainsKey(key))
                {
                    UserDataRecord data = combinedDataResult.InfoResultPayload.UserReadOnlyData[key];

                    switch (key)
                    {
                        case "FB_Name":
                            newFbInfo.Name = data.Value;
                            break;
                        case "FB_Gender":
                            newFbInfo.Gender = data.Value;
                            break;
                        case "FB_Locale":
                            newFbInfo.Locale = data.Value;
                            break;
                        case "FB_Email":
                            newFbInfo.Email = data.Value;
                            break;
                        case "FB_Birthday":
                            newFbInfo.Birthday = data.Value;
                            break;
                    }

                    if (!hasOldFacebookData)
                        hasOldFacebookData = true;
                }
            }

            if (hasOldFacebookData)
            {
                // The delete runs with null callbacks and is not awaited, so the save starts
                // without waiting for it to finish.
                AccountController.Instance.DeleteFacebookData(null, null);
                AccountController.Instance.SaveFacebookData(newFbInfo, () =>
                {
                    __convertFacebookHistoryFlag = true;
                }, () =>
                {
                    // Errors here go straight to OnError without ErrorCode.ProcessError. A null
                    // OnError would throw inside the callback.
                    OnError.Invoke();
                    __errorFlag = true;
                });

                yield return new WaitWhile(() => { return __convertFacebookHistoryFlag == false && __errorFlag == false; });
                if (__errorFlag)
                {
                    yield break;
                }
            }

            GameController.Instance.userAccountInfo = payload.AccountInfo;
            // The display name is cached only when both TitleInfo and DisplayName are present.
            if(GameController.Instance.userAccountInfo.TitleInfo != null
                &&  GameController.Instance.userAccountInfo.TitleInfo.DisplayName != null)
            {
                GameController.Instance.player.SaveToPlayerPref(GameController.Instance.userAccountInfo.TitleInfo.DisplayName);
            }
            
            // userInventory and payload.UserInventory are the same List object, so RemoveAt below
            // shrinks the list the loop is reading.
            List<ItemInstance> userInventory = payload.UserInventory;
            if (userInventory.Count <= 0)
            {
                // quit if inventory is empty
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                // The gift flag is cleared so the gift step runs again on the next login. The
                // popup offers a fresh login or quitting, and the routine ends without calling
                // OnComplete or OnError.
                PlayerPrefs.DeleteKey(KEY_INT_GIFT);
                Debug.Log("playfabid:" + payload.AccountInfo.PlayFabId);

                UIEvent.ShowPopup showPopupEvent = new UIEvent.ShowPopup();
                {
                    PopupParam param = new PopupParam();
                    param.mode = PopupMode.Notification;
                    param.title = GameController.Instance.GetLanguage("offline_datanotcomplete_title");
                    param.message = GameController.Instance.GetLanguage("offline_datanotcomplete_message");
                    param.actions = new List<PopupAction>()
                    {
                        new PopupAction("notlogedin_login", () =>
                        {
                            AccountController.Instance.LoginAndLoadData();
                        }, false, false, null, null, true),
                        new PopupAction("popup_exit", () =>
                        {
                            Application.Quit();
                        }, false, false, null, null, true)
                    };
                    showPopupEvent.parameter = param;
                }
                EventManager.TriggerEvent(showPopupEvent);

                yield break;
            }

            // Only the first copy of each ItemId is kept. For example, [A, B, A, A] becomes [A,
            // B]: at i = 0 the loop removes index 2 twice. The loop bounds use the live Count, so
            // they adjust as the list shrinks.
            bool hasDuplication = false;
            for (int i = 0; i < payload.UserInventory.Count; i++)
            {
                for (int j = i + 1; j < payload.UserInventory.Count; j++)
                {
                    ItemInstance item1 = payload.UserInventory[i];
                    ItemInstance item2 = payload.UserInventory[j];

                    if (item1.ItemId == item2.ItemId)
                    {
                        hasDuplication = true;
                        // j is decremented after the removal, so the loop increment lands on the
                        // item that shifted into the removed slot and no item is skipped.
                        userInventory.RemoveAt(j--);
                    }
                }
            }           
            if (hasDuplication)
            {
                // The server is told to remove its duplicates only when some were found locally,
                // and the load waits for that before continuing.
                RemoveDuplicateBus(() =>
                {
                    __checkDuplicateFlag = true;
                }, (error) =>
                {
                    ErrorCode.ProcessError(new AccountError(error), OnError);
                    __errorFlag = true;
                });

                yield return new WaitWhile(() => { return __checkDuplicateFlag == false && __errorFlag == false; });
                if (__errorFlag)
                {
                    yield break;
                }
            }

            // The deduplicated list becomes the player's inventory. This stays final unless the
            // join-history conversion below reloads it.
            GameController.Instance.player.inventory = userInventory;

            Dictionary<string, UserDataRecord> resultpayload = combinedDataResult.InfoResultPayload.UserReadOnlyData;
            bool hasJoinHistory = combinedDataResult.InfoResultPayload.UserReadOnlyData.ContainsKey("JoinHistory");
            if (hasJoinHistory)
            {
                string joinHistoryStr = combinedDataResult.InfoResultPayload.UserReadOnlyData["JoinHistory"].Value;
                
                // An empty JoinHistory value skips the conversion and keeps the local inventory.
                if (joinHistoryStr != string.Empty)
                {
                    // do not load inventory before this function !
                    __POMigrationFlag = false;
                    ConvertJoinedOperatorToBus((success) =>
                    {
                        __POMigrationFlag = true;
                    }, (error) =>
                    {
                        ErrorCode.ProcessError(new AccountError(error), OnError);
                        __errorFlag = true;
                    });
                    yield return new WaitWhile(() => { return __POMigrationFlag == false && __errorFlag == false; });
                    if (__errorFlag)
                    {
                        yield break;
                    }

                    // Because the conversion changed the server inventory, the freshly loaded list
                    // replaces the one assigned above.
                    LoadInventory((itemInstanceList) =>
                    {
                        GameController.Instance.player.inventory = itemInstanceList;
                        __loadInventoryFlag = true;
                    }, (error) =>
                    {
                        ErrorCode.ProcessError(new AccountError(error), OnError);
                        __errorFlag = true;
                    });

                    yield return new WaitWhile(() => { return __loadInventoryFlag == false && __errorFlag == false; });
                    if(__errorFlag)
                    {
                        yield break;
                    }
                }
            }

            // The GetCurrency wrapper already reported the error, so this callback only signals
            // OnError and ends the wait.
            GetCurrency((currency) =>
            {
                GameController.Instance.player.SaveToPlayerPref(currency[0], currency[1]);
                __loadCurrencyFlag = true;
            }, () =>
            {
                OnError.Invoke();
                __errorFlag = true;
            });
            yield return new WaitWhile(() => { return __loadCurrencyFlag == false && __errorFlag == false; });
            if(__errorFlag)
            {
                yield break;
            }

            TimeTokenBackend.GetTimeTokenInfo(TimeTokenIds.STAMINA, (token) =>
            {
                // Stamina is loaded last, from the STAMINA time token, so the player has inventory
                // and currency before stamina is set.
                GameController.Instance.player.SetStamina(token);
                __loadStaminaFlag = true;
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
                __errorFlag = true;
            });
            yield return new WaitWhile(() => { return __loadStaminaFlag == false && __errorFlag == false; });
            if(__errorFlag)
            {
                yield break;
            }

            // OnComplete runs before greedyManager.Initialize, so code in OnComplete cannot rely
            // on that manager being initialised yet.
            OnComplete.Invoke();
            GameController.Instance.greedyManager.Initialize();
        }
        #endregion
        #region STORE/CATALOG
        /// <summary>
        /// Load items available in the store
        /// </summary>
        public void LoadStoreItems(string catalogVersion, string storeId, Action<List<StoreItem>> onComplete, Action<PlayFabError> onError)
        {
            // The base qualifier is required. An unqualified call with these arguments would bind
            // to this same method, because its error lambda also fits Action<PlayFabError>.
            base.LoadStoreItems(catalogVersion, storeId, onComplete, error =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }

        /// <summary>
        /// Load available items for purchase
        /// </summary>
        public void LoadCatalogItems(string catalogVersion, Action<List<CatalogItem>> onComplete, Action<PlayFabError> onError)
        {
            // As with LoadStoreItems, base is needed here to avoid calling this wrapper again.
            base.LoadCatalogItems(catalogVersion, onComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }
        #endregion

        #region PURCHASE
        /// <summary>
        /// Handle the purchase of virtual goods from the shop
        /// </summary>
        public void PurchaseItem(PurchaseModel purchaseModel, Action<PurchaseItemResult> onComplete, Action<PlayFabError> onError)
        {
            // Errors are passed straight to onError without ErrorCode.ProcessError, so the caller
            // decides how a failed purchase is shown. onError must not be null.
            base.PurchaseItem(purchaseModel, onComplete, (error) =>
            {
                onError.Invoke(error);
            });
        }
        #endregion

        #region INVENTORY
        /// <summary>
        /// Get player's inventory
        /// </summary>
        public void LoadInventory(Action<List<ItemInstance>> onComplete, Action<PlayFabError> onError)
        {
            // base is again required to avoid self-recursion. Errors go through
            // ErrorCode.ProcessError with onError.
            base.LoadInventory(onComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }

        /// <summary>
        /// Save player's bus selection to the backend
        /// </summary>
        public void SetPlayerBus(string busId, Action onComplete, Action onError)
        {
            // The inner call's one-argument error lambda selects the other overload. Errors skip
            // ErrorCode.ProcessError and reach onError without their details.
            SetPlayerBus(busId, onComplete, error =>
            {
                onError.Invoke();
            });
        }

        /// <summary>
        /// Upload the selected bus customize purchased by the play to the server
        /// </summary>
        public void PurchaseBusAccessories(string busID, List<string> accessoriesToPurchase, List<string> purchasePriceIDs, List<string> accessoriesToRemove, List<string> refundPriceIDs,
            Action<JsonDatabase.BuyAccessoriesReturnData> onComplete, Action onError)
        {
            // The five lists and the bus id go to CloudScript unchanged, so their pairing and
            // validation happen there.
            CloudScript.PurchaseAccessories(busID, accessoriesToPurchase, purchasePriceIDs, accessoriesToRemove, refundPriceIDs, result =>
            {
                onComplete.Invoke(result);
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }

        public void FetchPurchasedAccessories(Action<Dictionary<string, UserDataRecord>> onComplete, Action onError)
        {
            // Only the "BUSSID_Accessories" player-data record is requested. The callback gets the
            // raw record dictionary, keyed by data key, for the caller to parse.
            GetPlayerDataRequest(new List<string> { "BUSSID_Accessories" }, result =>
            {
                onComplete.Invoke(result);
            }, error =>
            {
                ErrorCode.ProcessError(new AccountError(error), onError);
            });
        }
        #endregion
    }

}
