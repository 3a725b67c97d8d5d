/*
 * Drives the title screen: on start it applies saved graphics settings and logs in on first
 * launch, then shows the main menu and sets crash-report keys. Career starts go through backend
 * events that check a career token or stamina, show popups on failure, and on success schedule a
 * stamina notification and load the gameplay scene. Single and multiplayer starts share the same
 * sequence of entering the game mode, re-registering gameplay listeners and loading the "Gameplay"
 * scene asynchronously. The loading listener added in Start is removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using BusSimulator.Menu;
using Fabric.Crashlytics;
using CodeStage.AntiCheat.ObscuredTypes;
using BusSimulator.BackendController;
using PlayFab;
using BusSimulator.Modules;
using System.Collections.Generic;
using System;

public class TitleScreenController : MonoBehaviour
{
	public delegate void _OnStartMultiplayerGame();

	/// <summary>
	/// Cached on first access by searching the scene, so it is null until a controller exists.
	/// </summary>
	private static TitleScreenController _instance;
	public static TitleScreenController Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<TitleScreenController>();
			}

			return _instance;
		}
	}

	public Menus menu;
	public MenusHolder menuHolder;
	public string selectedBusID;
	public int daySetting;
	public LoadBusModel LoadBus;
	public CameraPanRotation rotateGarasi;
	public _OnStartMultiplayerGame OnStartMultiplayerGame;

	void Awake()
	{
	}

	void Start()
	{
		Crashlytics.SetKeyValue("device_id", DeviceInfo.GetDeviceId());

		EventManager.AddListener<UIEvent.FullScreenLoadingFinished>(FullScreenLoadingFinished);

		TapdaqController.Initialize();

		// Settings are applied only before the first login; the menu appears only through the
		// second login callback, as the first does nothing.
		if (!GameController.Instance.firstLoginExecuted)
		{
			var gameSetting = GameController.Instance.player.settings;
			QualitySettings.SetQualityLevel(gameSetting.graphic);
			GameShaders.SetShadersQuality(gameSetting.shadersQuality);
			GameShaders.SetShadowsQuality(gameSetting.shadowsQuality);

			AccountController.Instance.LoginAndLoadData(() =>
			{
			}, () =>
			{
				ShowStartMenu();
			});
		}
		else
		{
			ShowStartMenu();
		}

		GameController.Instance.greedyManager.ResetRefreshTimer();
	}

	#region game
	void OnDestroy()
	{
		EventManager.RemoveListener<UIEvent.FullScreenLoadingFinished>(FullScreenLoadingFinished);
	}

	public void StartGamev2(bool isContinue)
	{
		GameController.Instance.gameMode.Enter();
		GameController.Instance.backendListener.RemoveGameplayEventListener();
		GameController.Instance.backendListener.AddGameplayEventListener();
		StartCoroutine(LoadGameplayScene());
		menu.loadingListener.StreamerLoading.SetActive(true);
	}

	/// <summary>
	/// PrepareGamev2 is subscribed before loading so it runs when the scene activates. With
	/// activation off, Unity holds progress at 0.9, which is why the loop waits for that value
	/// before allowing activation.
	/// </summary>
	IEnumerator LoadGameplayScene()
	{
		SceneManager.sceneLoaded += GameController.Instance.PrepareGamev2;
		AsyncOperation asyncOp = SceneManager.LoadSceneAsync("Gameplay");
		asyncOp.allowSceneActivation = false;
		while (asyncOp.progress < 0.9f)
			yield return null;

		asyncOp.allowSceneActivation = true;
	}

	/// <summary>
	/// A continue compares the locally stored career token with the server's; a new run asks the
	/// backend to start a career and stores the token it returns.
	/// </summary>
	public void StartCareerMode(bool isContinue, Action onStart, Action onError)
	{
		EventManager.TriggerEvent(new UIEvent.ShowLoading("Checking stamina"));

		if (isContinue)
		{
			EventManager.TriggerEvent(new BackendEvent.GetCareerToken((resultToken) =>
			{
				ObscuredString myToken = ((CareerMode)GameController.Instance.gameMode).LastPassengerData.careerToken;

				// A null, empty or differing token blocks the continue; here onError runs only
				// when the player presses OK, while the other failure paths call it at once.
				if (myToken == null || myToken ==string.Empty || myToken != resultToken)
				{
					Debug.LogError("Token :" + (string)myToken + "!=" + resultToken);
					EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
					{
						mode = PopupMode.Error,
						title = "careerdata_broken_title",
						message = "careerdata_broken_content",
						actions = new List<PopupAction>()
						{
							new PopupAction("popup_ok", () =>
							{
								onError();
							})
						}
					}));
					EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
					return;
				}
				
				EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
				PlayGame(isContinue);
				onStart();
			}, () =>
			{
				var popupCareer = new PopupParam()
				{
					mode = PopupMode.Error,
					title = "popuptitle_narikerror",
					message = "popuptitle_narikfailserverdata"
				};
				popupCareer.actions = new List<PopupAction>()
				{
						new PopupAction("popup_ok")
				};
				EventManager.TriggerEvent(new UIEvent.ShowPopup(popupCareer));
				EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
				onError();
			}));
		}
		else
		{
			EventManager.TriggerEvent(new BackendEvent.PlayCareer((returnData) =>
			{
				Debug.Log(returnData);
				// Any unsuccessful reply is treated as running out of stamina.
				if (returnData.success)
				{
					((CareerMode)GameController.Instance.gameMode).LastPassengerData.careerToken = returnData.careerToken;
					PlayGame(isContinue);
					EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
					onStart();
				}
				else
				{
					Debug.Log("STAMINA INSUFFICIENT:");
					EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
					{
						mode = PopupMode.Error,
						title = "popuptitle_narikerror",
						message = "popuptitle_narikfailstaminarunout",
						actions = new List<PopupAction>() { new PopupAction("popup_ok") }
					}));
					EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
					onError();
				}
			},
			() =>
			{
				Debug.LogError("Offline kayaknya");
				EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
				{
					mode = PopupMode.Error,
					title = "popuptitle_narikerror",
					message = "popuptitle_narikfailfetchstamina",
					actions = new List<PopupAction>() { new PopupAction("popup_ok") }
				}));
				EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
				onError();
			}));
		}
	}

	/// <summary>
	/// Schedules the next stamina notification before the scene load starts.
	/// </summary>
	private void PlayGame(bool isContinue)
	{
		NotificationController.PrepareNextStaminaNotification();
		StartGamev2(isContinue);
	}
	#endregion

	public void ExitGame()
    {
        Application.Quit();
	}

	public void ShowStartMenu()
	{
		// Resets the map loading count each time the menu is shown.
		GameController.Instance.mapLoadingCounter = 0;

		// A player still using the default name is reported with an empty display name.
		Crashlytics.SetKeyValue("display_name", AccountController.Instance.PlayerName == AccountController.Instance.DefaultPlayerName ? string.Empty : AccountController.Instance.PlayerName);
		Crashlytics.SetKeyValue("pf_id", AccountController.Instance.PlayFabID);
		Crashlytics.SetKeyValue("fb_connection", AccountController.Instance.isConnectedWithFB() ? "yes" : "no");


		Debug.Log("ShowStartMenu & load ui");
		EventManager.TriggerEvent(new UIEvent.LoadUI());
		rotateGarasi.StartRotation = true;
        menuHolder.Goto("MainMenu");

		// The header is always shown; its second flag follows whether the client is logged in.
		if (PlayFabClientAPI.IsClientLoggedIn())
			EventManager.TriggerEvent(new UIEvent.ShowDisplayHeader(true, true));
		else
			EventManager.TriggerEvent(new UIEvent.ShowDisplayHeader(true, false));
	}

	private void FullScreenLoadingFinished(UIEvent.FullScreenLoadingFinished e)
	{
		GameController.Instance.database.TapdaqDelayProcess();
	}

	/// <summary>
	/// Runs the same steps as StartGamev2, then raises OnStartMultiplayerGame after the load
	/// coroutine has begun.
	/// </summary>
	public void StartMultiplayerGame()
	{
		Debug.Log("Start multiplayer game");
		GameController.Instance.gameMode.Enter();
		GameController.Instance.backendListener.RemoveGameplayEventListener();
		GameController.Instance.backendListener.AddGameplayEventListener();
		StartCoroutine(LoadGameplayScene());
		menu.loadingListener.StreamerLoading.SetActive(true);

		if (OnStartMultiplayerGame != null)
			OnStartMultiplayerGame();
	}
}
