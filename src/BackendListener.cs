/*
 * Connects the game's event bus to the account and data backend. Awake subscribes handlers for
 * account, purchase, multiplayer and shop events. Each handler mostly forwards the event's fields
 * and callbacks to AccountController or its DataController. Most calls go through
 * AccountController.GameStatusControl, which takes two actions: the first makes the backend call,
 * and the second reports failure through the event's own error path. The fuel-out handler runs a
 * Tapdaq rewarded-ad flow instead. It parks the event's callbacks in two shared fields that the ad
 * callbacks later invoke, and it can fall back to an interstitial or a retry popup.
 */
using System;
using Fabric.Answers;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using static BusSimulator.Backend.Client.Account;
using BusSimulator.BackendController;
using Tapdaq;

public class BackendListener : MonoBehaviour {

    /// <summary>
    /// Must be assigned before any subscribed event is raised, because every handler dereferences
    /// it or its DataController without a null check.
    /// </summary>
    public AccountController AccountController;

    /// <summary>
    /// Registers account, purchase, multiplayer and shop handlers once when Unity wakes the
    /// component. The in-session gameplay handlers are registered separately by
    /// AddGameplayEventListener, so they only respond while that subscription is active.
    /// </summary>
    void Awake() {
        // Account
        EventManager.AddListener<BackendEvent.LoadTitleData>(LoadTitleData);
        EventManager.AddListener<BackendEvent.DeviceIDLogin>(DeviceIDLogin);
        EventManager.AddListener<BackendEvent.FacebookLogin>(FacebookLogin);
        EventManager.AddListener<BackendEvent.LoginPlayfabWithFacebook>(LoginPlayfabWithFacebook);
        EventManager.AddListener<BackendEvent.LinkFacebookAccount> (LinkFacebookAccount);
        EventManager.AddListener<BackendEvent.UnlinkFacebookAccount> (UnlinkFacebookAccount);
        EventManager.AddListener<BackendEvent.LinkDeviceID>(LinkDeviceID);
        EventManager.AddListener<BackendEvent.UnlinkDeviceID>(UnlinkDeviceID);
        EventManager.AddListener<BackendEvent.SavePlayerData> (SavePlayerData);
        EventManager.AddListener<BackendEvent.LoadPlayerData> (LoadPlayerData);
        EventManager.AddListener<BackendEvent.SaveFacebookData> (SaveFacebookData);
        EventManager.AddListener<BackendEvent.DeleteFacebookData> (DeleteFacebookData);
        EventManager.AddListener<BackendEvent.LoadUserInfo> (LoadUserInfo);
        EventManager.AddListener<BackendEvent.SavePlayerName> (SavePlayerName);
        EventManager.AddListener<BackendEvent.LoadCurrency> (LoadCurrency);
        EventManager.AddListener<BackendEvent.CheckAvailableSideJobs> (CheckAvailableSideJobs);
        EventManager.AddListener<BackendEvent.RewardProcess> (RewardProcess);
        // The DeleteThisUser event is routed to the handler named DeleteThisUsers.
        EventManager.AddListener<BackendEvent.DeleteThisUser>(DeleteThisUsers);
        EventManager.AddListener<BackendEvent.CheckCurrentPlayerNoFBThenDelete> (CheckCurrentPlayerNoFBThenDelete);
        EventManager.AddListener<BackendEvent.ResetCurrency> (ResetCurrency);
        EventManager.AddListener<BackendEvent.GetLeaderboard> (GetLeaderboard);
        EventManager.AddListener<BackendEvent.FetchFBProfileEvent> (FetchFBProfile);
        EventManager.AddListener<BackendEvent.OnPurchasedAccessoryFetch> (FetchPurchasedAccessories);

        //Gameplay
        EventManager.AddListener<BackendEvent.PlayCareer> (PlayCareer);
        EventManager.AddListener<BackendEvent.GetCareerToken>(GetCareerToken);
        EventManager.AddListener<BackendEvent.GetAvailableStamina> (GetAvailableStamina);
        EventManager.AddListener<BackendEvent.StaminaBonusReward> (StaminaBonusReward);
        EventManager.AddListener<GameplayEvent.CustomLivery> (CustomLivery);
        EventManager.AddListener<GameplayEvent.CustomHorn> (CustomHorn);
        EventManager.AddListener<GameplayEvent.BusAccessoriesPurchase>(PurchaseBusAccessories);

        EventManager.AddListener<GameplayEvent.PlayMultiplayerConvoy> (PlayMultiplayerConvoy);
        EventManager.AddListener<GameplayEvent.PlayMultiplayerLodger> (PlayMultiplayerLodger);

        // Shop
        AddShopEventListener();
    }

