/*
 * Defines the message types for backend requests: device-ID and Facebook login, linking and
 * unlinking accounts, saving and loading player data, currency, stamina, fuel, leaderboards, shop
 * purchases and choosing a bus. Each nested class derives from GameEvent and holds no logic. Its
 * constructor copies the request options and callbacks into public fields, and the receiver of the
 * event reads those fields and calls the success or error delegate. Nothing here runs a request or
 * invokes a callback, so when, and whether, a callback runs depends entirely on the receiver.
 */
using System;
using System.Collections.Generic;

using static BusSimulator.Backend.Client.Account;
using BusSimulator.Core;
using BusSimulator.Shop;

using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Serves only as a container that groups the event types. The nested classes are public, so
/// callers create them as BackendEvent.DeviceIDLogin and so on without needing an instance of this
/// class.
/// </summary>
public class BackendEvent
{
    public BackendEvent() { }

    #region Secret
    /// <summary>
    /// Requests title data for the given keys. The list is stored by reference, so changes the
    /// caller makes to it after construction are visible through Keys.
    /// </summary>
    public class LoadTitleData : GameEvent
    {
        public List<string> Keys;
        public System.Action<List<string>> OnComplete;
        public System.Action OnError;

        public LoadTitleData(List<string> Keys, System.Action<List<string>> OnComplete, System.Action OnError)
        {
            this.Keys = Keys;
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    /// <summary>
    /// Device-ID login request. Completion reports a LoginResultCode rather than a plain signal, so
    /// the caller can branch on the outcome, while failure calls OnError with no details.
    /// </summary>
    public class DeviceIDLogin : GameEvent
    {
        public bool CreateAccount;
        public bool LoadData;
        public System.Action<LoginResultCode> OnComplete;
        public System.Action OnError;

        public DeviceIDLogin(bool CreateAccount, bool LoadData, System.Action<LoginResultCode> OnComplete, System.Action OnError)
        {
            this.CreateAccount = CreateAccount;
            this.LoadData = LoadData;
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    /// <summary>
    /// Carries only whether an account exists. It has no callbacks, so the sender gets no reply
    /// through this event.
    /// </summary>
    public class StartOfflineMode : GameEvent
    {
        public bool HasAccount;

        public StartOfflineMode(bool hasAccount)
        {
            this.HasAccount = hasAccount;
        }
    }

    public class FacebookLogin : GameEvent
    {
        public bool CreateAccount;
        public bool LoadFBProfile;
        public bool LinkDeviceID;
        public bool LoadData;
        public bool LoadTempName;
        public System.Action<LoginResultCode> OnComplete;
        public System.Action OnError;
        
        /// <summary>
        /// The temp-name flag is the first parameter, even though LoadTempName is declared after
        /// the other flags. With five positional booleans, callers must follow this parameter
        /// order: new FacebookLogin(false, true, ...) sets LoadTempName to false and CreateAccount
        /// to true.
        /// </summary>
        public FacebookLogin(bool loadtempName, bool CreateAccount, bool LoadFBProfile, bool LinkDeviceID, bool LoadData, System.Action<LoginResultCode> OnComplete, System.Action OnError)
        {
            this.LoadTempName = loadtempName;
            this.CreateAccount = CreateAccount;
            this.LoadFBProfile = LoadFBProfile;
            this.LinkDeviceID = LinkDeviceID;
            this.LoadData = LoadData;
            this.OnComplete = OnComplete;
            this.OnError = OnError;

        }
    }

    /// <summary>
    /// Has no fields, so the event type alone is the request, and it offers no callback for a
    /// result.
    /// </summary>
    public class FetchFBProfileEvent : GameEvent
    {
    }

    /// <summary>
    /// Has the same flags as FacebookLogin minus device-ID linking and temp name. Its OnComplete
    /// takes no result code.
    /// </summary>
    public class LoginPlayfabWithFacebook : GameEvent
    {
        public bool CreateAccount;

        public bool LoadFBProfile;

        public bool LoadData;

        public System.Action OnComplete;

        public System.Action OnError;

        public LoginPlayfabWithFacebook(bool CreateAccount, bool LoadFBProfile, bool LoadData, System.Action OnComplete, System.Action OnError)
        {
            this.CreateAccount = CreateAccount;
            this.LoadFBProfile = LoadFBProfile;
            this.LoadData = LoadData;
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    /// <summary>
    /// ForceLink is only stored here; any different handling of a forced link is up to the
    /// receiver.
    /// </summary>
    public class LinkDeviceID : GameEvent
    {
        public bool ForceLink;
        public System.Action OnComplete;
        public System.Action OnError;

        public LinkDeviceID(bool ForceLink, System.Action OnComplete, System.Action OnError)
        {
            this.ForceLink = ForceLink;
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class UnlinkDeviceID : GameEvent
    {
        public System.Action OnComplete;
        public System.Action OnError;

        public UnlinkDeviceID(System.Action OnComplete, System.Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class LinkFacebookAccount : GameEvent
    {
        public bool Login;
        public bool LoadFBProfile;
        public bool ForceLink;
        public bool LoadData;
        public System.Action OnComplete;
        public System.Action OnError;

        /// <summary>
        /// Parameter order is Login, LoadFBProfile, ForceLink, LoadData. The body assigns LoadData
        /// before ForceLink, but each field still receives its own same-named argument.
        /// </summary>
        public LinkFacebookAccount(bool Login, bool LoadFBProfile, bool ForceLink, bool LoadData, System.Action OnComplete, System.Action OnError)
        {
            this.Login = Login;
            this.LoadFBProfile = LoadFBProfile;
            this.LoadData = LoadData;
            this.ForceLink = ForceLink;
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class UnlinkFacebookAccount : GameEvent
    {
        public System.Action OnComplete;
        public System.Action OnError;

        public UnlinkFacebookAccount(System.Action OnComplete, System.Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    /// <summary>
    /// Holds a reference to the Player object, not a copy, so edits made to that object before the
    /// receiver reads PlayerData are visible through it.
    /// </summary>
    public class SavePlayerData : GameEvent
    {
        public Player PlayerData;
        public Action OnComplete;
        public Action OnError;

        public SavePlayerData(Player PlayerData, System.Action OnComplete, System.Action OnError)
        {
            this.PlayerData = PlayerData;
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class LoadPlayerData : GameEvent
    {
        public System.Action OnComplete;
        public System.Action OnError;

        public LoadPlayerData(System.Action OnComplete, System.Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class SaveFacebookData : GameEvent
    {
        public System.Action OnComplete;
        public Action OnError;

        /// <summary>
        /// Both callbacks default to null, so new SaveFacebookData() is valid, and a receiver must
        /// allow either field to be null.
        /// </summary>
        public SaveFacebookData(System.Action OnComplete = null, Action OnError = null)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class DeleteFacebookData : GameEvent
    {
        public System.Action OnComplete;
        public Action OnError;

        /// <summary>
        /// Uses the same optional-callback pattern as SaveFacebookData, so either field may be
        /// null.
        /// </summary>
        public DeleteFacebookData(System.Action OnComplete = null, Action OnError = null)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }

    }

    /// <summary>
    /// Success hands over PlayFab's UserAccountInfo object; failure gives no details.
    /// </summary>
    public class LoadUserInfo : GameEvent
    {
        public System.Action<PlayFab.ClientModels.UserAccountInfo> OnComplete;
        public System.Action OnError;

        public LoadUserInfo(System.Action<PlayFab.ClientModels.UserAccountInfo> OnComplete, System.Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class SavePlayerName : GameEvent
    {
        public string Name;
        public System.Action OnComplete;
        public Action<PlayFabError> OnError;
        /// <summary>
        /// Unlike most events here, OnError receives the PlayFabError. It defaults to null, so a
        /// receiver must check it before calling it.
        /// </summary>
        public SavePlayerName(string Name, System.Action OnComplete, System.Action<PlayFabError> OnError = null)
        {
            this.Name = Name;
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class DeleteThisUser : GameEvent
    {
        public System.Action OnComplete;
        public System.Action OnError;
        public DeleteThisUser(System.Action OnComplete, System.Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }


    /// <summary>
    /// Completion reports a bool whose meaning is set by the receiver, not by this class.
    /// </summary>
    public class CheckCurrentPlayerNoFBThenDelete : GameEvent
    {
        public System.Action<bool> OnComplete;
        public System.Action OnError;
        public CheckCurrentPlayerNoFBThenDelete(System.Action<bool> OnComplete, System.Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    /// <summary>
    /// Names its success delegate OnSuccess instead of OnComplete and delivers an int array; this
    /// class does not fix the array's length or order.
    /// </summary>
    public class LoadCurrency : GameEvent
    {
        public System.Action<int[]> OnSuccess;
        public Action OnError;
        public LoadCurrency(System.Action<int[]> OnSuccess, System.Action OnError)
        {
            this.OnSuccess = OnSuccess;
            this.OnError = OnError;
        }
    }

    public class CheckAvailableSideJobs : GameEvent
    {
        public System.Action<int> OnComplete;
        public System.Action OnError;
        /// <summary>
        /// Completion delivers an int. OnError is optional and may be null.
        /// </summary>
        public CheckAvailableSideJobs(System.Action<int> OnComplete, System.Action OnError = null)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class GetAvailableStamina : GameEvent
    {
        public System.Action OnComplete;
        public System.Action OnError;
        /// <summary>
        /// OnComplete carries no value, so the stamina amount is not returned through this event's
        /// callbacks. onError is optional.
        /// </summary>
        public GetAvailableStamina(System.Action onComplete, System.Action onError = null)
        {
            this.OnComplete = onComplete;
            this.OnError = onError;
        }
    }

    public class RewardProcess : GameEvent
    {
        public System.Action<Reward> OnComplete;
        public System.Action OnError;
        public RewardProcess(System.Action<Reward> OnComplete, System.Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class StaminaBonusReward: GameEvent
    {
        public System.Action<TimeTokenBackend.ReturnData> OnComplete;
        public System.Action OnError;
        /// <summary>
        /// Completion hands over a TimeTokenBackend.ReturnData object.
        /// </summary>
        public StaminaBonusReward(System.Action<TimeTokenBackend.ReturnData> onComplete, System.Action onError)
        {
            this.OnComplete = onComplete;
            this.OnError = onError;
        }
    }


    public class ResetCurrency : GameEvent
    {
        public System.Action OnComplete;
        public System.Action OnError;
        public ResetCurrency(System.Action OnComplete, System.Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class GetLeaderboard : GameEvent
    {
        public bool ArroundPlayer;
        public string LeaderboardName;
        public int MaxResult;
        public System.Action<LeaderboardItemData[]> OnComplete;
        public System.Action OnError;
        /// <summary>
        /// ArroundPlayer, LeaderboardName and MaxResult are stored unchecked, so a null name or a
        /// zero or negative MaxResult is passed on as given.
        /// </summary>
        public GetLeaderboard(bool arroundPlayer, string leaderboardName, int maxResult, System.Action<LeaderboardItemData[]> OnComplete, System.Action OnError)
        {
            this.ArroundPlayer = arroundPlayer;
            this.LeaderboardName = leaderboardName;
            this.MaxResult = maxResult;
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class PlayCareer: GameEvent
    {
        public System.Action<JsonDatabase.PlayCareerReturnData> OnComplete;
        public System.Action OnError;
        /// <summary>
        /// Completion receives JsonDatabase.PlayCareerReturnData, which carries a success flag and
        /// a careerToken.
        /// </summary>
        public PlayCareer(System.Action<JsonDatabase.PlayCareerReturnData> onComplete, System.Action onError)
        {
            this.OnComplete = onComplete;
            this.OnError = onError;
        }
    }

    public class GetCareerToken : GameEvent
    {
        public System.Action<string> OnComplete;
        public System.Action OnError;
        public GetCareerToken(System.Action<string> onComplete, System.Action onError)
        {
            this.OnComplete = onComplete;
            this.OnError = onError;
        }
    }

    public class GetUserFuel : GameEvent
    {
        public System.Action<float> OnComplete;
        public System.Action OnError;
        /// <summary>
        /// Reports the fuel amount as a float.
        /// </summary>
        public GetUserFuel(System.Action<float> onComplete, System.Action onError)
        {
            this.OnComplete = onComplete;
            this.OnError = onError;
        }
    }

    public class ResetUserFuel : GameEvent
    {
        public System.Action<float> OnComplete;
        public System.Action OnError;
        /// <summary>
        /// Has the same shape as GetUserFuel; only the event type tells the two requests apart.
        /// </summary>
        public ResetUserFuel(System.Action<float> onComplete, System.Action onError)
        {
            this.OnComplete = onComplete;
            this.OnError = onError;
        }
    }


    public class OnPurchasedAccessoryFetch : GameEvent
    {
        public Action<Dictionary<string, UserDataRecord>> onComplete;
        public Action onError;
        /// <summary>
        /// Its fields are lower-case onComplete and onError, unlike the other events. Success
        /// delivers PlayFab's user-data dictionary keyed by string.
        /// </summary>
        public OnPurchasedAccessoryFetch(System.Action<Dictionary<string, UserDataRecord>> onComplete, System.Action onError)
        {
            this.onComplete = onComplete;
            this.onError = onError;
        }
    }
    #endregion

    #region Shop

    public class LoadStoreItems : GameEvent
    {
        public string CatalogVersion;
        public string StoreId;
        public Action<List<StoreItem>> OnComplete;
        public Action<PlayFabError> OnError;

        /// <summary>
        /// CatalogVersion and StoreId pick what to load. Success yields PlayFab StoreItem entries
        /// and failure the PlayFabError.
        /// </summary>
        public LoadStoreItems(string catalogVersion, string storeId, Action<List<StoreItem>> onComplete, Action<PlayFabError> onError)
        {
            CatalogVersion = catalogVersion;
            StoreId = storeId;
            OnComplete = onComplete;
            OnError = onError;
        }
    }

    public class LoadCatalogItems : GameEvent
    {
        public string CatalogVersion;
        public Action<List<CatalogItem>> OnComplete;
        public Action<string> OnError;

        /// <summary>
        /// Failure is reported as a string rather than a PlayFabError, unlike LoadStoreItems.
        /// </summary>
        public LoadCatalogItems(string catalogVersion, Action<List<CatalogItem>> onComplete, Action<string> onError)
        {
            CatalogVersion = catalogVersion;
            OnComplete = onComplete;
            OnError = onError;
        }
    }

    public class PurchaseItem : GameEvent
    {
        public BusSimulator.Shop.PurchaseModel Item;
        public System.Action<PurchaseItemResult> OnComplete;
        public System.Action<PlayFabError> OnError;

        /// <summary>
        /// Wraps a PurchaseModel. Success yields PlayFab's PurchaseItemResult, and failure passes
        /// the PlayFabError.
        /// </summary>
        public PurchaseItem(PurchaseModel item, Action<PurchaseItemResult> onComplete, Action<PlayFabError> onError)
        {
            Item = item;
            OnComplete = onComplete;
            OnError = onError;
        }
    }
    #endregion

    #region Bus

    public class SetPlayerBus : GameEvent
    {
        public string BusId;
        public System.Action OnComplete;
        public System.Action OnError;
        /// <summary>
        /// Selects a bus by id string; BusId is not checked here.
        /// </summary>
        public SetPlayerBus(string busId, System.Action onComplete, System.Action onError)
        {
            BusId = busId;
            OnComplete = onComplete;
            OnError = onError;

        }
    }


    #endregion
}
