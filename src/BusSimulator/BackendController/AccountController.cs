using System;
using UnityEngine;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using BusSimulator.Backend.Client;
using BusSimulator.Backend.Server;
using BusSimulator.Core;

namespace BusSimulator.BackendController
{
    /// <summary>
    /// Sign-in and session owner. It logs in by device ID or Facebook, creates the DataController
    /// and hands it each new login result, and gates backend calls on the game status (version and
    /// maintenance) read from title data.
    /// </summary>
    public class AccountController : Account
    {
        private static AccountController _instance;
        /// <summary>
        /// Set in Awake, or looked up in the scene on first use.
        /// </summary>
        public static AccountController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<AccountController>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// PlayerPrefs key of the generated device ID used where the device gives none.
        /// </summary>
        private const string KEY_CUSTOM_DEVICE_ID = "CustomDeviceID";

        public DataController DataController;
        public string DefaultPlayerName = "Player";
        /// <summary>
        /// Seconds a game status stays valid before GameStatusControl asks the server again. Title
        /// data status_check_delay overrides it at every full data load.
        /// </summary>
        public int StatusCheckDelay = 60;

        private CloudScript cloudScript = new CloudScript();
        private float lastStatusCheck = float.MinValue;

        /// <summary>
        /// The display name of the account, else the one cached in PlayerPrefs, else
        /// DefaultPlayerName.
        /// </summary>
        public string PlayerName
        {
            get
            {
                UserAccountInfo info = GameController.Instance.userAccountInfo;
                if (info != null && info.TitleInfo != null && !string.IsNullOrEmpty(info.TitleInfo.DisplayName))
                    return info.TitleInfo.DisplayName;

                string cached = PlayerPrefs.GetString(StringManager.PlayerName, string.Empty);
                return cached != string.Empty ? cached : DefaultPlayerName;
            }
        }

        public string PlayFabID
        {
            get { return LoginResult.PlayFabId; }
        }

        public FacebookUserInfo FacebookUserInfo
        {
            get { return FBUserInfo; }
            set { FBUserInfo = value; }
        }

        void Awake()
        {
            _instance = this;

            if (DataController == null)
                DataController = gameObject.AddComponent<DataController>();

            // Off Android the device gives no ID, so a generated one is kept instead.
            if (CustomDeviceID == string.Empty && string.IsNullOrEmpty(DeviceInfo.GetDeviceId()))
            {
                if (!PlayerPrefs.HasKey(KEY_CUSTOM_DEVICE_ID))
                    PlayerPrefs.SetString(KEY_CUSTOM_DEVICE_ID, Guid.NewGuid().ToString("N"));
                CustomDeviceID = PlayerPrefs.GetString(KEY_CUSTOM_DEVICE_ID);
            }

            Init();
        }

        #region Session state

        /// <summary>
        /// True when no PlayFab session is open (never logged in, or the ticket is gone). The
        /// caller should then skip its request. onError, when given, receives an error saying so;
        /// showPopup offers the player to log in or to stay offline.
        /// </summary>
        public static bool isOfflineError(Action<PlayFabError> onError = null, bool showPopup = false)
        {
            if (PlayFabClientAPI.IsClientLoggedIn())
                return false;

            if (showPopup)
            {
                PopupParam param = new PopupParam();
                param.mode = PopupMode.Notification;
                param.title = "notlogedin_title";
                param.message = "notlogedin_message";
                param.actions = new System.Collections.Generic.List<PopupAction>
                {
                    new PopupAction("notlogedin_login", Login),
                    new PopupAction("notlogedin_cancel", () =>
                    {
                        LoginOffline();
                        if (TitleScreenShowsNoMenu())
                            TitleScreenController.Instance.ShowStartMenu();
                    })
                };
                EventManager.TriggerEvent(new UIEvent.ShowPopup(param));
            }

            if (onError != null)
            {
                PlayFabError error = new PlayFabError();
                error.ErrorMessage = "Not logged in";
                onError(error);
            }

            return true;
        }