	/// <summary>
	/// Subscribes the in-session handlers for crane, repair, fuel, fare, toll and the empty-fuel
	/// money exchange. RemoveGameplayEventListener unsubscribes the same nine events, so any
	/// handler added here must also be removed there to keep the two lists matched.
	/// </summary>
	public void AddGameplayEventListener() {
        // Gameplay
        EventManager.AddListener<GameplayEvent.CraneService> (CraneService);
        EventManager.AddListener<GameplayEvent.RepairBus> (RepairBus);
        EventManager.AddListener<GameplayEvent.FuelRunOut> (FuelRunOut);
        EventManager.AddListener<GameplayEvent.BuyFuel> (BuyFuel);
        EventManager.AddListener<BackendEvent.GetUserFuel> (GetUserFuel);
        EventManager.AddListener<BackendEvent.ResetUserFuel> (ResetUserFuel);
        EventManager.AddListener<GameplayEvent.FarePayment> (FarePayment);
        EventManager.AddListener<GameplayEvent.TollPayment> (TollPayment);
        EventManager.AddListener<GameplayEvent.MoneyExchangeEmptyFuel> (OnMoneyExchangeEmptyFuel);
	}
	/// <summary>
	/// Mirror of AddGameplayEventListener. After this runs, the nine gameplay events no longer
	/// reach this component.
	/// </summary>
	public void RemoveGameplayEventListener() {
		// Gameplay
		EventManager.RemoveListener<GameplayEvent.CraneService>(CraneService);
		EventManager.RemoveListener<GameplayEvent.RepairBus>(RepairBus);
		EventManager.RemoveListener<GameplayEvent.FuelRunOut> (FuelRunOut);
		EventManager.RemoveListener<GameplayEvent.BuyFuel> (BuyFuel);
		EventManager.RemoveListener<BackendEvent.GetUserFuel>(GetUserFuel);
		EventManager.RemoveListener<BackendEvent.ResetUserFuel>(ResetUserFuel);
		EventManager.RemoveListener<GameplayEvent.FarePayment> (FarePayment);
		EventManager.RemoveListener<GameplayEvent.TollPayment> (TollPayment);
		EventManager.RemoveListener<GameplayEvent.MoneyExchangeEmptyFuel> (OnMoneyExchangeEmptyFuel);
	}

    /// <summary>
    /// Called only from Awake, so the four shop handlers are subscribed for as long as the Awake
    /// subscriptions are.
    /// </summary>
    private void AddShopEventListener() {
        // Shop
        EventManager.AddListener<BackendEvent.LoadStoreItems>(LoadStoreItems);
        EventManager.AddListener<BackendEvent.LoadCatalogItems>(LoadCatalogItems);
        EventManager.AddListener<BackendEvent.PurchaseItem>(PurchaseItem);
        EventManager.AddListener<BackendEvent.SetPlayerBus>(SetPlayerBus);
    }

    /// <summary>
    /// Typical handler shape: the first lambda forwards keys and callbacks to the data controller,
    /// and the rejection lambda calls OnError directly. OnError is not null-checked, so senders of
    /// this event must always supply it.
    /// </summary>
    private void LoadTitleData (BackendEvent.LoadTitleData e) {
        AccountController.GameStatusControl(() => {
            AccountController.DataController.LoadTitleData(e.Keys, e.OnComplete, e.OnError);
        }, () => {
            e.OnError();
        });
    }

    /// <summary>
    /// Unlike the other login handlers, this one is not wrapped in GameStatusControl. The device
    /// login runs unconditionally, with success and failure coming only from AccountController.
    /// </summary>
    private void DeviceIDLogin (BackendEvent.DeviceIDLogin e) {
        AccountController.LoginAndLoadDataWithDeviceID(e.CreateAccount, e.LoadData, e.OnComplete, e.OnError);
    }

    private void FacebookLogin (BackendEvent.FacebookLogin e) {
        AccountController.GameStatusControl(() => {
            AccountController.LoginAndLoadDataWithFacebook(e.LoadTempName, e.CreateAccount, e.LoadFBProfile, e.LinkDeviceID, e.LoadData, e.OnComplete, e.OnError);
        }, () => {
            e.OnError();
        });
    }

