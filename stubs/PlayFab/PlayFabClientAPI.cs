// Stand-in for the PlayFab SDK's PlayFabClientAPI: each call goes to the in-process server and its reply arrives on a later frame.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using PlayFab.LocalServer;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        /// <summary>The session ticket of the last login; null until one succeeds.</summary>
        internal static string SessionTicket;

        public static bool IsClientLoggedIn()
        {
            // The PlayFab SDK answers this from whether a session ticket is held on the client.
            // This stub asks its in-process server whether the stored ticket still maps to an
            // account.
            return PlayFabServer.AccountOfTicket(SessionTicket) != null;
        }

        /// <summary>
        /// In this stub, customData and extraHeaders are ignored by every call. The PlayFab SDK
        /// sends the extra headers with the request and hands customData back on the result and on
        /// the error.
        /// </summary>
        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Login(() => PlayFabServer.LoginWithDevice(request.AndroidDeviceId, request.CreateAccount == true, request.InfoRequestParameters), resultCallback, errorCallback);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Login(() => PlayFabServer.LoginWithFacebook(request.AccessToken, request.CreateAccount == true, request.InfoRequestParameters), resultCallback, errorCallback);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => { PlayFabServer.LinkFacebook(a, request.AccessToken, request.ForceLink == true); return new LinkFacebookAccountResult(); }, resultCallback, errorCallback);
        }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => { PlayFabServer.UnlinkFacebook(a); return new UnlinkFacebookAccountResult(); }, resultCallback, errorCallback);
        }

        public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => { PlayFabServer.LinkDevice(a, request.AndroidDeviceId, request.ForceLink == true); return new LinkAndroidDeviceIDResult(); }, resultCallback, errorCallback);
        }

        public static void UnlinkAndroidDeviceID(UnlinkAndroidDeviceIDRequest request, Action<UnlinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => { PlayFabServer.UnlinkDevice(a, request.AndroidDeviceId); return new UnlinkAndroidDeviceIDResult(); }, resultCallback, errorCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => new UpdateUserTitleDisplayNameResult { DisplayName = PlayFabServer.SetDisplayName(a, request.DisplayName) }, resultCallback, errorCallback);
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => new GetAccountInfoResult { AccountInfo = PlayFabServer.AccountInfo(PlayFabServer.Other(a, request.PlayFabId)) }, resultCallback, errorCallback);
        }

        public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => new GetUserDataResult { Data = PlayFabServer.ReadOnlyData(PlayFabServer.Other(a, request.PlayFabId), request.Keys) }, resultCallback, errorCallback);
        }

        public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a =>
            {
                var player = PlayFabServer.Other(a, request.PlayFabId);
                return new GetPlayerCombinedInfoResult { PlayFabId = player.PlayFabId, InfoResultPayload = PlayFabServer.Payload(player, request.InfoRequestParameters) };
            }, resultCallback, errorCallback);
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a =>
            {
                return new GetTitleDataResult { Data = PlayFabServer.TitleDataFor(request.Keys) };
            }, resultCallback, errorCallback);
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => new GetLeaderboardResult { Leaderboard = PlayFabServer.Leaderboard(request.StatisticName, request.StartPosition, request.MaxResultsCount ?? 10) }, resultCallback, errorCallback);
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => new GetLeaderboardAroundPlayerResult { Leaderboard = PlayFabServer.LeaderboardAround(PlayFabServer.Other(a, request.PlayFabId), request.StatisticName, request.MaxResultsCount ?? 10) }, resultCallback, errorCallback);
        }

        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => new GetStoreItemsResult { CatalogVersion = request.CatalogVersion, StoreId = request.StoreId, Store = PlayFabServer.StoreItems(request.CatalogVersion, request.StoreId) }, resultCallback, errorCallback);
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => new GetCatalogItemsResult { Catalog = PlayFabServer.CatalogItems(request.CatalogVersion) }, resultCallback, errorCallback);
        }

        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => new PurchaseItemResult { Items = PlayFabServer.Purchase(a, request.CatalogVersion, request.StoreId, request.ItemId, request.VirtualCurrency, request.Price) }, resultCallback, errorCallback);
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => new GetUserInventoryResult { Inventory = PlayFabServer.InventoryCopy(a), VirtualCurrency = new Dictionary<string, int>(a.Currencies) }, resultCallback, errorCallback);
        }

        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = PlayFabServer.NewPhotonToken(a) }, resultCallback, errorCallback);
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(a => CloudScriptFunctions.Execute(a, request.FunctionName, request.FunctionParameter), resultCallback, errorCallback);
        }

        static void Login(Func<LoginResult> handler, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            UnityEngine.StandIn.Post(() =>
            {
                LoginResult result;
                try { result = handler(); }
                catch (ServerError e) { errorCallback?.Invoke(e.Error); return; }
                finally { PlayFabServer.Store(); }
                SessionTicket = result.SessionTicket;
                resultCallback?.Invoke(result);
            });
        }

        /// <summary>The server answers on the next frame: the handler runs there with the session's account.</summary>
        static void Call<TResult>(Func<ServerAccount, TResult> handler, Action<TResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            string ticket = SessionTicket;
            UnityEngine.StandIn.Post(() =>
            {
                TResult result;
                try
                {
                    var account = PlayFabServer.AccountOfTicket(ticket);
                    // Without a login, this stub reports NotAuthenticated through errorCallback on
                    // a later frame. The PlayFab Unity SDK instead throws a PlayFabException
                    // (NotLoggedIn) from the API call itself.
                    if (account == null) throw new ServerError(PlayFabErrorCode.NotAuthenticated, "This API method does not allow anonymous callers.", 401);
                    result = handler(account);
                }
                catch (ServerError e) { errorCallback?.Invoke(e.Error); return; }
                finally { PlayFabServer.Store(); }
                resultCallback?.Invoke(result);
            });
        }
    }
}