        /// <summary>
        /// Whether the signed-in PlayFab account is linked to Facebook, as the last loaded account
        /// info says.
        /// </summary>
        public bool isConnectedWithFB()
        {
            UserAccountInfo info = GameController.Instance.userAccountInfo;
            return info != null && info.FacebookInfo != null && !string.IsNullOrEmpty(info.FacebookInfo.FacebookId);
        }

        public bool isFacebookLoggedIn()
        {
            return FB.IsLoggedIn;
        }

        #endregion

        #region Start login

        public static void Login()
        {
            Instance.LoginAndLoadData();
        }

        /// <summary>
        /// Goes on with the player cached in PlayerPrefs. Database then checks that its cached data
        /// is complete when an account was cached.
        /// </summary>
        public static void LoginOffline()
        {
            bool hasAccount = GameController.Instance.player.LoadFromPlayerPref();
            EventManager.TriggerEvent(new BackendEvent.StartOfflineMode(hasAccount));
        }

        /// <summary>
        /// Before the first login has finished, or when the title screen shows no menu (a reset
        /// left only the header), this shows the start menu at the end, as the title screen's own
        /// call does.
        /// </summary>
        public void LoginAndLoadData()
        {
            Action onFinish = null;
            if (!GameController.Instance.firstLoginExecuted || TitleScreenShowsNoMenu())
            {
                onFinish = () =>
                {
                    if (TitleScreenController.Instance != null)
                        TitleScreenController.Instance.ShowStartMenu();
                };
            }

            LoginAndLoadData(null, onFinish);
        }

        /// <summary>
        /// Logs in by device ID, creating the account the first time, then loads all player data.
        /// OnLogin runs once the PlayFab login succeeded. OnFinish runs when the start is over:
        /// after the data loaded, or after falling back to offline play when login or loading
        /// failed. A banned account or an empty inventory ends in a popup and neither runs.
        /// </summary>
        public void LoginAndLoadData(Action OnLogin, Action OnFinish)
        {
            EventManager.TriggerEvent(new UIEvent.ShowLoading("Login", LoadingMode.Text));

            Action goOffline = () =>
            {
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                LoginOffline();
                GameController.Instance.firstLoginExecuted = true;
                if (OnFinish != null)
                    OnFinish();
            };

            LoginWithDeviceID(true, (resultCode) =>
            {
                OnLoggedIn();
                if (OnLogin != null)
                    OnLogin();

                DataController.GetAllPlayerData(true, () =>
                {
                    EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                    lastStatusCheck = Time.realtimeSinceStartup;
                    GameController.Instance.firstLoginExecuted = true;
                    if (OnFinish != null)
                        OnFinish();

                    // Shows the maintenance or update notice, if any, over the start menu.
                    GameStatusControl(null, null);
                }, goOffline, resultCode);
            }, (error) =>
            {
                ErrorCode.ProcessError(error, goOffline);
            });
        }

        /// <summary>
        /// True when the title screen is up and none of its holder's menus, other than the static
        /// header, is shown.
        /// </summary>
        private static bool TitleScreenShowsNoMenu()
        {
            TitleScreenController title = TitleScreenController.Instance;
            return title != null && !title.menuHolder.Menus.Exists(m => !m.Controller.StaticMenu && m.Controller.gameObject.activeSelf);
        }

        #endregion

        #region Game status

        /// <summary>
        /// Runs allowed when the game is open for this version, else shows why and runs rejected.
        /// The status is read again from title data once StatusCheckDelay seconds have passed since
        /// the last read; a failed read counts as rejected.
        /// </summary>
        public void GameStatusControl(Action allowed, Action rejected)
        {
            GameStatus status = GameController.Instance.lastGameStatus;
            if (status != null && Time.realtimeSinceStartup - lastStatusCheck < StatusCheckDelay)
            {
                ApplyGameStatus(status, allowed, rejected);
                return;
            }

            DataController.GetGameStatus((result) =>
            {
                lastStatusCheck = Time.realtimeSinceStartup;
                ApplyGameStatus(result, allowed, rejected);
            }, () =>
            {
                if (rejected != null)
                    rejected();
            });
        }