    /// <summary>
    /// Fire-and-forget: the event carries no callbacks, and the call is made without the
    /// GameStatusControl gate.
    /// </summary>
    private void FetchFBProfile (BackendEvent.FetchFBProfileEvent e) {
        AccountController.FetchFBProfile ();
    }

    private void LoginPlayfabWithFacebook (BackendEvent.LoginPlayfabWithFacebook e) {
        AccountController.GameStatusControl(() => {
            AccountController.LoginPlayfabWithFacebook(e.CreateAccount, e.LoadFBProfile, e.LoadData, e.OnComplete, e.OnError);
        }, () => {
            e.OnError();
        });
    }

    private void LinkFacebookAccount (BackendEvent.LinkFacebookAccount e) {
        AccountController.GameStatusControl(() => {
            // The completion callback is wrapped so that a "ConnectFB" Answers event is logged
            // before the sender's OnComplete runs. The failure callback is passed through
            // untouched, so failed links are not logged.
            AccountController.FacebookLink(e.Login, e.LoadFBProfile, e.ForceLink, e.LoadData, () => {
                Answers.LogCustom("ConnectFB");
                e.OnComplete();
            }, e.OnError);
        }, () => {
            e.OnError();
        });
    }

    private void LinkDeviceID (BackendEvent.LinkDeviceID e) {
        AccountController.GameStatusControl(() => {
            AccountController.LinkDeviceID(e.ForceLink, e.OnComplete, e.OnError);
        }, () => {
            e.OnError();
        });
    }

    private void UnlinkDeviceID (BackendEvent.UnlinkDeviceID e) {
        AccountController.GameStatusControl(() => {
            AccountController.UnlinkDeviceID(e.OnComplete, e.OnError);
        }, () => {
            e.OnError();
        });
    }

    private void UnlinkFacebookAccount (BackendEvent.UnlinkFacebookAccount e) {
        AccountController.GameStatusControl(() => {
            // After the backend unlink succeeds, the Facebook session is logged out (passing true)
            // before OnComplete is called. Listeners therefore observe the logged-out state when
            // they are notified.
            AccountController.UnlinkFacebookAccount(() => {
                AccountController.FacebookLogout(true);
                e.OnComplete();
            }, e.OnError);
        }, () => {
            e.OnError();
        });
    }

    private void SavePlayerData (BackendEvent.SavePlayerData e) {
        AccountController.GameStatusControl(() => {
            AccountController.DataController.SavePlayerData(e.PlayerData, e.OnComplete, e.OnError);
        }, () => {
            e.OnError();
        });
    }

    private void LoadUserInfo (BackendEvent.LoadUserInfo e) {
        AccountController.GameStatusControl(() => {
            AccountController.DataController.GetUserAccountInfo((userInfo) => {
                // The display name from TitleInfo is written to player prefs before OnComplete
                // runs, so the local copy is already updated when listeners read it.
                GameController.Instance.player.SaveToPlayerPref(userInfo.TitleInfo.DisplayName);
                e.OnComplete(userInfo);
            }, e.OnError);
        }, () => {
            e.OnError();
        });
    }

    private void LoadPlayerData (BackendEvent.LoadPlayerData e) {
        AccountController.GameStatusControl(() => {
            // Reloads every player-data section for an existing account, passing false as the
            // first argument. The same call is reused by GetAvailableStamina.
            AccountController.DataController.GetAllPlayerData (false, e.OnComplete, e.OnError, LoginResultCode.ExistingAccount);
        }, () => {
            e.OnError();
        });
    }

    /// <summary>
    /// The two fields below are shared state for the fuel-ad flow. FuelRunOut overwrites them on
    /// every call, and the ad callbacks and the retry popup invoke whatever they hold at that
    /// moment, so only one fuel-ad flow can be tracked at a time.
    /// </summary>
    private System.Action tmpOnComplete;
    private System.Action tmpOnError;

    private void SaveFacebookData (BackendEvent.SaveFacebookData e) {
        AccountController.GameStatusControl (() => {
            Debug.LogError("Save facebook data");
            AccountController.SaveFacebookData(e.OnComplete, e.OnError);
        }, () => {
            // This event's OnError is optional; the null check lets senders omit it.
            if(e.OnError != null) {
                e.OnError();
            }
        });
    }

