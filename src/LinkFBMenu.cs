/*
 * Drives linking a Facebook account to the player's backend account. On enable it logs out of
 * Facebook, reloads user info and calls CheckState, which tries a Facebook login. If that login
 * succeeds, it logs back in by device ID and shows a dialogue with two options. If it fails,
 * Facebook is linked straight to the current account. Option A asks the backend to drop the
 * current player if it has no Facebook link, then logs into PlayFab with Facebook, links the
 * device ID and reloads player data, while option B logs out and links Facebook to the current
 * account; results and errors end in DialogueEnd, which shows a popup, refreshes profile UI and
 * calls Finish.
 */
using PlayFab.ClientModels;
using BusSimulator.Menu;

using UnityEngine;
using UnityEngine.UI;

public class LinkFBMenu : MenuController
{
    /// <summary>
    /// Its LinkFBButton is disabled while this menu runs, and DialogueEnd later calls SetFBButton
    /// on it.
    /// </summary>
    public ProfileMenu ProfileMenu;

    [SerializeField] Button LinkNewFBButton, LinkOtherFBAccountButton, CancelButton;

    public Text FBnameText;

    private void Awake()
    {
        LinkNewFBButton.onClick.AddListener(LinkNewFBButtonOnClick);
        LinkOtherFBAccountButton.onClick.AddListener(LinkOtherFBAccountButtonOnClick);
        CancelButton.onClick.AddListener(CancelButtonOnClick);
    }

    void OnEnable()
    {
        ProfileMenu.LinkFBButton.interactable = false;
        // Hides every child, and so the option dialogue, until CheckState decides which path to
        // take.
        EnableDialogue(false);
        EventManager.TriggerEvent(new UIEvent.ShowLoading("Checking FB Data", LoadingMode.Plain));

        //first disconnect fb
        BusSimulator.BackendController.AccountController.Instance.FacebookLogout(false);

        //check whether any user is connected to facebook or not   
        EventManager.TriggerEvent(new BackendEvent.LoadUserInfo((result) =>
        {
            // User info is stored before CheckState so that the later steps and the UI refresh see
            // the reloaded account.
            GameController.Instance.userAccountInfo = result;
            CheckState();
            // The option buttons are made interactable only after user info loads, because each
            // option disables its own button while its request chain runs.
            LinkNewFBButton.interactable = true;
            LinkOtherFBAccountButton.interactable = true;
        }, () =>
        {
            // The failure is reported through ErrorCode first, and the popup that follows offers a
            // retry.
            BusSimulator.BackendController.ErrorCode.ProcessError(new AccountError(BusSimulator.Backend.Client.DataField.DataOperationStatusCode.GetPlayerDataError.ToString()));
            DialogueEnd("warning_linkfbmenu_checkdata_error", PopupMode.Error, true);
        }));
    }

    void RetryLink()
    {
        // Retry only activates the object. If it is inactive at that point, OnEnable runs again
        // and restarts the whole check from the Facebook logout.
        gameObject.SetActive(true);
    }