        /// <summary>
        /// Maintenance shows the server's notice (or maintenance_msg when it is empty); a server
        /// version above GameController.gameVersion asks for an update.
        /// </summary>
        private void ApplyGameStatus(GameStatus status, Action allowed, Action rejected)
        {
            if (!status.MaintenanceMode && status.Version <= GameController.Instance.gameVersion)
            {
                if (allowed != null)
                    allowed();
                return;
            }

            PopupParam param = new PopupParam();
            param.mode = PopupMode.Notification;
            param.title = "popuptitle_notification";
            if (status.MaintenanceMode && !string.IsNullOrEmpty(status.MaintenanceNotice))
            {
                param.message = status.MaintenanceNotice;
                param.translateLanguage = false;
            }
            else
            {
                param.message = status.MaintenanceMode ? "maintenance_msg" : "popup_newversion";
            }
            param.actions = new System.Collections.Generic.List<PopupAction> { new PopupAction("popup_ok") };
            EventManager.TriggerEvent(new UIEvent.ShowPopup(param));

            if (rejected != null)
                rejected();
        }

        #endregion

        #region Login and link

        public void LoginAndLoadDataWithDeviceID(bool createAccount, bool loadData, Action<LoginResultCode> OnComplete, Action OnError)
        {
            LoginWithDeviceID(createAccount, (resultCode) =>
            {
                OnLoggedIn();
                LoadDataThen(loadData, createAccount, resultCode, OnComplete, OnError);
            }, (error) =>
            {
                ErrorCode.ProcessError(error, OnError);
            });
        }

