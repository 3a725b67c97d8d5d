/*
 * Handles sign-in for a Unity game by combining the Facebook SDK with PlayFab, logging in either
 * by Android device ID or by a Facebook access token, and linking or unlinking those identities.
 * Facebook operations check FB.IsInitialized and report FBNotInitialized until it is true; Init
 * starts that initialization. A Facebook login can fetch the user's name or full profile, and the
 * profile path downloads the picture and raises UI and save events. The PlayFab login callbacks
 * store the latest LoginResult, session ticket and PlayFab id on this component. CreateCharacter
 * is a virtual hook called after logins that create accounts.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using BusSimulator.BackendController;
using BusSimulator.Core;
using System.IO;

namespace BusSimulator.Backend.Client
{
    public class Account : MonoBehaviour
    {
        #region  Property

        /// <summary>
        /// Values run 0 to 6 in declaration order; string errors are built as the number, "œ", then
        /// the name, e.g. FBNotInitialized becomes "3œFBNotInitialized".
        /// </summary>
        public enum LoginResultCode
        {
            NewAccount = 0,
            ExistingAccount,
            PFLoginError,
            FBNotInitialized,
            FBLoginError,
            FBLinkError,
            CreateCharacterError,
        }

        /// <summary>
        /// Set only by a successful PlayFab login with Facebook; the display name falls back to an
        /// empty string when PlayFab returns none.
        /// </summary>
        [HideInInspector]
        public string LastLoginDataWithFBPlayfabID;
        [HideInInspector]
        public string LastLoginDataWithFBDisplayName;


        public Sprite ProfilePicture;
        
        #endregion

        #region  Protected variable

        /// <summary>
        /// When left empty, login, link and unlink all use DeviceInfo.GetDeviceId(); any non-empty
        /// value replaces the real device ID in all three.
        /// </summary>
        public string CustomDeviceID = string.Empty;

        /// <summary>
        /// Loaded from player prefs in FacebookInit, replaced once a profile picture finishes
        /// downloading, and reset by FacebookLogout.
        /// </summary>
        protected FacebookUserInfo FBUserInfo = new FacebookUserInfo();

        /// <summary>
        /// Overwritten by every successful PlayFab login, whether by device ID or by Facebook.
        /// </summary>
        [HideInInspector]
        protected LoginResult LoginResult = new LoginResult();
        /// <summary>
        /// In the Facebook path these are assigned after successCallback has run, so that callback
        /// still sees the values from the previous login.
        /// </summary>
        [HeaderAttribute("Login Result")]
        public string playfabSessionTicket;
        public string playfabId;
        /// <summary>
        /// Filled asynchronously by FetchFBNameCallback; it becomes empty if the response has no
        /// "name".
        /// </summary>
        [HideInInspector]
        public string FBNameTemp;
        #endregion

        #region  Public method
        public Account()
        {
            
        }
        
        /// <summary>
        /// Loads the cached Facebook info first, then starts SDK initialization only if the SDK is
        /// not already initialized.
        /// </summary>
        public void Init()
        {
            FacebookInit();
        }

        private void OnFacebookInitComplete()
        {
            Debug.Log("Facebook init complete");
        }

        private void FacebookInit()
        {
            FBUserInfo.LoadFromPlayerPref();
            if (!FB.IsInitialized)
            {
                // FB.Init completes asynchronously and its callback only logs, so callers must
                // check FB.IsInitialized themselves.
                FB.Init(this.OnFacebookInitComplete);
            }
        }

        /// <summary>
        /// The response goes to FetchProfileCallback, which starts the picture download and the
        /// later save event.
        /// </summary>
        public void FetchFBProfile()
        {
            FB.API("/me?fields=name,first_name,last_name,age_range,gender,locale,picture,email,birthday", HttpMethod.GET, this.FetchProfileCallback, new Dictionary<string, string>());
        }

        protected void FetchFBname()
        {
            FB.API("/me?fields=name", HttpMethod.GET, this.FetchFBNameCallback, new Dictionary<string, string>());
        }

        /// <summary>
        /// A missing key yields an empty string; a present value is cast straight to string.
        /// </summary>
        private string GetFBUserDetails(string key, Dictionary<string, object> FBUserDetails)
        {
            return FBUserDetails.ContainsKey(key) ? (string)FBUserDetails[key] : string.Empty;
        }

        /// <summary>
        /// Expects the nested shape picture, then data, then url; an absent "picture" key returns
        /// an empty string.
        /// </summary>
        private string GetFBProfilePicture(Dictionary<string, object> FBUserDetails)
        {
            if (FBUserDetails.ContainsKey("picture"))
            {
                var picture = (Dictionary<string, object>)FBUserDetails["picture"];
                var data = (Dictionary<string, object>)picture["data"];
                var url = (string)data["url"];
                return url;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Runs as a coroutine: it waits for the download, builds a sprite, raises the UI event and
        /// writes the PNG. Only then does it adopt the new info and raise SaveFacebookData, so the
        /// save sees the updated FBUserInfo.
        /// </summary>
        IEnumerator DownloadPictureAndSetFacebookData(string url, FacebookUserInfo info)
        {
            WWW www = new WWW(url);
            yield return www;
            // The rect covers the whole texture, e.g. a 100x100 image gives Rect(0, 0, 100, 100);
            // the pivot is the centre.
            ProfilePicture = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
            EventManager.TriggerEvent(new UIEvent.SetProfilePictureFromFB(ProfilePicture));
            string path = Application.persistentDataPath + "/ProfilePicture.png";
            // File.Delete does nothing when the file is absent, so the first save needs no check.
            File.Delete(path);
            File.WriteAllBytes(path, ProfilePicture.texture.EncodeToPNG());

            FBUserInfo = info;
            EventManager.TriggerEvent(new BackendEvent.SaveFacebookData(null, null));
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Missing profile fields become empty strings; the download coroutine is started with
        /// whatever URL was found, including an empty one.
        /// </summary>
        protected void FetchProfileCallback(IGraphResult result)
        {
            var FBUserDetails = (Dictionary<string, object>)(object)result.ResultDictionary;

            var name = GetFBUserDetails("name", FBUserDetails);
            var gender = GetFBUserDetails("gender", FBUserDetails);
            var locale = GetFBUserDetails("locale", FBUserDetails);
            var email = GetFBUserDetails("email", FBUserDetails);
            var bday = GetFBUserDetails("birthday", FBUserDetails);
            var picTime = GetFBProfilePicture(FBUserDetails);

            var info = new FacebookUserInfo(
                name, gender, locale, picTime, email, bday);

            StartCoroutine(DownloadPictureAndSetFacebookData(picTime, info));
        }

        private void FetchFBNameCallback(IGraphResult result)
        {
            var FBUserDetails = (Dictionary<string, object>)(object)result.ResultDictionary;

            var name = GetFBUserDetails("name", FBUserDetails);
            FBNameTemp = name;
        }

        #endregion

        #region PlayFab Login method

        /// <summary>
        /// Performs only the Facebook login, with no PlayFab call; failures are reported as
        /// LoginResultCode values rather than strings.
        /// </summary>
        protected void FacebookLogin(bool LoadFBProfile, Action successCallback = null, Action<LoginResultCode> errorCallback = null)
        {
            if (!FB.IsInitialized)
            {
                if (errorCallback != null) errorCallback(LoginResultCode.FBNotInitialized);
                return;
            }

            // Success is decided by FB.IsLoggedIn inside the prompt callback.
            FBLogin.PromptForLogin(()=>{
                if (FB.IsLoggedIn)
                {
                    // The profile fetch is asynchronous, so successCallback runs before the
                    // profile or picture arrives.
                    if (LoadFBProfile)
                        FetchFBProfile();
                    
                    if (successCallback != null) successCallback();
                }
                else
                {
                    if (errorCallback != null) errorCallback(LoginResultCode.FBLoginError);
                }
            });
        }

        /// <summary>
        /// When createAccount is true and PlayFab reports a new account, successCallback waits for
        /// CreateCharacter. If character creation fails, errorCallback receives an AccountError
        /// built from "6œCreateCharacterError". Otherwise success reports NewAccount or
        /// ExistingAccount directly.
        /// </summary>
        protected void LoginWithDeviceID(bool createAccount, Action<LoginResultCode> successCallback = null, Action<AccountError> errorCallback = null)
        {
            LoginWithAndroidDeviceIDRequest request = new LoginWithAndroidDeviceIDRequest
            {
                TitleId = PlayFabSettings.TitleId,
                CreateAccount = createAccount,
                AndroidDeviceId = CustomDeviceID == string.Empty ? DeviceInfo.GetDeviceId() : CustomDeviceID,
                OS = "Android",
                AndroidDevice = "AndroidPhone",
            };
            
            PlayFabClientAPI.LoginWithAndroidDeviceID(request, (result) =>
            {
                LoginResult = result;

                playfabSessionTicket = result.SessionTicket;
                playfabId = result.PlayFabId;
                // Inside this branch NewlyCreated is true, so the code passed on success is
                // NewAccount.
                if (createAccount && result.NewlyCreated)
                {
                    CreateCharacter(() => {
                        if (successCallback != null)
                            successCallback(result.NewlyCreated ? LoginResultCode.NewAccount : LoginResultCode.ExistingAccount);
                    }, () => {
                        if (errorCallback != null)
                            errorCallback(new AccountError(((int)LoginResultCode.CreateCharacterError).ToString() + "œ" + LoginResultCode.CreateCharacterError.ToString()));
                    });
                }
                else if (successCallback != null)
                    successCallback(result.NewlyCreated ? LoginResultCode.NewAccount : LoginResultCode.ExistingAccount);
            },
            (error) =>
            {
                if (errorCallback != null)
                    errorCallback(new AccountError(error));
            });
        }

        /// <summary>
        /// Prompts for Facebook, optionally starts a name fetch, then logs into PlayFab with the
        /// Facebook token. A declined or failed prompt logs out of Facebook, keeping the picture
        /// file, and reports "4œFBLoginError".
        /// </summary>
        protected void LoginWithFacebook(bool loadFBname, bool loadFBProfile, bool createAccount, Action<LoginResultCode> successCallback = null, Action<string> errorCallback = null)
        {
            if (!FB.IsInitialized)
            {
                if (errorCallback != null) errorCallback(((int)LoginResultCode.FBNotInitialized).ToString() + "œ" + LoginResultCode.FBNotInitialized.ToString());
                return;
            }

            FBLogin.PromptForLogin(()=>{
                if (FB.IsLoggedIn)
                {
                    if (loadFBname)
                        FetchFBname();
                    // Runs without waiting for FetchFBname, so FBNameTemp may still hold an older
                    // value when PlayFab answers.
                    LoginPlayFabWithFacebook(createAccount, loadFBProfile, successCallback, errorCallback);
                }
                else
                {
                    FacebookLogout();
                    if (errorCallback != null) errorCallback(((int)LoginResultCode.FBLoginError).ToString() + "œ" + LoginResultCode.FBLoginError.ToString());
                }
            });
        }


        /// <summary>
        /// Reads AccessToken.CurrentAccessToken, so Facebook must already be logged in;
        /// LoginWithFacebook calls this only after FB.IsLoggedIn. Errors are "HTTP code œ message",
        /// e.g. "400œ…", unlike the LoginResultCode numbers used elsewhere.
        /// </summary>
        protected void LoginPlayFabWithFacebook(bool createAccount, bool loadFBProfile, Action<LoginResultCode> successCallback = null, Action<string> errorCallback = null)
        {
            // GetUserAccountInfo is what supplies the AccountInfo read below for the display name.
            var requestGetInfo = new GetPlayerCombinedInfoRequestParams
            {
                GetCharacterInventories = true,
                GetCharacterList = true,
                GetPlayerStatistics = true,
                GetTitleData = true,
                GetUserAccountInfo = true,
                GetUserData = true,
                GetUserInventory = true,
                GetUserReadOnlyData = true,
                GetUserVirtualCurrency = true,
                PlayerStatisticNames = new List<string>(),
                TitleDataKeys = new List<string>(),
                UserDataKeys = new List<string>(),
                UserReadOnlyDataKeys = new List<string>(),
            };

            var request = new LoginWithFacebookRequest
            {
                TitleId = PlayFabSettings.TitleId,
                CreateAccount = createAccount,
                AccessToken = AccessToken.CurrentAccessToken.TokenString,
                InfoRequestParameters = requestGetInfo,
            };

            PlayFabClientAPI.LoginWithFacebook(request,
            (result) =>
            {
                Debug.Log("Login with facebook success");

                LoginResult = result;

                LastLoginDataWithFBPlayfabID = result.PlayFabId;
                if(result.InfoResultPayload.AccountInfo.TitleInfo.DisplayName != null)
                    LastLoginDataWithFBDisplayName = result.InfoResultPayload.AccountInfo.TitleInfo.DisplayName;
                else
                    LastLoginDataWithFBDisplayName = string.Empty;

                if (loadFBProfile)
                    FetchFBProfile();

                // CreateCharacter is called without callbacks on every login with createAccount,
                // new or existing account, and successCallback does not wait for it.
                if(createAccount)
                {
                    CreateCharacter(null, null);
                }
                
                if (successCallback != null) successCallback(result.NewlyCreated ? LoginResultCode.NewAccount : LoginResultCode.ExistingAccount);

                playfabSessionTicket = result.SessionTicket;
                playfabId = result.PlayFabId;
            },
            (error) =>
            {
                Debug.Log("Login with facebook failed");

                if (errorCallback != null) errorCallback(error.HttpCode.ToString() + 'œ' + error.ErrorMessage);
            });
        }

        /// <summary>
        /// Returns without a request when AccountController.isOfflineError, given errorCallback,
        /// returns true. forceLink is passed straight to PlayFab.
        /// </summary>
        protected void LinkFacebookAccount(bool forceLink, Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;

            var request = new LinkFacebookAccountRequest
            {
                AccessToken = AccessToken.CurrentAccessToken.TokenString,
                ForceLink = forceLink,
            };

            PlayFabClientAPI.LinkFacebookAccount(request,
              (result) =>
              {
                  if (successCallback != null) successCallback();
              },
              (error) =>
              {
                  if (errorCallback != null) errorCallback(error);
              });
        }

        /// <summary>
        /// Uses the same offline check; the request carries no fields and is sent as an empty
        /// request.
        /// </summary>
        protected void UnlinkFacebookAccount(Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {
            if (AccountController.isOfflineError(errorCallback, true)) return;
            var request = new UnlinkFacebookAccountRequest
            {
            };

            PlayFabClientAPI.UnlinkFacebookAccount(request,
              (result) =>
              {
                  if (successCallback != null) successCallback();
              },
              (error) =>
              {
                  if (errorCallback != null) errorCallback(error);
              });
        }

        /// <summary>
        /// Resets the cached Facebook info before logging out of the SDK; deleteProfilePicture is
        /// passed through to that reset.
        /// </summary>
        public void FacebookLogout(bool deleteProfilePicture = false)
        {
            if (FBUserInfo != null)
                FBUserInfo.Reset(deleteProfilePicture);
            FB.LogOut();
        }

        /// <summary>
        /// Uses the same CustomDeviceID fallback as LoginWithDeviceID, so the linked ID matches the
        /// one used for device login.
        /// </summary>
        protected void LinkDeviceID(bool forceLink, Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {

            if (AccountController.isOfflineError(errorCallback, true)) return;

            var request = new LinkAndroidDeviceIDRequest
            {
                AndroidDeviceId = CustomDeviceID == string.Empty ? DeviceInfo.GetDeviceId() : CustomDeviceID,
                OS = "AndroidOS",
                AndroidDevice = "MyDevice",
                ForceLink = forceLink,
            };

            PlayFabClientAPI.LinkAndroidDeviceID(request,
              (result) =>
              {
                  Debug.Log("Success link device id " + request.AndroidDeviceId);
                  if (successCallback != null) successCallback();
              },
              (error) =>
              {
                  Debug.Log("Fail link device id");
                  if (errorCallback != null) errorCallback(error);
              });
        }

        /// <summary>
        /// Removes the same ID that LoginWithDeviceID and LinkDeviceID use, after the same offline
        /// check.
        /// </summary>
        public void UnlinkDeviceID(Action successCallback = null, Action<PlayFabError> errorCallback = null)
        {

            if (AccountController.isOfflineError(errorCallback, true)) return;

            var request = new UnlinkAndroidDeviceIDRequest
            {
                AndroidDeviceId = CustomDeviceID == string.Empty ? DeviceInfo.GetDeviceId() : CustomDeviceID,
            };

            PlayFabClientAPI.UnlinkAndroidDeviceID(request,
              (result) =>
              {
                  if (successCallback != null) successCallback();
              },
              (error) =>
              {
                  if (errorCallback != null) errorCallback(error);
              });
        }
        #endregion
        
        /// <summary>
        /// The base version reports success at once and ignores errorCallback. LoginWithDeviceID
        /// waits on these callbacks, but LoginPlayFabWithFacebook passes none.
        /// </summary>
        public virtual void CreateCharacter(Action successCallback = null, Action errorCallback = null)
        {
            if (successCallback != null) successCallback();
        }

    }
}