    void DialogueEnd(string PopupMessage, PopupMode PopupMode, bool retry = false)
    {
        Debug.Log("End");
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));        
        PopupParam param = new PopupParam();

        param.mode = PopupMode;
        param.title = "popuptitle_fbmenu";
        param.message = PopupMessage;

        // Without retry the popup has a single acknowledge button; with retry it offers "try
        // again", which calls RetryLink, and cancel.
        if (!retry)
        {
            param.actions = new System.Collections.Generic.List<PopupAction>()
            {
                new PopupAction("popup_yes")
            };
        }
        else
        {
            param.actions = new System.Collections.Generic.List<PopupAction>()
            {
                new PopupAction("popup_tryagain", RetryLink),
                new PopupAction("popup_cancel")
            };
        }

        EventManager.TriggerEvent(new UIEvent.ShowPopup(param));
        // The profile's Facebook button and the player data header are refreshed after every
        // outcome, since a link attempt may have changed the account.
        ProfileMenu.SetFBButton();

        EventManager.TriggerEvent(new UIEvent.SetPlayerDataUI(GameController.Instance.player, BusSimulator.BackendController.AccountController.Instance.PlayerName));

        // Finish runs after the popup and UI refresh events have been triggered.
        Finish();
    }

    void LoginWithDeviceID(System.Action OnComplete)
    {
        // A failed device-ID login ends in a retryable error popup, and OnComplete is not called.
        EventManager.TriggerEvent(new BackendEvent.DeviceIDLogin(false, false, result =>
          {
                  OnComplete?.Invoke();
          }, () =>
          {
              Debug.Log("login device id gagal");
              DialogueEnd("warning_logindeviceid_error", PopupMode.Error, true);
          }));
    }

    private void EnableDialogue(bool enable, string fbName = null)
    {
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

        if (fbName != null)
        {
            FBnameText.text = fbName;
        }

        // Only direct children are toggled, so this object stays active and its callbacks keep
        // running while the dialogue is hidden.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(enable);
        }
    }

    void LinkFB(bool Login, bool LoadFBProfile, bool forceLink, bool LoadData, System.Action OnComplete = null, System.Action OnError = null)
    {

        // The flags are passed in the same order to LinkFacebookAccount; OnComplete and OnError
        // are optional and skipped when null.
        EventManager.TriggerEvent(new BackendEvent.LinkFacebookAccount(Login, LoadFBProfile, forceLink,LoadData, () =>
        {
            Debug.Log("link fb account success");
            OnComplete?.Invoke();
        }, () =>
        {
            Debug.Log("link fb account error");
            OnError?.Invoke();
        }));


    }

    public void LinkNewFBAccount()
    {
        Debug.Log("A");
        EventManager.TriggerEvent(new UIEvent.ShowLoading("Option A Loading", LoadingMode.Plain));
        LinkNewFBButton.interactable = false;

        string deviceID = BusSimulator.BackendController.AccountController.Instance.CustomDeviceID == string.Empty ? DeviceInfo.GetDeviceId() :
            BusSimulator.BackendController.AccountController.Instance.CustomDeviceID;

        EventManager.TriggerEvent(new BackendEvent.CheckCurrentPlayerNoFBThenDelete(new System.Action<bool>((result) => 
        {
            // A true result is logged as a deletion and the Facebook chain continues. False means
            // the player already has Facebook linked, and it ends in an error popup without retry.
            if(result)
            {
                Debug.Log("Player deleted");
                // The steps run strictly in order: Facebook login, then device-ID link, then
                // player data load. Each one starts only from the previous one's success callback,
                // and any failure re-enables the button and offers a retry.
                EventManager.TriggerEvent(new BackendEvent.LoginPlayfabWithFacebook(false, true, true, () =>
                {
                    Debug.Log("Login playfab with facebook success");

                    EventManager.TriggerEvent(new BackendEvent.LinkDeviceID(true, () =>
                    {
                        EventManager.TriggerEvent(new BackendEvent.LoadPlayerData(() =>
                        {
                            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                            Debug.Log("option a sukses");
                            LinkNewFBButton.interactable = true;
                            DialogueEnd("popup_linkfb_sukses", PopupMode.Notification);
                            // The player name is reloaded only after all three steps succeed.
                            ProfileMenu.LoadPlayerName();
                        }, () =>
                        {
                            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                            LinkNewFBButton.interactable = true;
                            DialogueEnd("warning_linkfb_error", PopupMode.Error, true);
                        }));
                    }, () =>
                    {
                        Debug.Log("option a gagal link this device id");
                        LinkNewFBButton.interactable = true;
                        DialogueEnd("warning_linkfb_error", PopupMode.Error, true);
                    }));


                }, () =>
                {
                    Debug.Log("option a gagal login with facebook");
                    LinkNewFBButton.interactable = true;
                    DialogueEnd("warning_linkfb_error", PopupMode.Error, true);
                }));

            }
            else
            {
                Debug.LogError("Player already had fb account connected and won't be deleted");
                DialogueEnd("warning_linkfb_error", PopupMode.Error);
            }
        }), new System.Action(()=>
        {
            Debug.Log("option a gagal hapus user");
            LinkNewFBButton.interactable = true;
            DialogueEnd("warning_linkfb_error", PopupMode.Error, true);
        })));
    }

    public void LinkOtherFBAccount()
    {
        Debug.Log("B");
        LinkOtherFBAccountButton.interactable = false;

        // Facebook is logged out first so that LinkFB can run with Login true and load the
        // Facebook profile, without forcing the link and without loading data.
        BusSimulator.BackendController.AccountController.Instance.FacebookLogout(true);

        LinkFB(true, true, false, false,
            () =>
                { EventManager.TriggerEvent(new BackendEvent.LoadUserInfo((resultInfo) =>
                    {                  
                        GameController.Instance.userAccountInfo = resultInfo;
                        Debug.Log("link fb berhasil dan load user info sukses");

                        LinkOtherFBAccountButton.interactable = true;
                        DialogueEnd("popup_linkfb_sukses", PopupMode.Notification);
                        ProfileMenu.LoadPlayerName();

                    }, () =>
                        {
                            Debug.Log("link fb berhasil tapi load user info gagal");
                            LinkOtherFBAccountButton.interactable = true;
                            // A failed user-info reload after a successful link uses notification
                            // mode, still with a retry button.
                            DialogueEnd("warning_linkfb_error", PopupMode.Notification, true);
                        })); }
            , () =>
            {
                Debug.Log("option b gagal link");
                LinkOtherFBAccountButton.interactable = true;
                DialogueEnd("warning_linkfb_error", PopupMode.Error,true);
                // The name is reloaded even on failure, unlike on option A's error paths.
                ProfileMenu.LoadPlayerName();
            });
    }

    void CheckState()
    {
        EventManager.TriggerEvent(new BackendEvent.FacebookLogin(true, false, false, false, false, result =>
            {
                //if player had account and connected to facebook
                LoginWithDeviceID(() =>
                    {
                        // The device-ID login restores the player's own account before the
                        // dialogue shows the Facebook name kept in FBNameTemp.
                        EnableDialogue(true, BusSimulator.BackendController.AccountController.Instance.FBNameTemp);
                        ProfileMenu.LoadPlayerName();
                    });
            }, () =>
            {
                Debug.Log("link fb ke akun ...");
                // Login is requested only when Facebook is not already logged in, so an existing
                // session is reused for the link.
                LinkFB(!BusSimulator.BackendController.AccountController.Instance.isFacebookLoggedIn(), true, false, false, () =>
                    {
                        EventManager.TriggerEvent(new BackendEvent.LoadUserInfo((resultInfo) =>
                        {
                            GameController.Instance.userAccountInfo = resultInfo;
                            Debug.Log("link fb berhasil dan load user info sukses");
                            DialogueEnd("popup_linkfb_sukses", PopupMode.Notification);
                        }, () =>
                        {
                            Debug.Log("link fb berhasil tapi load user info gagal");
                            DialogueEnd("warning_checkstate_error", PopupMode.Error, true);
                        }));
                    }, () =>
                    {
                        Debug.Log("link fb gagal");
                        DialogueEnd("warning_checkstate_error", PopupMode.Error, true);
                    });
            }));
    }

    #region Menu Controller

    public override void Show()
    {
        Holder.SetupNavigator(MenusHolder.NavigatorType.Back);

        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }
    #endregion

    #region Listeners
    void LinkNewFBButtonOnClick()
    {
        LinkNewFBAccount();
    }

    void LinkOtherFBAccountButtonOnClick()
    {
        LinkOtherFBAccount();
    }

    void CancelButtonOnClick()
    {
        // Cancel calls Finish directly, with no popup and no UI refresh.
        Finish();
    }
    #endregion
}