    private void DeleteFacebookData (BackendEvent.DeleteFacebookData e) {
        AccountController.GameStatusControl (() => {
            Debug.LogError("Delete facebook data");
            AccountController.DeleteFacebookData (e.OnComplete, e.OnError);
        }, () => {
            if (e.OnError != null) {
                e.OnError ();
            }
        });
    }

    /// <summary>
    /// Both callbacks are optional. On backend success, the new name is also stored in player prefs
    /// before OnComplete runs.
    /// </summary>
    private void SavePlayerName (BackendEvent.SavePlayerName e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.SavePlayerName (e.Name, () => {
                GameController.Instance.player.SaveToPlayerPref (e.Name);
                if (e.OnComplete != null)
                {
                    e.OnComplete();
                }
            }, (error) => {
                // Backend failures forward their error object. The gate-rejection path below
                // passes null instead, so OnError handlers must accept a null error.
                if (e.OnError != null)
                {
                    e.OnError(error);
                }
            });
        }, () => {
            if (e.OnError != null)
            {
                e.OnError (null);
            }
        });
    }

    private void LoadCurrency (BackendEvent.LoadCurrency e) {
        AccountController.GameStatusControl(() => {
            AccountController.DataController.GetCurrency(result => {
                // The currency result is read positionally, so it must hold at least two entries.
                // For example, a result of {500, 20} stores 500 and 20 into player prefs in that
                // order, and then the same array is handed to OnSuccess.
                GameController.Instance.player.SaveToPlayerPref(result[0], result[1]);
                e.OnSuccess(result);
            }, e.OnError);
        }, () => {
            e.OnError();
        });
    }

    /// <summary>
    /// OnError is optional here and guarded on the rejection path. The backend path passes it
    /// through as-is.
    /// </summary>
    private void CheckAvailableSideJobs (BackendEvent.CheckAvailableSideJobs e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.CheckAvailableSideJobs (e.OnComplete, e.OnError);
        }, () => {
            if (e.OnError != null) {
                e.OnError ();
            }
        });
    }

    /// <summary>
    /// Starts a career run through the data controller. The log line marks that the event reached
    /// this listener.
    /// </summary>
    private void PlayCareer (BackendEvent.PlayCareer e) {
        Debug.Log ("backendlisstener: PlayCareer");
        AccountController.GameStatusControl (() => {
            AccountController.DataController.PlayCareer (e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

    private void GetCareerToken (BackendEvent.GetCareerToken e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.GetCareerToken (e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

    private void GetAvailableStamina (BackendEvent.GetAvailableStamina e) {
        AccountController.GameStatusControl (() => {
            // Stamina is refreshed by reloading all player data rather than by a dedicated call.
            // OnComplete receives no data, so listeners must read the refreshed values elsewhere.
            AccountController.DataController.GetAllPlayerData (false, () => {
                if (e.OnComplete != null) {
                    e.OnComplete ();
                }
            }, e.OnError, LoginResultCode.ExistingAccount);
        }, () => {
            if (e.OnError != null) {
                e.OnError ();
            }
        });
    }

    private void RewardProcess (BackendEvent.RewardProcess e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.RewardProcess (e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

    private void StaminaBonusReward (BackendEvent.StaminaBonusReward e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.StaminaBonusReward (e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

    /// <summary>
    /// Passes the fuel id, current and requested fuel amounts, and the useMoney flag unchanged to
    /// the data controller. Any validation of the amounts happens there.
    /// </summary>
    private void BuyFuel (GameplayEvent.BuyFuel e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.BuyFuel(e.fuelId, e.currentFuelAmount, e.fuelAmount, e.useMoney, e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

    private void GetUserFuel (BackendEvent.GetUserFuel e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.GetUserFuel (e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

    private void ResetUserFuel(BackendEvent.ResetUserFuel e) {
        AccountController.GameStatusControl(() => {
            AccountController.DataController.ResetUserFuel(e.OnComplete, e.OnError);
        }, () => {
            e.OnError();
        });
    }

    private void DeleteThisUsers (BackendEvent.DeleteThisUser e) {
        AccountController.GameStatusControl (() => {
            AccountController.DeleteThisUser (e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

    private void CheckCurrentPlayerNoFBThenDelete (BackendEvent.CheckCurrentPlayerNoFBThenDelete e) {
        AccountController.GameStatusControl (() => {
            AccountController.CheckCurrentPlayerNoFBThenDelete (e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

    /// <summary>
    /// Transaction-style handler: a true backend result maps to Success and false maps to
    /// OutOfMoney, after logging a "CustomLivery" Answers event. Backend errors go to e.OnError,
    /// but a gate rejection reports TransactionResult.Error through OnComplete, so listeners see
    /// failures on both callbacks.
    /// </summary>
    private void CustomLivery (GameplayEvent.CustomLivery e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.CustomLivery (result => {
                Answers.LogCustom("CustomLivery");
                e.OnComplete (result ? TransactionResult.Success : TransactionResult.OutOfMoney);
            }, e.OnError);
        }, () => {
            e.OnComplete (TransactionResult.Error);
        });
    }

    /// <summary>
    /// Same mapping as CustomLivery, with "CustomHorn" logged on every backend result, including
    /// OutOfMoney.
    /// </summary>
    private void CustomHorn (GameplayEvent.CustomHorn e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.CustomHorn (result => {
                Answers.LogCustom("CustomHorn");
                e.OnComplete (result ? TransactionResult.Success : TransactionResult.OutOfMoney);
            }, e.OnError);
        }, () => {
            e.OnComplete (TransactionResult.Error);
        });
    }

    /// <summary>
    /// The remaining transaction handlers use the same true/false-to-Success/OutOfMoney mapping
    /// without analytics. A gate rejection returns TransactionResult.Error through OnComplete.
    /// </summary>
    private void CraneService (GameplayEvent.CraneService e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.CraneService (result => {
                e.OnComplete (result ? TransactionResult.Success : TransactionResult.OutOfMoney);
            }, e.OnError);
        }, () => {
            e.OnComplete (TransactionResult.Error);
        });
    }

    private void PlayMultiplayerConvoy (GameplayEvent.PlayMultiplayerConvoy e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.PlayMultiplayerConvoy (result => {
                e.OnComplete (result ? TransactionResult.Success : TransactionResult.OutOfMoney);
            }, e.OnError);
        }, () => {
            e.OnComplete (TransactionResult.Error);
        });
    }

    private void PlayMultiplayerLodger (GameplayEvent.PlayMultiplayerLodger e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.PlayMultiplayerLodger (result => {
                e.OnComplete (result ? TransactionResult.Success : TransactionResult.OutOfMoney);
            }, e.OnError);
        }, () => {
            e.OnComplete (TransactionResult.Error);
        });
    }

    private void RepairBus (GameplayEvent.RepairBus e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.RepairBus (result => {
                e.OnComplete (result ? TransactionResult.Success : TransactionResult.OutOfMoney);
            }, e.OnError);
        }, () => {
            e.OnComplete (TransactionResult.Error);
        });
    }

    /// <summary>
    /// Rewards the player for running out of fuel by showing a rewarded ad. Success and failure
    /// arrive later through the Tapdaq delegates below rather than from this method.
    /// </summary>
    private void FuelRunOut (GameplayEvent.FuelRunOut e) {

        AccountController.GameStatusControl (() => {
			// The callbacks are stored first so that the asynchronous ad handlers and the retry
			// popup can reach them after this method returns.
			tmpOnComplete = e.OnComplete;
			tmpOnError = e.OnError;
			// In the editor, the ad flow is skipped and completion is granted immediately.
			if (Application.isEditor){
				e.OnComplete ();
			} else {
				// Each handler is removed before being added, so repeated FuelRunOut events (for
				// example from the Retry button) leave one subscription per handler rather than
				// stacking duplicates.
				TapdaqController.AdAvailable -= Fuel_LoadAdSuccess;
				TapdaqController.AdAvailable += Fuel_LoadAdSuccess;
				TapdaqController.AdNotAvailable -= Fuel_LoadAdFailed;
				TapdaqController.AdNotAvailable += Fuel_LoadAdFailed;
				TapdaqController.AdDidDisplay -= Fuel_AdDidDisplay;
				TapdaqController.AdDidDisplay += Fuel_AdDidDisplay;
				TapdaqController.OnRewarded -= Fuel_VideoRewarded;
				TapdaqController.OnRewarded += Fuel_VideoRewarded;
				TapdaqController.OnError -= Fuel_OnError;
				TapdaqController.OnError += Fuel_OnError;
				// If a rewarded video is already cached, it is shown now. Otherwise a load is
				// requested, and the AdAvailable or AdNotAvailable delegates continue the flow.
				if (TapdaqController.IsRewardedVideoReady()){
					TapdaqController.ShowAd (Tapdaq.TDAdType.TDAdTypeRewardedVideo);
				} else {
					TapdaqController.LoadAd (Tapdaq.TDAdType.TDAdTypeRewardedVideo);
				}
			}
        }, () => {
            e.OnError ();
        });
    }

	/// <summary>
	/// Unsubscribes itself before showing, so a later availability notification does not show a
	/// second ad. It shows the type carried by the event, which is the interstitial when the
	/// fallback path loaded one.
	/// </summary>
	private void Fuel_LoadAdSuccess(TDAdEvent e){
		TapdaqController.AdAvailable -= Fuel_LoadAdSuccess;
		TapdaqController.ShowAd (e.GetTypeOfEvent ());
	}

	/// <summary>
	/// The reward ends the flow: delegates are detached first, then the stored completion runs.
	/// </summary>
	private void Fuel_VideoRewarded(){
		TapdaqController.OnRewarded -= Fuel_VideoRewarded;
		RemoveAdDelegates ();
		if (tmpOnComplete != null) {
			tmpOnComplete();
		}
	}

	/// <summary>
	/// The error callback runs before the delegates are detached.
	/// </summary>
	private void Fuel_OnError(){
		TapdaqController.OnError -= Fuel_OnError;
		if (tmpOnError != null){
			tmpOnError ();
		}
		RemoveAdDelegates (); 
	}

	/// <summary>
	/// Handles a failed load. A rewarded-video failure tries an interstitial when
	/// adSetting.enableRvToInterFallback is on. A ready interstitial is shown immediately, with
	/// this handler detached so that no retry dialog follows. Otherwise an interstitial load is
	/// requested, and its result returns here or to Fuel_LoadAdSuccess.
	/// </summary>
	private void Fuel_LoadAdFailed(TDAdEvent e){
		if (e.IsRewardedVideoEvent()){
			if (GameController.Instance.database.adSetting.enableRvToInterFallback){
				if (TapdaqController.IsInterstitialReady ()){
					TapdaqController.AdNotAvailable -= Fuel_LoadAdFailed;
					TapdaqController.ShowAd (TDAdType.TDAdTypeInterstitial);
				} else {
					TapdaqController.LoadAd (TDAdType.TDAdTypeInterstitial);
				}
			} else {
				// With the fallback disabled, the flow stops: the loading indicator is hidden and
				// the player is offered a retry.
				RemoveAdDelegates ();
				EventManager.TriggerEvent<UIEvent.ShowLoading> (new UIEvent.ShowLoading (false));
				PopRetryDialog ();
			}
		} else if (e.IsInterstitialEvent ()){
			RemoveAdDelegates ();
			EventManager.TriggerEvent<UIEvent.ShowLoading> (new UIEvent.ShowLoading (false));
			PopRetryDialog ();
		}
	}

	/// <summary>
	/// Retry raises a fresh FuelRunOut with the stored callbacks, restarting the whole flow
	/// including delegate setup. Close calls the error callback that was stored when the popup was
	/// built.
	/// </summary>
	private void PopRetryDialog(){
		EventManager.TriggerEvent<UIEvent.ShowPopup> (new UIEvent.ShowPopup (new PopupParam {
			mode = PopupMode.Error,
			title = "Error",
			message = "Can't load ad",
			actions = new System.Collections.Generic.List<PopupAction> {
				new PopupAction("Retry", () => { EventManager.TriggerEvent<GameplayEvent.FuelRunOut> (new GameplayEvent.FuelRunOut(tmpOnComplete, tmpOnError)); }),
				new PopupAction("Close", tmpOnError)
			}
		}));
	}

	/// <summary>
	/// Hides the loading indicator once an ad is actually on screen, and detaches itself so that
	/// later ads do not trigger it again.
	/// </summary>
	private void Fuel_AdDidDisplay(TDAdEvent e){
		TapdaqController.AdDidDisplay -= Fuel_AdDidDisplay;
		EventManager.TriggerEvent<UIEvent.ShowLoading> (new UIEvent.ShowLoading (false));
	}

	/// <summary>
	/// Detaches four of the five fuel delegates. Fuel_OnError is removed only by its own handler or
	/// by the remove-then-add step in FuelRunOut.
	/// </summary>
	private void RemoveAdDelegates(){
		TapdaqController.AdAvailable -= Fuel_LoadAdSuccess;
		TapdaqController.AdNotAvailable -= Fuel_LoadAdFailed;
		TapdaqController.AdDidDisplay -= Fuel_AdDidDisplay;
		TapdaqController.OnRewarded -= Fuel_VideoRewarded;
	}

    /// <summary>
    /// Settles a trip by passing the trip records, the bonus flag and the career token to the data
    /// controller.
    /// </summary>
    private void FarePayment (GameplayEvent.FarePayment e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.FarePayment(e.tripRecords, e.bonusTaken, e.careerToken, e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

    private void TollPayment (GameplayEvent.TollPayment e) {
        Debug.Log ("BL Toll Payment");
        AccountController.GameStatusControl (() => {
            AccountController.DataController.TollPayment (e.PaymentId, e.PaymentMultiplier, e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

	/// <summary>
	/// Not wrapped in GameStatusControl: the money-to-fuel exchange always reaches the data
	/// controller.
	/// </summary>
	private void OnMoneyExchangeEmptyFuel (GameplayEvent.MoneyExchangeEmptyFuel eve) {
        AccountController.DataController.MoneyExchangeToFuel(eve.OnComplete, eve.OnError);
	}

    private void ResetCurrency (BackendEvent.ResetCurrency e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.ResetCurrency (e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

    /// <summary>
    /// Forwards the around-player flag, leaderboard name and result limit unchanged. The data
    /// controller decides how they shape the query.
    /// </summary>
    private void GetLeaderboard (BackendEvent.GetLeaderboard e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.GetLeaderboard (e.ArroundPlayer, e.LeaderboardName, e.MaxResult, e.OnComplete, e.OnError);
        }, () => {
            e.OnError ();
        });
    }

    /// <summary>
    /// On rejection, a PlayFabError is built locally with the message "Wrong version", so OnError
    /// always receives a non-null error object from this path.
    /// </summary>
    private void LoadStoreItems(BackendEvent.LoadStoreItems evt) {
        AccountController.GameStatusControl(() => {
            AccountController.DataController.LoadStoreItems(evt.CatalogVersion, evt.StoreId, evt.OnComplete, evt.OnError);
        }, () => {
            PlayFabError error = new PlayFabError();
            error.ErrorMessage = "Wrong version";
            evt.OnError(error);
        });
    }

    private void LoadCatalogItems(BackendEvent.LoadCatalogItems evt) {
        AccountController.GameStatusControl(() => {
            // The PlayFab error details are discarded, and listeners receive only the fixed text
            // "Load catalog error".
            AccountController.DataController.LoadCatalogItems(evt.CatalogVersion, evt.OnComplete, playfabError => {
                evt.OnError("Load catalog error");
            });
        }, () => {
            evt.OnError("wrong version");
        });
    }

    /// <summary>
    /// A gate rejection calls OnError with null, unlike backend failures, which pass their own
    /// error value.
    /// </summary>
    private void PurchaseItem(BackendEvent.PurchaseItem evt) {
        AccountController.GameStatusControl(() => {
            AccountController.DataController.PurchaseItem(evt.Item, evt.OnComplete, evt.OnError);
        }, () => {
            evt.OnError(null);
        });
    }

    private void SetPlayerBus(BackendEvent.SetPlayerBus evt) {
        AccountController.GameStatusControl(() => {
            AccountController.DataController.SetPlayerBus(evt.BusId, evt.OnComplete, evt.OnError);
        }, () => {
            evt.OnError();
        });
    }

    /// <summary>
    /// Forwards purchase and removal lists together with their price ids, so the matching entries
    /// in each pair must line up for the data controller.
    /// </summary>
    private void PurchaseBusAccessories (GameplayEvent.BusAccessoriesPurchase e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.PurchaseBusAccessories(e.busID, e.accessoriesToPurchase, e.purchasePriceIDs, e.accessoriesToRemove, e.refundPriceIDs, e.onComplete, e.onError);
        }, () => {
            e.onError ();
        });
    }

    /// <summary>
    /// onError is optional and null-checked on the rejection path. The backend path forwards it as
    /// given.
    /// </summary>
    private void FetchPurchasedAccessories (BackendEvent.OnPurchasedAccessoryFetch e) {
        AccountController.GameStatusControl (() => {
            AccountController.DataController.FetchPurchasedAccessories(e.onComplete, e.onError);
        }, () => {
            if (e.onError != null) {
                e.onError ();
            }
        });
    }
}
