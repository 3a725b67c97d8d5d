/*
 * Drives the title screen's main menu. It wires the mode, garage, shop, settings and social
 * buttons, routes navigation through Holder.Goto and shows the selected bus on enable. Career and
 * multiplayer first check AccountController.isOfflineError; when it reports true they offer online
 * or offline login instead. Multiplayer also passes a maintenance check, a fee notice and an
 * asynchronous money check before the mode is chosen. Social buttons open the installed app when
 * Android reports a launch intent for its package, otherwise the browser link, and the back button
 * asks before quitting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using BusSimulator;
using BusSimulator.BackendController;
using UnityEngine;
using UnityEngine.Serialization;
using BusSimulator.Menu;
using BusSimulator.Modules;
using static BusSimulator.Modules.MultiplayerMode;
using GreedyGame.Runtime;
using PlayFab;
using Tapdaq;
using Debug = UnityEngine.Debug;

public class MainMenu : BusSimulator.Menu.MenuController {
	#region Variables and Properties

	/// <summary>
	/// FormerlySerializedAs keeps references that scenes and prefabs assigned under the old field
	/// names.
	/// </summary>
	[FormerlySerializedAs("freeModeBtn")] [SerializeField] private UnityEngine.UI.Button freeModeButton = null;
	[FormerlySerializedAs("careerModeBtn")] [SerializeField] private UnityEngine.UI.Button careerModeButton = null;
	[FormerlySerializedAs("onlineModeButton")] [SerializeField] private UnityEngine.UI.Button multiplayerModeButton = null;
	[SerializeField] private UnityEngine.UI.Button garageButton = null;
	[FormerlySerializedAs("shopBtn")] [SerializeField] private UnityEngine.UI.Button shopButton = null;
	[FormerlySerializedAs("settingBtn")] [SerializeField] private UnityEngine.UI.Button settingButton = null;
	[FormerlySerializedAs("facebookBtn")] [SerializeField] private UnityEngine.UI.Button facebookButton = null;
	[FormerlySerializedAs("twitterBtn")] [SerializeField] private UnityEngine.UI.Button twitterButton = null;
	[FormerlySerializedAs("instagramBtn")] [SerializeField] private UnityEngine.UI.Button instagramButton = null;

	/// <summary>
	/// Inspector switch: ticking it deletes the MultiplayerConvoyDontRemindPay preference once on
	/// the next Update, then it resets itself to false.
	/// </summary>
	public bool TestRemoveDontRemindPayMultiplayer = false;

	#endregion

	private void OnEnable() {
		// The bus is shown only when a player exists with a non-empty selected bus id.
		// GreedyGame's event refresh starts on every enable.
		if (GameController.Instance.player != null && !string.IsNullOrEmpty(GameController.Instance.player.selectedBusID))
		{
			TitleScreenController.Instance.LoadBus.ShowBus(GameController.Instance.player.selectedBusID, null);
		}

		GreedyGameAgent.Instance.startEventRefresh();
	}

	void OnDisable() {
		Debug.Log("[MAIN MENU] disabled");
	}

	// Use this for initialization
	private void Start() {
		// Listeners are added once in Start, so re-enabling the menu does not register them again.
		freeModeButton.onClick.AddListener(FreeModeBtnOnClick);
		careerModeButton.onClick.AddListener(CareerModeBtnOnClick);
		multiplayerModeButton.onClick.AddListener(MultiplayerModeBtnOnClick);
		garageButton.onClick.AddListener(GarageBtnOnClick);
		shopButton.onClick.AddListener(ShopBtnOnClick);
		settingButton.onClick.AddListener(SettingBtnOnClick);
		facebookButton.onClick.AddListener(FacebookBtnOnClick);
		twitterButton.onClick.AddListener(TwitterBtnOnClick);
		instagramButton.onClick.AddListener(InstagramBtnOnClick);
	}

	// Update is called once per frame
	private void Update() {
		if (TestRemoveDontRemindPayMultiplayer) {
			TestRemoveDontRemindPayMultiplayer = false;
			PlayerPrefs.DeleteKey("MultiplayerConvoyDontRemindPay");
		}
	}

	private void OpenApp(ExternalLink link) {
		if (IsAppInstalled(link.BundleId)) {
			Application.OpenURL(link.AppLink);
		} else {
			Application.OpenURL(link.BrowserLink);
		}
	}

	public bool IsAppInstalled(string bundleID) {
		// Goes through the current Unity activity's Android PackageManager.
		// getLaunchIntentForPackage returns null when no launchable package has that id, and any
		// exception from the call is logged and also counts as not installed.
		AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");
		Debug.Log(" ********LaunchOtherApp ");
		AndroidJavaObject launchIntent = null;
		//if the app is installed, no errors. Else, doesn't get past next line
		try {
			launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);
		} catch (Exception ex) {
			Debug.Log("exception" + ex.Message);
		}

		if (launchIntent == null)
			return false;
		else
			return true;
	}

	public override void Show() {
		gameObject.SetActive(true);
		// Registers OnPromptExit as the navigator's close handler, so back on this menu asks
		// before quitting.
		Holder.SetupNavigator(MenusHolder.NavigatorType.Close, OnPromptExit);
	}

	public override void Hide() {
		gameObject.SetActive(false);
	}
	#region Controller Clicked
	private void FreeModeBtnOnClick() {
		// Free mode sets the game mode and goes straight to route selection, with no login check.
		GameController.Instance.gameMode = GameMode.FREE_MODE;
		Holder.Goto("RouteSelection");
	}

	private void CareerModeBtnOnClick() {
		// The PlayFab error callback is empty, so only the returned flag matters. When it is true
		// the mode is left unchanged and a popup offers Login or LoginOffline.
		bool isSessionTicketExpired = AccountController.isOfflineError(delegate (PlayFabError error) {} );

		if (!isSessionTicketExpired) {
			GameController.Instance.gameMode = GameMode.CAREER_MODE;
			Holder.Goto("RouteSelection");
		} else {
			UIEvent.ShowPopup show = new UIEvent.ShowPopup();

			show.parameter = new PopupParam();
			show.parameter.mode = PopupMode.Notification;
			show.parameter.title = GameController.Instance.GetLanguage("notlogedin_title");
			show.parameter.message = GameController.Instance.GetLanguage("notlogedin_career_warning_message");

			show.parameter.actions = new List<PopupAction> {
				new PopupAction("notlogedin_login", () => {
					AccountController.Login();
				}),
				new PopupAction("notlogedin_cancel", () => {
					AccountController.LoginOffline();
				})
			};

			EventManager.TriggerEvent(show);
		}
	}

	private void MultiplayerModeBtnOnClick() {
		bool isSessionTicketExpired = AccountController.isOfflineError(delegate (PlayFabError error) {} );

		if (!isSessionTicketExpired) {
			// A maintenance flag in the game config blocks multiplayer with a notice popup and
			// nothing else.
			if (!GameController.Instance.database.gameConfig.multiplayer.isMaintenance) {
				// The fee shown and the mode whose money is checked both come from
				// GetMostExpensiveMode. Example: a fee of 15000 formats as "Rp 15.000" using the
				// Indonesian culture's dot grouping.
				MultiplayerGameModeInfo highestFee = GameMode.MULTIPLAYER_MODE.GetMostExpensiveMode();
				string feeText = "Rp " + string.Format(new CultureInfo("id-ID"), "{0:N0}", highestFee.fee);
				var popup = new UIEvent.ShowPopup() {
					parameter = new PopupParam() {
						mode = PopupMode.Notification,
						title = GameController.Instance.GetLanguage("multiplayer_popup_title_payment"),
						translateLanguage = false,
						message = string.Format(GameController.Instance.GetLanguage("multiplayer_popup_content_payment"), feeText),
						toggleText = GameController.Instance.GetLanguage("popup_dontremind"),
						actions = new List<PopupAction> {
							new PopupAction("popup_ok", () => {
								EventManager.TriggerEvent(new UIEvent.ShowLoading("Checking money"));
								// Loading is hidden first on both outcomes. Not enough money
								// offers a jump to the SideJobMenu. Enough money sets the
								// multiplayer mode, opens route selection and marks the convoy and
								// lodger payment popups as already shown.
								GameMode.MULTIPLAYER_MODE.IsPlayerMoneySufficient(highestFee.mode, isSufficient => {
									EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
									if (!isSufficient) {
										var popupInsufficient = new UIEvent.ShowPopup() {
											parameter = new PopupParam {
												mode = PopupMode.Notification,
												title = GameController.Instance.GetLanguage("multiplayer_popup_monyeinsufficient_title"),
												message = GameController.Instance.GetLanguage("multiplayer_popup_monyeinsufficient_text"),
												actions = new List<PopupAction> {
													new PopupAction("popup_yes", () => {
														Holder.Goto("SideJobMenu");
													}),
													new PopupAction("popup_no")
												}
											}
										};
										EventManager.TriggerEvent(popupInsufficient);
									}
									else {
										GameController.Instance.gameMode = GameMode.MULTIPLAYER_MODE;
										Holder.Goto("RouteSelection");
										MultiplayerStatics.paymentPopupConvoyShowed = true;
										MultiplayerStatics.paymentPopupLodgerShowed = true;
									}
								}, () => {
									// Error callback of the money check: it hides loading and
									// reports that the check failed, without changing the mode.
									EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
									var popupParam = new PopupParam() {
										mode = PopupMode.Notification,
										title = GameController.Instance.GetLanguage("multiplayer_popup_error_title"),
										message = GameController.Instance.GetLanguage("multiplayer_popup_checkmoneyerror_text"),
										actions = new List<PopupAction> {
											new PopupAction("popup_ok")
										}
									};
									EventManager.TriggerEvent(new UIEvent.ShowPopup(popupParam));
								});
							}),
							new PopupAction("popup_cancel", null)
						}
					}
				};

				EventManager.TriggerEvent(popup);
			} else {
				var popupParam = new PopupParam();
				popupParam.mode = PopupMode.Notification;
				popupParam.title = GameController.Instance.GetLanguage("multiplayer_popup_maintenance_title");
				popupParam.message = GameController.Instance.GetLanguage("multiplayer_popup_maintenance_text");
				popupParam.actions = new List<PopupAction> {
					new PopupAction("popup_ok", null)
				};
				EventManager.TriggerEvent(new UIEvent.ShowPopup(popupParam));
			}
		} else {
			// Same login prompt and text keys as career mode.
			UIEvent.ShowPopup show = new UIEvent.ShowPopup();

			show.parameter = new PopupParam();
			show.parameter.mode = PopupMode.Notification;
			show.parameter.title = GameController.Instance.GetLanguage("notlogedin_title");
			show.parameter.message = GameController.Instance.GetLanguage("notlogedin_career_warning_message");

			show.parameter.actions = new List<PopupAction> {
				new PopupAction("notlogedin_login", () => {
					AccountController.Login();
				}),
				new PopupAction("notlogedin_cancel", () => {
					AccountController.LoginOffline();
				})
			};

			EventManager.TriggerEvent(show);
		}
	}

	private void GarageBtnOnClick() {
		Holder.Goto("GarageMenu");
	}

	private void ShopBtnOnClick() {
		Holder.Goto("ShopMenu");
	}

	private void SettingBtnOnClick() {
		Holder.Goto("SettingsMenu");
	}

	private void FacebookBtnOnClick() {
		// Each social button looks its link up by name in the database and opens it through
		// OpenApp.
		OpenApp(Database.GetExternalLink("Facebook"));
	}

	private void TwitterBtnOnClick() {
		OpenApp(Database.GetExternalLink("Twitter"));
	}

	private void InstagramBtnOnClick() {
		OpenApp(Database.GetExternalLink("Instagram"));
	}

	/* ----------------------------
		Back Button handler
	------------------------------*/

	private void OnPromptExit() {
		// Back-button handler: yes quits through Application.Quit, which ends the app in a player
		// build; cancel only logs.
		var popup = new UIEvent.ShowPopup();
		popup.parameter = new PopupParam();
		popup.parameter.mode = PopupMode.Notification;
		popup.parameter.title = GameController.Instance.GetLanguage("confirmationdialogue_areyousure");
		popup.parameter.message = GameController.Instance.GetLanguage("confirmationdialogue_exitgame");

		popup.parameter.actions = new List<PopupAction> {
			new PopupAction("popup_yes", () => {	OnExitGameBtnDown();	}), //yes
			new PopupAction("notlogedin_cancel", () => {	Debug.Log("Cancel");	}) //no
		};

		EventManager.TriggerEvent(popup);
	}

	private void OnExitGameBtnDown() {
		Debug.Log("Exit game");

		Application.Quit();
	}
	#endregion
}
