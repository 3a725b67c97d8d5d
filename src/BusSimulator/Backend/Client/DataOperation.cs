/*
 * Wraps PlayFab client calls and the CloudScript helper in callback-style methods that subclasses
 * use to read and write player data, account info, currency, leaderboards, store, catalog and
 * inventory. Most methods first ask AccountController.isOfflineError and return without sending
 * anything when it reports true; the rest go straight to CloudScript or PlayFab. Requests that
 * name a player take the PlayFabId from the LoginResult set by Init, and player data writes go
 * through CloudScript.SetData or DeleteData. Results arrive asynchronously through the success and
 * error callbacks, and several of those callbacks are invoked without a null check.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using BusSimulator.Shop;
using BusSimulator.BackendController;
using BusSimulator.Core;

namespace BusSimulator.Backend.Client
{
    public class DataOperation : DataField
    {
        /// <summary>
        /// Sets the title display name through UpdateUserTitleDisplayName and logs both outcomes.
        /// Each callback is invoked only if it is non-null, and the success callback receives no
        /// arguments.
        /// </summary>
        protected void SetDisplayNameRequest(string displayName, Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest
            {
                DisplayName = displayName
            };

            PlayFabClientAPI.UpdateUserTitleDisplayName(request,
                (result) =>
                {
                    UnityEngine.Debug.LogError("sukses nama:" + result.DisplayName);

                    if (successCallback != null)
                        successCallback();
                },
                (error) =>
                {
                    UnityEngine.Debug.LogError("Gagal nama:" + error.Error);

                    if(errorCallback != null)
                        errorCallback(error);
                },
                null);
        }

        /// <summary>
        /// Fetches account info for the logged-in player and passes only result.AccountInfo to the
        /// success callback. The request is built with no fields set.
        /// </summary>
        protected void GetAccountInfoRequest(Action<UserAccountInfo> successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            GetAccountInfoRequest request = new GetAccountInfoRequest();

            PlayFabClientAPI.GetAccountInfo(request,
                (result) =>
                {
                    if (successCallback != null)
                        successCallback(result.AccountInfo);
                },
                (error) =>
                {
                    if (errorCallback != null)
                        errorCallback(error);
                },
                null);
        }

        /// <summary>
        /// Reads cash through CloudScript with no offline check. The raw result is turned into text
        /// and parsed: a result of 250 yields 250 and a null result yields -1. Text that is not an
        /// integer makes int.Parse throw inside the callback.
        /// </summary>
        protected void GetCash(Action<Int32> successCallback, Action<PlayFabError> errorCallback)
        {
            CloudScript.GetCash(Success, errorCallback);

            void Success(object result)
            {
                if (result != null)
                    successCallback(int.Parse(result.ToString()));
                else
                    successCallback(-1);
            }
        }
        /// <summary>
        /// Uses the same conversion as GetCash, but for gold. errorCallback defaults to null and is
        /// passed on to CloudScript unchanged.
        /// </summary>
        protected void GetGold(Action<Int32> successCallback, Action<PlayFabError> errorCallback = null)
        {
            CloudScript.GetGold(Success, errorCallback);

            void Success(object result)
            {
                if (result != null)
                    successCallback(int.Parse(result.ToString()));
                else
                    successCallback(-1);
            }
        }
        /// <summary>
        /// Turns the player data into a key/value dictionary with GetDictionary and writes it
        /// through CloudScript.SetData, without an offline check.
        /// </summary>
        protected void SetPlayerDataRequest(IPlayerData<Player> playerData, Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            CloudScript.SetData(playerData.GetDictionary(), successCallback, errorCallback);
        }

        /// <summary>
        /// Reads the single read-only key JoinHistory for the player identified by
        /// LoginResult.PlayFabId.
        /// </summary>
        protected void GetJoinHistory(Action<string> successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            var request = new GetUserDataRequest
            {
                PlayFabId = LoginResult.PlayFabId,
                Keys = new List<string>() { "JoinHistory" }
            };
            PlayFabClientAPI.GetUserReadOnlyData(request,
                result =>
                {
                    if (successCallback != null)
                    {
                        // If the key is absent, the success callback gets an empty string, so
                        // callers cannot tell a missing entry from an empty stored value.
                        if (result.Data.ContainsKey("JoinHistory"))
                            successCallback(result.Data["JoinHistory"].Value);
                        else
                            successCallback(string.Empty);
                    }
                },
                error =>
                {
                    if (errorCallback != null) errorCallback(error);
                });
        }

        /// <summary>
        /// Requests title data, account info, read-only data, virtual currency and inventory in one
        /// GetPlayerCombinedInfo call and passes the whole result on. Unlike errorCallback,
        /// successCallback is called without a null check, so it must be supplied.
        /// </summary>
        protected void GetCombinedData(Action<GetPlayerCombinedInfoResult> successCallback, Action<PlayFabError> errorCallback = null)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            GetPlayerCombinedInfoRequestParams param = new GetPlayerCombinedInfoRequestParams();

            param.GetTitleData = true;
            param.GetUserAccountInfo = true;
            param.GetUserReadOnlyData = true;
            param.GetUserVirtualCurrency = true;
            param.GetUserInventory = true;

            GetPlayerCombinedInfoRequest request = new GetPlayerCombinedInfoRequest
            {
                InfoRequestParameters = param,
                PlayFabId = LoginResult.PlayFabId
            };

            PlayFabClientAPI.GetPlayerCombinedInfo(request,
                result =>
                {
                    successCallback(result);
                },
                error =>
                {
                    if (errorCallback != null) errorCallback(error);
                });
        }

        /// <summary>
        /// Runs the offline check, then delegates to CloudScript.GiftForNewUser with the same
        /// callbacks.
        /// </summary>
        protected void GiftForNewUser(Action successCallback, Action<PlayFabError> errorCallback)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            CloudScript.GiftForNewUser(successCallback, errorCallback);
        }

        /// <summary>
        /// Runs the offline check, then delegates to CloudScript.LoginFailsafe with the same
        /// callbacks.
        /// </summary>
        protected void LoginFailSafe(Action successCallback, Action<PlayFabError> errorCallback)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            CloudScript.LoginFailsafe(successCallback, errorCallback);
        }

        /// <summary>
        /// Runs the offline check, then delegates to CloudScript.RemoveDuplicateBus with the same
        /// callbacks.
        /// </summary>
        protected void RemoveDuplicateBus(Action successCallback, Action<PlayFabError> errorCallback)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            CloudScript.RemoveDuplicateBus(successCallback, errorCallback);
        }

        /// <summary>
        /// Fetches the listed read-only keys and passes PlayFab's key-to-record dictionary through
        /// unchanged. Callers must check for each key themselves, as GetJoinHistory does.
        /// </summary>
        protected void GetPlayerDataRequest(List<string> Keys, Action<Dictionary<string, UserDataRecord>> successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;
            
            var request = new GetUserDataRequest 
            { 
                PlayFabId = LoginResult.PlayFabId, 
                Keys = Keys
            };
            
            PlayFabClientAPI.GetUserReadOnlyData(request ,result => 
            {
                if(successCallback != null)
                    successCallback(result.Data);
            }, error =>
            {
                if(errorCallback != null)
                    errorCallback(error);
            });
        }

        /// <summary>
        /// T is created with Activator.CreateInstance, which needs a public parameterless
        /// constructor and otherwise throws before any request is sent. That instance supplies the
        /// key list and, on success, converts the returned records, so the callback gets whatever
        /// ConvertFromDictionary returns.
        /// </summary>
        protected void GetPlayerDataRequest<T>(Action<T> successCallback = null, Action<PlayFabError> errorCallback = null) where T: IPlayerData<T>
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            var objData = (T)Activator.CreateInstance(typeof(T));

            var request = new GetUserDataRequest
            {
                PlayFabId = LoginResult.PlayFabId,
                Keys = objData.GetKeys()
            };
            PlayFabClientAPI.GetUserReadOnlyData(request, result =>
            {
                if (successCallback != null)
                    successCallback(objData.ConvertFromDictionary(result.Data));
            }, error =>
            {
                if (errorCallback != null)
                    errorCallback(error);
            });
        }

        /// <summary>
        /// Stores the whole object as one JSON string under the key facebookData via
        /// CloudScript.SetData, with no offline check. A null argument is replaced by an empty
        /// FacebookUserInfo, so the stored JSON then holds empty strings.
        /// </summary>
        protected void SaveFacebookData(IPlayerData<FacebookUserInfo> data, Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            if (data == null)
                data = new FacebookUserInfo();

            Dictionary<string, string> setData = new Dictionary<string, string>();
            string jsonData = UnityEngine.JsonUtility.ToJson(data);

            setData.Add("facebookData", jsonData);
            CloudScript.SetData(setData, successCallback, errorCallback);
        }

        /// <summary>
        /// Deletes both storage forms in one call: the individual keys from GetKeys and the
        /// facebookData key written by SaveFacebookData. For FacebookUserInfo, GetKeys builds a new
        /// list on each call, so appending here does not change later key lists.
        /// </summary>
        protected void DeleteFacebookData(IPlayerData<FacebookUserInfo> data, Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            if (data == null)
                data = new FacebookUserInfo();

            List<string> keys = data.GetKeys();
            keys.Add("facebookData");

            foreach (string key in keys)
            {
                UnityEngine.Debug.Log(key);
            }

            CloudScript.DeleteData(keys, successCallback, errorCallback);
        }

        /// <summary>
        /// Loads the FB_ keys and rebuilds a FacebookUserInfo through ConvertFromDictionary, which
        /// returns null unless all nine keys are stored. That result is passed to successCallback,
        /// which is invoked without a null check.
        /// </summary>
        protected void LoadFacebookData(Action<FacebookUserInfo> successCallback, Action<PlayFabError> errorCallback = null)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            FacebookUserInfo fbData = new FacebookUserInfo();

            var request = new GetUserDataRequest
            {
                PlayFabId = LoginResult.PlayFabId,
                Keys = fbData.GetKeys()
            };

            PlayFabClientAPI.GetUserReadOnlyData(request,
            result =>
            {
                FacebookUserInfo t = fbData.ConvertFromDictionary(result.Data);
                successCallback(t);
            },
            error =>
            {
                if (errorCallback != null)
                    errorCallback(error);
            });
        }

        /// <summary>
        /// Forwards straight to CloudScript.RewardProcess, without an offline check.
        /// </summary>
        protected void RewardProcess(Action<Reward> successCallback, Action<PlayFabError> errorCallback)
        {
            CloudScript.RewardProcess(successCallback, errorCallback);
        }

        /// <summary>
        /// Forwards straight to CloudScript.StaminaBonusReward, without an offline check.
        /// </summary>
        protected void StaminaBonusReward(Action<TimeTokenBackend.ReturnData> successCallback, Action<PlayFabError> errorCallback)
        {
            CloudScript.StaminaBonusReward(successCallback, errorCallback);
        }

        /// <summary>
        /// Loads the given title data keys. The request is built before the offline check. When
        /// offline, this method logs and returns without calling either callback itself.
        /// </summary>
        protected void LoadTitleData(List<string> Keys, Action<GetTitleDataResult> successCallback, Action<PlayFabError> errorCallback)
        {
            GetTitleDataRequest request = new GetTitleDataRequest();
            request.Keys = Keys;

            if (AccountController.isOfflineError(errorCallback, true))
            {
                UnityEngine.Debug.LogError("CONDISCONTECTL");
                return;
            }

            PlayFabClientAPI.GetTitleData(request,
                (result) =>
                {
                    successCallback(result);
                },
                (error) =>
                {
                    if (errorCallback != null)
                        errorCallback(error);
                },null);
        }

        /// <summary>
        /// Skips the offline check and reports a failure as one string: the HTTP code, the
        /// separator character, then PlayFab's message. ErrorCode.ProcessError splits such strings
        /// on that character and parses the first part as an integer, so HTTP 404 with message "x"
        /// becomes code 404 and message "x".
        /// </summary>
        protected void LoadTitleDataWithoutCheckOffline(List<string> Keys, Action<GetTitleDataResult> successCallback, Action<string> errorCallback)
        {
            GetTitleDataRequest request = new GetTitleDataRequest();
            request.Keys = Keys;

            PlayFabClientAPI.GetTitleData(request,
                (result) =>
                {
                    successCallback(result);
                },
                (error) =>
                {
                    if (errorCallback != null)
                        errorCallback(error.HttpCode.ToString()+'œ'+error.ErrorMessage);
                }, null);
        }

        /// <summary>
        /// Fetches either the top of the leaderboard from position 0 or the entries around the
        /// logged-in player, depending on arroundPlayer. Each entry becomes LeaderboardItemData in
        /// the order PlayFab returns. On both paths, successCallback and errorCallback are invoked
        /// without null checks.
        /// </summary>
        protected void GetLeaderboard(bool arroundPlayer, string leaderboardName, int maxCount, Action<LeaderboardItemData[]> successCallback, Action<PlayFabError> errorCallback)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            if (!arroundPlayer)
            {
                PlayFabClientAPI.GetLeaderboard(new GetLeaderboardRequest()
                {
                    StatisticName = leaderboardName,
                    MaxResultsCount = maxCount,
                    StartPosition = 0
                }, (result) =>
                {
                    List<LeaderboardItemData> data = new List<LeaderboardItemData>();

                    foreach (PlayerLeaderboardEntry i in result.Leaderboard)
                    {
                        string playerName = string.Empty;
                        // An entry without a display name shows its PlayFab id instead; for
                        // example, an entry with DisplayName "" and PlayFabId "ABC" is listed as
                        // "ABC".
                        if (i.DisplayName != null && i.DisplayName != string.Empty)
                            playerName = i.DisplayName;
                        else
                            playerName = i.PlayFabId;

                        data.Add(new LeaderboardItemData(i.Position, playerName, i.StatValue));
                    }

                    successCallback(data.ToArray());
                }, (error) =>
                {
                    errorCallback(error);
                }, null);
            }
            else
            {
                // Uses the same per-entry conversion as the top-of-board path, but with the window
                // of up to maxCount entries centred on the logged-in player's PlayFabId.
                PlayFabClientAPI.GetLeaderboardAroundPlayer(new GetLeaderboardAroundPlayerRequest()
                {
                    MaxResultsCount = maxCount,
                    PlayFabId = LoginResult.PlayFabId,
                    StatisticName = leaderboardName
                }, (result) =>
                {
                    List<LeaderboardItemData> data = new List<LeaderboardItemData>();

                    foreach (PlayerLeaderboardEntry i in result.Leaderboard)
                    {
                        string playerName = string.Empty;
                        if (i.DisplayName != null && i.DisplayName != string.Empty)
                            playerName = i.DisplayName;
                        else
                            playerName = i.PlayFabId;

                        data.Add(new LeaderboardItemData(i.Position, playerName, i.StatValue));
                    }

                    successCallback(data.ToArray());
                }, (error) =>
                {
                    errorCallback(error);
                }, null);
            }
        }

        /// <summary>
        /// Fetches the store's items for the given catalog version and passes result.Store on
        /// unchanged. Both callbacks are invoked without null checks.
        /// </summary>
        protected void LoadStoreItems(string catalogVersion, string storeId,
            Action<List<StoreItem>> successCallback, Action<PlayFabError> errorCallback)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            GetStoreItemsRequest request = new GetStoreItemsRequest
            {
                CatalogVersion = catalogVersion,
                StoreId = storeId
            };

            PlayFabClientAPI.GetStoreItems(request,
                (result) =>
                {
                    List<StoreItem> storeItems = result.Store;
                    successCallback(storeItems);
                }, (error) =>
                {
                    errorCallback(error);
                }, null);
        }

        /// <summary>
        /// Fetches every item of the given catalog version and passes result.Catalog on unchanged.
        /// Both callbacks are invoked without null checks.
        /// </summary>
        protected void LoadCatalogItems(string catalogVersion,
            Action<List<CatalogItem>> successCallback, Action<PlayFabError> errorCallback)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            GetCatalogItemsRequest request = new GetCatalogItemsRequest
            {
                CatalogVersion = catalogVersion
            };

            PlayFabClientAPI.GetCatalogItems(request,
                (result) =>
                {
                    List<CatalogItem> catalogItems = result.Catalog;
                    successCallback(catalogItems);
                }, (error) =>
                {
                    errorCallback(error);
                }, null);
        }

        /// <summary>
        /// Builds the PurchaseItem request field by field from purchaseModel: catalog version, item
        /// id, price, store id and virtual currency. It then forwards the result or the error.
        /// </summary>
        protected void PurchaseItem(PurchaseModel purchaseModel,
            Action<PurchaseItemResult> onComplete, Action<PlayFabError> onError)
        {
            if (AccountController.isOfflineError(null, true)) return;

            PurchaseItemRequest request = new PurchaseItemRequest()
            {
                CatalogVersion = purchaseModel.CatalogVersion,
                ItemId = purchaseModel.ItemId,
                Price = purchaseModel.Price,
                StoreId = purchaseModel.StoreId,
                VirtualCurrency = purchaseModel.VirtualCurrency,
            };

            PlayFabClientAPI.PurchaseItem(request, (purchaseItemResult) =>
            {
                onComplete(purchaseItemResult);
            }, (error) =>
            {
                onError(error);
            }, null);
        }

        /// <summary>
        /// Loads the current player's inventory with an empty request and passes result.Inventory
        /// on as the list. onComplete and onError must be non-null.
        /// </summary>
        protected void LoadInventory(Action<List<ItemInstance>> onComplete, Action<PlayFabError> onError)
        {
            if (AccountController.isOfflineError(onError, true)) return;

            GetUserInventoryRequest request = new GetUserInventoryRequest();

            PlayFabClientAPI.GetUserInventory(request, (result) =>
            {
                List<ItemInstance> items = result.Inventory;

                onComplete(items);
            }, (error) =>
            {
                onError(error);
            }, null);
        }

        /// <summary>
        /// Records the selected bus by writing busId under the key BUSSID_SelectedBusId through
        /// CloudScript.SetData, after the offline check.
        /// </summary>
        protected void SetPlayerBus(string busId, Action onComplete, Action<PlayFabError> onError)
        {
            if (AccountController.isOfflineError(onError, true)) return;

            var dic = new Dictionary<string, string>();
            dic.Add("BUSSID_SelectedBusId", busId);
            CloudScript.SetData(dic, onComplete, onError);
        }

        /// <summary>
        /// Forwards to CloudScript.ConvertJoinedOperatorToBus with no offline check, and passes its
        /// bool result through to successCallback.
        /// </summary>
        protected void ConvertJoinedOperatorToBus(Action<bool> successCallback, Action<PlayFabError> errorCallback)
        {
            CloudScript.ConvertJoinedOperatorToBus(successCallback, errorCallback);
        }
    }
}
