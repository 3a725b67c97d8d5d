/*
 * Drives the player profile screen: it edits and saves the display name, shows the PlayFab ID, and
 * manages the Facebook link, unlink and switch-account flows. Every backend request goes out as an
 * EventManager event that carries success and failure delegates. Those callbacks hide the loading
 * overlay, turn the disabled button back on and raise a popup through ShowNotification. Switching
 * Facebook accounts runs as a chain: LoginWithOtherFB records the current Facebook ID, TryLoginFB
 * logs in, and OnLoginFBComplete asks for confirmation. A yes continues to LoadDataOnOtherAccount,
 * and a no continues to CancelLoginWithOtherAccount.
 */
using BusSimulator;
using BusSimulator.BackendController;
using BusSimulator.Backend;
using BusSimulator.Backend.Client;
using BusSimulator.Menu;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class ProfileMenu : MenuController
{

    public InputField PlayerNameInputField;
    public Button SetPlayerNameButton;
    public Button LinkFBButton;
    public Button UnlinkFBButton;
    public Button CloseButton;
    public Button ResetButton;
    public Button LoginWithOtherFBButton;
    public Text PlayfabIdText;

    /// <summary>
    /// The Facebook ID of the account that was active before a switch. LoginWithOtherFB sets it,
    /// and LoadDataOnOtherAccount compares it with the new account's ID to tell a real switch from
    /// logging back into the same account.
    /// </summary>
    private string lastfbid;

    // Use this for initialization
    void Awake()
    {
        // Button and event listeners are attached once for the component's lifetime. Only the
        // event listener is removed in OnDestroy, because the buttons are destroyed together with
        // this component.
        EventManager.AddListener<UIEvent.SetPlayerDataUI>(SetNameInputField);
        CloseButton.onClick.AddListener(CloseButtonOnClick);
        LinkFBButton.onClick.AddListener(LinkFBButtonOnClick);
        UnlinkFBButton.onClick.AddListener(UnlinkFBButtonOnClick);
        LoginWithOtherFBButton.onClick.AddListener(LoginWithOtherFBButtonOnClick);
    }

    private void OnEnable()
    {
        // Runs every time the menu becomes visible, so the name, the ID and the Facebook buttons
        // reflect any changes made while the menu was hidden.
        LoadPlayerName();
        SetFBButton();        
    }

    private void OnDestroy()
    {
        EventManager.RemoveListener<UIEvent.SetPlayerDataUI>(SetNameInputField);
    }

    private void SetNameInputField(UIEvent.SetPlayerDataUI e)
    {
        // Null and empty names are ignored, so a broadcast without a name leaves the text the
        // player already has in the field.
        if(e.Name != null && !e.Name.Equals(string.Empty))
        {
            PlayerNameInputField.text = e.Name;
        }
    }

    public void LoadPlayerName()
    {       
        PlayerNameInputField.text = AccountController.Instance.PlayerName;

        if(GameController.Instance.userAccountInfo != null)
        {
            // The ID label is shown only when account info exists and has a non-empty PlayFabId.
            // For example, an ID of "ABC" is displayed as "ID: ABC". In every other case the label
            // is hidden.
            if(GameController.Instance.userAccountInfo.PlayFabId != null && GameController.Instance.userAccountInfo.PlayFabId != string.Empty)
            {
                PlayfabIdText.gameObject.SetActive(true);
                PlayfabIdText.text = "ID: " + GameController.Instance.userAccountInfo.PlayFabId;
            }
            else
            {
                PlayfabIdText.gameObject.SetActive(false);
            }
        }
        else
        {
            PlayfabIdText.gameObject.SetActive(false);
        }
    }

    public void SetFBButton()
    {
        // Exactly one of the two states is shown. Connected shows unlink and switch-account; not
        // connected shows only link. The buttons are set interactable again because the unlink and
        // switch flows disable them while a request is in flight.
        if (AccountController.Instance.isConnectedWithFB())
        {
            LinkFBButton.gameObject.SetActive(false);
            UnlinkFBButton.gameObject.SetActive(true);
            LoginWithOtherFBButton.gameObject.SetActive(true);
            UnlinkFBButton.interactable = true;
            LoginWithOtherFBButton.interactable = true;
        }
        else
        {
            LinkFBButton.gameObject.SetActive(true);
            UnlinkFBButton.gameObject.SetActive(false);
            LoginWithOtherFBButton.gameObject.SetActive(false);
            LinkFBButton.interactable = true;
        }
    }

    public void SavePlayerName()
    {
        // Disabling the button stops a second save from starting while this one is pending. Every
        // callback below turns it back on.
        SetPlayerNameButton.interactable = false;
        var tempPlayerName = AccountController.Instance.PlayerName;
        EventManager.TriggerEvent(new UIEvent.ShowLoading("Save Your Display Name", LoadingMode.Plain, true));
        // The name sent is whatever is typed in the input field. On success, the account info is
        // fetched again so that GameController holds the server's copy of the display name.
        EventManager.TriggerEvent(new BackendEvent.SavePlayerName(PlayerNameInputField.text, delegate
        {
            EventManager.TriggerEvent(new BackendEvent.LoadUserInfo(delegate (UserAccountInfo result)
            {
                GameController.Instance.userAccountInfo = result;
                Debug.Log("save player name success");
                SetPlayerNameButton.interactable = true;
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                ShowNotification("profilemenu_savedisplayname_success", PopupMode.Notification);
            }, delegate
            {
                Debug.Log("save player name success but load profile info fail, set display name");
                // The save succeeded but the refetch failed, so only the cached DisplayName is
                // patched. The player still sees the success popup, since the name was stored.
                GameController.Instance.userAccountInfo.TitleInfo.DisplayName = PlayerNameInputField.text;
                SetPlayerNameButton.interactable = true;
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                ShowNotification("profilemenu_savedisplayname_success", PopupMode.Notification);
            }));
            
        }, delegate (PlayFabError error)
        {
            // Each failure code maps to its own message key. All three offer a retry that calls
            // SavePlayerName again with the field's current text.
            if(error.Error == PlayFabErrorCode.NameNotAvailable)
            {
                Debug.Log("save player name not available error");
                SetPlayerNameButton.interactable = true;
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                ShowNotification("profilemenu_savedisplayname_namenotavailable", PopupMode.Error, SavePlayerName, true);
            }
            else if(error.Error == PlayFabErrorCode.InvalidParams)
            {
                Debug.Log("save player name invalid params error");
                SetPlayerNameButton.interactable = true;
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                ShowNotification("profilemenu_savedisplayname_invalidparams", PopupMode.Error, SavePlayerName, true);
            }
            else
            {
                Debug.Log("save player name other error");
                SetPlayerNameButton.interactable = true;
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                ShowNotification("profilemenu_savedisplayname_error", PopupMode.Error, SavePlayerName, true);
            }
        }));       
    }

    private void LinkAccountDeviceBack()
    {
        // Links the device ID again. Both outcomes show a popup whose action restarts
        // LoginWithOtherFB; on success that popup is shown as a notification rather than an error.
        EventManager.TriggerEvent(new BackendEvent.LinkDeviceID(true, delegate
        {
            Debug.Log("Login pake fb lain gagal, link device id lagi sukses");
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            LoginWithOtherFBButton.interactable = true;
            ShowNotification("popup_loginwithotherfb_erroraccountempty", PopupMode.Notification, LoginWithOtherFB, true);
        }, delegate
        {
            Debug.Log("Login pake fb lain gagal, link device id lagi gagal");
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            LoginWithOtherFBButton.interactable = true;
            ShowNotification("popup_loginwithotherfb_errorlinkdeviceerror", PopupMode.Error, LoginWithOtherFB, true);
        }));
    }

    private void LoadDataOnOtherAccount()
    {
        // The steps run in order: fetch the Facebook profile, load player data, and only after the
        // load succeeds, link the device ID to the account now active.
        EventManager.TriggerEvent(new BackendEvent.FetchFBProfileEvent());
        EventManager.TriggerEvent(new BackendEvent.LoadPlayerData(delegate
        {
            EventManager.TriggerEvent(new BackendEvent.LinkDeviceID(true, delegate
            {                
                LoginWithOtherFBButton.interactable = true;
                // Broadcasting the new player data refreshes every listener, including this menu's
                // own SetNameInputField.
                EventManager.TriggerEvent(new UIEvent.SetPlayerDataUI(GameController.Instance.player, AccountController.Instance.PlayerName));
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

                // If the freshly loaded Facebook ID equals the one recorded before the login, the
                // player picked the same account, so a different message is shown.
                if (lastfbid == GameController.Instance.userAccountInfo.FacebookInfo.FacebookId)
                {                    
                    ShowNotification("popup_loginwithotherfb_sameaccount", PopupMode.Notification);
                }
                else
                {
                    ShowNotification("popup_loginwithotherfb_success", PopupMode.Notification);
                }
            }, delegate
            {
                LoginWithOtherFBButton.interactable = true;
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                ShowNotification("popup_loginwithotherfb_errorlinkdeviceerror", PopupMode.Error);
            }));
        }, delegate
        {
            LoginWithOtherFBButton.interactable = true;
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            ShowNotification("data_loadplayerdataerror", PopupMode.Error);
        }));
    }

    private void CancelLoginWithOtherAccount()
    {
        // The Facebook SDK session is logged out before the device-ID login, which returns the
        // player to the account they were using.
        FB.LogOut();
        EventManager.TriggerEvent(new UIEvent.ShowLoading("Login Back", LoadingMode.Plain, true));
        EventManager.TriggerEvent(new BackendEvent.DeviceIDLogin(false, false, delegate (Account.LoginResultCode result)
        {
            LoginWithOtherFBButton.interactable = true;
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));                
        }, delegate
        {
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            ShowNotification("profile_loginotherfb_errorloginback", PopupMode.Error);
        }));
    }

    private void OnLoginFBComplete()
    {       
        // The popup names the target account by its display name, and falls back to its PlayFab ID
        // when the display name is an empty string.
        string tempid = AccountController.Instance.LastLoginDataWithFBDisplayName != string.Empty ? AccountController.Instance.LastLoginDataWithFBDisplayName : AccountController.Instance.LastLoginDataWithFBPlayfabID;                
        string message = GameController.Instance.GetLanguage("Apa kamu yakin untuk berpindah ke akun ID") + " <color=orange>" + tempid + "</color> " 
            + GameController.Instance.GetLanguage("yang terhubung dengan akun FB") + " <color=yellow>" + AccountController.Instance.FBNameTemp + "</color>?";

        // The message is already translated piece by piece, with rich-text colour tags around the
        // ID and the Facebook name, so translateLanguage is false to prevent a second translation
        // pass.
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
        {
            mode = PopupMode.Notification,
            title = GameController.Instance.GetLanguage("profile_title"),
            message = message,
            translateLanguage = false,
            actions = new List<PopupAction>
                {                    
                    new PopupAction("popup_yes", delegate
                    {
                        LoadDataOnOtherAccount();                        
                    }, translateMessage: true),
                    new PopupAction("popup_no", delegate
                    {
                        CancelLoginWithOtherAccount();
                    }, translateMessage: true)
                }
        }));
    }

    private void TryLoginFB(Action OnComplete, Action OnError)
    {        
        // The login result code is ignored: any success invokes OnComplete and any failure invokes
        // OnError.
        EventManager.TriggerEvent(new BackendEvent.FacebookLogin(true, false, false, false, false, delegate (Account.LoginResultCode result)
        {
            OnComplete.Invoke();            
        },
        delegate
        {            
            OnError.Invoke();
        }));
    }

    public void LoginWithOtherFB()
    {
        EventManager.TriggerEvent(new UIEvent.ShowLoading("Login FB", LoadingMode.Plain, true));
        LoginWithOtherFBButton.interactable = false;

        // Captured before the login replaces the account info. This line expects userAccountInfo
        // and its FacebookInfo to be non-null.
        lastfbid = GameController.Instance.userAccountInfo.FacebookInfo.FacebookId;

        TryLoginFB(OnLoginFBComplete, delegate
        {
            // gagal login fb
            LoginWithOtherFBButton.interactable = true;
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            ShowNotification("popup_loginwithotherfb_erroraccountempty", PopupMode.Error);
        });               
    }

    public void UnlinkFB()
    {
        UnlinkFBButton.interactable = false;
        EventManager.TriggerEvent(new UIEvent.ShowLoading("Unlink FB", LoadingMode.Plain, true));
        EventManager.TriggerEvent(new BackendEvent.UnlinkFacebookAccount(delegate ()
        {
            Debug.Log("unlink fb account success");
            // Runs after the unlink so the buttons follow AccountController's updated connection
            // state. The cached Facebook user info is then cleared and the profile picture
            // refreshed.
            SetFBButton();
            AccountController.Instance.FacebookUserInfo = null;
            EventManager.TriggerEvent( new UIEvent.SetProfilePictureFromFB());
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
        }, delegate()
        {
            Debug.Log("unlink fb account error");
            // The failure path also refreshes the buttons, which turns the unlink button back on
            // if the account is still connected.
            SetFBButton();
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            ShowNotification("popup_unlinkfb_error", PopupMode.Error);
        }));
    }

    private void ShowNotification(string Message, PopupMode PopupMode, Action action = null, bool retry = false)
    {
        // Builds one of three button layouts. With no action, a single "yes" button does nothing.
        // With an action and no retry, "yes" runs the action. With an action and retry, "try
        // again" runs the action and "cancel" does nothing.
        PopupParam popupParam = new PopupParam()
        {
            mode = PopupMode,
            title = "popuptitle_profilemenu",
            message = Message,
            actions = (action == null) ? new List<PopupAction>
                    {
                        new PopupAction("popup_yes", null, false, false, translateMessage: true),
                    } : (retry == false) ? new List<PopupAction>
                    {
                        new PopupAction("popup_yes", action, false, false, translateMessage: true),
                    } :  new List<PopupAction>
                    {
                        new PopupAction("popup_tryagain", action, false, false, translateMessage: true),
                        new PopupAction("popup_cancel", null, false, false, translateMessage: true)
                    }
        };

        EventManager.TriggerEvent(new UIEvent.ShowPopup(popupParam));
    }
        
    public void OpenPrivacyPolicy()
    {        
        // Looks up the external link registered under "PrivacyPolicy" and opens its browser URL
        // with Application.OpenURL.
        Application.OpenURL(Database.GetExternalLink("PrivacyPolicy").BrowserLink);
    }

    private void CloseButtonOnClick()
    {
        Finish();
    }
    
    private void UnlinkFBButtonOnClick()
    {
        UnlinkFB();
    }

    private void LoginWithOtherFBButtonOnClick()
    {
        LoginWithOtherFB();
    }

    private void LinkFBButtonOnClick()
    {
        Holder.Goto("LinkFBMenu");
    }

    public override void Show()
    {
        // The back navigator is set up before activation, so it is already in place when OnEnable
        // refreshes the screen.
        Holder.SetupNavigator(MenusHolder.NavigatorType.Back);
        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }
}