        /// <summary>
        /// Facebook login, then PlayFab login with its token; linkDeviceID then moves this device's
        /// ID onto that account before any data loads.
        /// </summary>
        public void LoginAndLoadDataWithFacebook(bool loadTempName, bool createAccount, bool loadFBProfile, bool linkDeviceID, bool loadData, Action<LoginResultCode> OnComplete, Action OnError)
        {
            LoginWithFacebook(loadTempName, loadFBProfile, createAccount, (resultCode) =>
            {
                OnLoggedIn();
                if (linkDeviceID)
                {
                    LinkDeviceID(true, () =>
                    {
                        LoadDataThen(loadData, createAccount, resultCode, OnComplete, OnError);
                    }, OnError);
                }
                else
                {
                    LoadDataThen(loadData, createAccount, resultCode, OnComplete, OnError);
                }
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        /// <summary>
        /// PlayFab login with the current Facebook token, prompting for Facebook first when no
        /// Facebook session is open.
        /// </summary>
        public void LoginPlayfabWithFacebook(bool createAccount, bool loadFBProfile, bool loadData, Action OnComplete, Action OnError)
        {
            Action login = () =>
            {
                LoginPlayFabWithFacebook(createAccount, loadFBProfile, (resultCode) =>
                {
                    OnLoggedIn();
                    LoadDataThen(loadData, createAccount, resultCode, (code) =>
                    {
                        if (OnComplete != null)
                            OnComplete();
                    }, OnError);
                }, (error) =>
                {
                    ErrorCode.ProcessError(new AccountError(error), OnError);
                });
            };

            if (FB.IsLoggedIn)
                login();
            else
                FacebookLogin(false, login, (code) => ProcessLoginCode(code, OnError));
        }

        /// <summary>
        /// Links Facebook to the signed-in account; login prompts for Facebook first. forceLink
        /// takes the Facebook account over from any other PlayFab account.
        /// </summary>
        public void FacebookLink(bool login, bool loadFBProfile, bool forceLink, bool loadData, Action OnComplete, Action OnError)
        {
            Action link = () =>
            {
                LinkFacebookAccount(forceLink, () =>
                {
                    LoadDataThen(loadData, false, LoginResultCode.ExistingAccount, (code) =>
                    {
                        if (OnComplete != null)
                            OnComplete();
                    }, OnError);
                }, (error) =>
                {
                    ErrorCode.ProcessError(new AccountError(error), OnError);
                });
            };

            if (login)
            {
                FacebookLogin(loadFBProfile, link, (code) => ProcessLoginCode(code, OnError));
            }
            else
            {
                if (loadFBProfile)
                    FetchFBProfile();
                link();
            }
        }

        public void LinkDeviceID(bool forceLink, Action OnComplete, Action OnError)
        {
            base.LinkDeviceID(forceLink, OnComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        public void UnlinkDeviceID(Action OnComplete, Action OnError)
        {
            base.UnlinkDeviceID(OnComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        /// <summary>
        /// On success the cached account info forgets its Facebook link, so isConnectedWithFB
        /// turns false at once.
        /// </summary>
        public void UnlinkFacebookAccount(Action OnComplete, Action OnError)
        {
            base.UnlinkFacebookAccount(() =>
            {
                UserAccountInfo info = GameController.Instance.userAccountInfo;
                if (info != null)
                    info.FacebookInfo = null;
                if (OnComplete != null)
                    OnComplete();
            }, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        #endregion

        #region Account data

        /// <summary>
        /// Saves the current Facebook info to the backend and, once stored, to PlayerPrefs.
        /// </summary>
        public void SaveFacebookData(Action OnComplete, Action OnError)
        {
            SaveFacebookData(FBUserInfo, OnComplete, OnError);
        }

        public void SaveFacebookData(FacebookUserInfo info, Action OnComplete, Action OnError)
        {
            DataController.SaveFacebookData(info, () =>
            {
                if (info != null)
                {
                    FBUserInfo = info;
                    info.SaveToPlayerPref();
                }
                if (OnComplete != null)
                    OnComplete();
            }, OnError);
        }

        public void DeleteFacebookData(Action OnComplete, Action OnError)
        {
            DataController.DeleteFacebookData(FBUserInfo, OnComplete, OnError);
        }

        public void DeleteThisUser(Action OnComplete, Action OnError)
        {
            cloudScript.DeleteUsers(OnComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        /// <summary>
        /// OnComplete gets true when the signed-in player had no Facebook link and was deleted.
        /// </summary>
        public void CheckCurrentPlayerNoFBThenDelete(Action<bool> OnComplete, Action OnError)
        {
            cloudScript.CheckCurrentPlayerNoFBThenDelete(OnComplete, (error) =>
            {
                ErrorCode.ProcessError(new AccountError(error), OnError);
            });
        }

        #endregion

        #region Private

        /// <summary>
        /// Every request of the DataController runs on the latest login.
        /// </summary>
        private void OnLoggedIn()
        {
            DataController.Init(LoginResult, cloudScript);
        }

        private void LoadDataThen(bool loadData, bool createAccount, LoginResultCode resultCode, Action<LoginResultCode> OnComplete, Action OnError)
        {
            if (!loadData)
            {
                if (OnComplete != null)
                    OnComplete(resultCode);
                return;
            }

            DataController.GetAllPlayerData(createAccount, () =>
            {
                lastStatusCheck = Time.realtimeSinceStartup;
                if (OnComplete != null)
                    OnComplete(resultCode);
            }, () =>
            {
                if (OnError != null)
                    OnError();
            }, resultCode);
        }

        /// <summary>
        /// Facebook prompt failures come as a code; they are reported in the same "codeœname" form
        /// as Account's Facebook login errors.
        /// </summary>
        private void ProcessLoginCode(LoginResultCode code, Action OnError)
        {
            ErrorCode.ProcessError(new AccountError(((int)code).ToString() + "œ" + code.ToString()), OnError);
        }

        #endregion
    }
}
