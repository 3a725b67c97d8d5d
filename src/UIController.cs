using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using BusSimulator.Core;
using BusSimulator.CustomEVP;
using BusSimulator.Modules;
using BusSimulator.UI;
using BusSimulator.Vehicle;
using CodeStage.AntiCheat.ObscuredTypes;
using ControlFreak2;
using ControlFreak2.Internal;
using EVP;
using GameAnalyticsSDK;
using PlayFab;
using PlayfabPhotonChat;
using Tapdaq;
using UnityEngine;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{

    //Reference to inputRig
    public GameObject controllerRig;
    BusSimulator.UI.MinimapPlacement _minimapPlacement;

    public BusSimulator.UI.MinimapPlacement minimapPlacement
    {
        get { return _minimapPlacement; }
        // The new value must not be null. Only one placement is active at a time: the previous one
        // is hidden before the new one is shown.
        set { 
            if(_minimapPlacement != null)
            {
                _minimapPlacement.SetActive(false);
            }
            _minimapPlacement = value;
            _minimapPlacement.SetActive(true);
        }
    }

    public HUDController CarInput
    {
        get { return _carInput; }
    }

    [Header("Crane service")]
    public GameObject CraneServiceButton;

    [Header("UI Menu")]
    public Canvas MenuCanvas;
    public GameObject pauseMenu;
    public GameObject serviceMenu;
    public GameObject settingMenu;
    public GameObject completeMenu;
    public GameObject fuelMenu;
    public GameObject shareScreenshotMenu;

    [Header("Loading Screen")]
    public GameObject craneLoader;
    public string menuSceneName = "Main";
    public float loadingMapWait = 2.0f;

    [Header("Chat")]
    public ChatSpawner chatSpawner;

    List<Transform> restorePoints = new List<Transform>();

    private Rigidbody _vehicleRigidbody;
    private BUSSIDRigidbodyPause _vehicleRigidBodyPause;
    private BUSSIDVehicleVisualEffects _vehicleVisualEffects;
    private BUSSIDVehicleCameraController _vehicleCameraController;
    private VehicleController _vehicleController;
    private MachineController _machineController;
    private ServiceMenuContainer _serviceMenuContainer;

    private GameController gameController;
    private GameObject _busObject;
    private Transform nearestRestorePoint;

    [Header("Dashboard")]
    public GameObject dashboardCanvas;
    public UpperRight mapOnTop;
    public AttachTo mapAttached;

    private bool _leftControl = true;
    private bool _doReset = false;
    private GameObject _lastMenu;

    private GameSettings _playerSettings;

    private SettingsMenu _settingMenuContainer;
    private HUDController _carInput;
    private SteeringController _steeringController;
    private InputRig _inputRig;

    /// <summary>
    /// Checked on every enable, so the crane button follows the current PlayFab login state.
    /// </summary>
    void OnEnable()
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
            CraneServiceButton.SetActive(true);
        else
            CraneServiceButton.SetActive(false);
    }

    void Start()
    {
        EventManager.AddListener<GameplayEvent.GameOver>(GameOver);
        EventManager.AddListener<GameplayEvent.HUDChanged>(SyncHUD);
        EventManager.AddListener<GameplayEvent.ScreenshotTaken>(ShareScreenshot);
        EventManager.AddListener<GameplayEvent.ArrivedAtStation>(DisplaySummary);
        EventManager.AddListener<GameplayEvent.VehicleCameraChanged>(OnVehicleCameraChanged);
        EventManager.AddListener<GameplayEvent.PayFuel>(OnPayFuel);
        EventManager.AddListener<GameplayEvent.CraneService>(CraneServiceLoading);
        EventManager.AddListener<GameplayEvent.TollPaid>(OnPayToll);

        gameController = GameController.Instance;
        _busObject = GameController.Instance.playerBus;

        // All cached components below are set only when a player bus exists.
        if (_busObject != null)
        {
            _vehicleRigidbody = _busObject.GetComponent<Rigidbody>();
            _vehicleRigidBodyPause = _busObject.GetComponent<BUSSIDRigidbodyPause>();
            _vehicleVisualEffects = _busObject.GetComponent<BUSSIDVehicleVisualEffects>();
            _vehicleCameraController = Camera.main.GetComponent<BUSSIDVehicleCameraController>();
            _vehicleController = _busObject.GetComponent<VehicleController>();
            _machineController = _busObject.GetComponent<MachineController>();

            _serviceMenuContainer = serviceMenu.GetComponent<ServiceMenuContainer>();
            _settingMenuContainer = settingMenu.GetComponent<SettingsMenu>();
            _carInput = controllerRig.GetComponent<HUDController>();
            _inputRig = controllerRig.GetComponent<InputRig>();
            _steeringController = controllerRig.GetComponent<SteeringController>();

            SyncHUD();
            // Forces SmoothFollow before the mode is pushed to the HUD, so the camera buttons
            // start in step with the camera.
            _vehicleCameraController.mode = BUSSIDVehicleCameraController.Mode.SmoothFollow;
            _carInput.SetCameraState((int)_vehicleCameraController.mode);
            
            ApplyPlayerSettings();

            mapOnTop.Initialize();
            mapAttached.Initialize();

            // Assigned through the property after both maps are initialized, so the top map is
            // made active.
            minimapPlacement = mapOnTop;
        }
        else
        {
            Debug.LogError("_busObject is null");
        }
        // Chat is spawned only in multiplayer, whether or not the bus was found.
        if (gameController.gameMode == GameMode.MULTIPLAYER_MODE)
            chatSpawner.Spawn();
    }

    void OnDestroy()
    {
        EventManager.RemoveListener<GameplayEvent.GameOver>(GameOver);
        EventManager.RemoveListener<GameplayEvent.HUDChanged>(SyncHUD);
        EventManager.RemoveListener<GameplayEvent.ScreenshotTaken>(ShareScreenshot);
        EventManager.RemoveListener<GameplayEvent.ArrivedAtStation>(DisplaySummary);
        EventManager.RemoveListener<GameplayEvent.VehicleCameraChanged>(OnVehicleCameraChanged);
        EventManager.RemoveListener<GameplayEvent.PayFuel>(OnPayFuel);
        EventManager.RemoveListener<GameplayEvent.CraneService>(CraneServiceLoading);
        EventManager.RemoveListener<GameplayEvent.TollPaid>(OnPayToll);
    }

    void DisplaySummary(GameplayEvent.ArrivedAtStation evt)
    {
        // The event is completed only in free mode. In other modes this handler leaves it
        // unanswered.
        if (gameController.gameMode == GameMode.FREE_MODE)
        {
            // An intermediate station records the visit and saves the route. The final station
            // resets the mode state, but only when a complete menu is assigned.
            if (!evt.isEnd)
            {
                if (completeMenu != null)
                {
                    completeMenu.SetActive(true);
                }
                gameController.sceneController.SetDepartureMinimap();
                gameController.gameMode.LastRoute.VisitStation(gameController.sceneController.CurrentScene.Name);
                gameController.gameMode.SaveRoute();
            }
            else
            {
                if (completeMenu != null)
                {
                    completeMenu.SetActive(true);
                    gameController.gameMode.ResetState();
                }
            }
            evt.OnComplete(TransactionResult.Success);
        }
    }

    void ShareScreenshot(GameplayEvent.ScreenshotTaken evt)
    {
        try
        {
            ScreenshotMenu menu = shareScreenshotMenu.GetComponent<ScreenshotMenu>();
            menu.texture = evt.screenshot;
            shareScreenshotMenu.SetActive(true);
            evt.OnComplete(TransactionResult.Success);
        }
        catch (Exception)
        {
            evt.OnError();
        }
    }

    public Sprite SpriteFromTex2D(Texture2D texture)
	{
		return Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
	}

    void FixedUpdate()
    {
        // The reset waits until the rigidbody pause is lifted. It then runs in the physics step,
        // so the rigidbody moves land there.
        if (_vehicleRigidBodyPause != null)
        {
            if (!_vehicleRigidBodyPause.PausedState && _doReset)
            {
                CustomResetVehicle();
                // The loader is hidden right after the crane event is raised, not from its
                // completion callback.
                CraneServiceLoadingDone();
                _doReset = false;
            }
        }
    }

	void OnVehicleCameraChanged(GameplayEvent.VehicleCameraChanged evt)
	{
        if (_carInput != null)
        {
            // Driver view insets the touch zone by fixed offsets. Every other mode stretches it to
            // fill its parent.
            if (_vehicleCameraController.mode == BUSSIDVehicleCameraController.Mode.DriverView)
            {
                _carInput.touchZone.GetComponent<RectTransform>().offsetMin = new Vector2(226.5f, 161.5f);
                _carInput.touchZone.GetComponent<RectTransform>().offsetMax = new Vector2(-150.5f, 0f);
            }
            else
            {
                _carInput.touchZone.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
                _carInput.touchZone.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
            }
            
            _carInput.SetCameraState((int)_vehicleCameraController.mode);

            // Leaving FollowTop restores the near plane at once. Entering FollowTop raises it only
            // after a one second delay.
            if (_vehicleCameraController.mode != BUSSIDVehicleCameraController.Mode.FollowTop)
            {
                Camera.main.nearClipPlane = 0.1f;
            }
            else
            {
                StartCoroutine(ChangeCameraClipPanes(1.0f));
            }

            // The minimap follows the mode carried by the event: attached in driver view, on top
            // otherwise.
            if (evt.mode == BUSSIDVehicleCameraController.Mode.DriverView)
            {
                minimapPlacement = mapAttached;
            }
            else
            {
                minimapPlacement = mapOnTop;
            }
        }
	}
    // Update is called once per frame
    void Update()
    {
        if (gameController.GameState == GameState.ON_GOING)
        {
            // Keys are read only while the game is ON_GOING. The pause key comes from the
            // rigidbody pause component.
            if (CF2Input.GetKeyDown(_vehicleRigidBodyPause.pauseKey))
            {
                 pauseMenu.SetActive(true); 
            }
            if (CF2Input.GetKeyDown(KeyCode.F5))
            {
                ShowServicePopup();
            }
            DisplayDashboard();
        }
    }

    void ShowServicePopup()
    {
        string priceString = string.Empty;
        Transaction transaction = Database.GetTransactionData("CraneService");

        // A negative price gives an empty price string. So does a currency other than money or
        // gold.
        if (transaction.Value >= 0)
        {
            if (transaction.Currency == CurrencyType.money)
            {
                // Indonesian grouping, e.g. 15000 becomes "Rp. 15.000".
                priceString = "Rp. " + string.Format(new CultureInfo("id-ID"), "{0:N0}", transaction.Value);
            }
            else if (transaction.Currency == CurrencyType.gold)
            {
                priceString = transaction.Value.ToString() + " Gold";
            }
        }
        else
        {
            priceString = string.Empty;
        }
        
        PopupParam popupParam = new PopupParam();
        popupParam.mode = PopupMode.Notification;
        popupParam.translateLanguage = false;
        popupParam.showCloseButton = true;
        popupParam.title = GameController.Instance.GetLanguage("popuptitle_craneservice");
        popupParam.message = GameController.Instance.GetLanguage("popup_paymentalt");

        // A paying mode offers two buttons, pay or watch an ad. Otherwise a single free button
        // still goes through ServicingVehicle.
        if (gameController.gameMode.IsPayCrane())
        {
            string moneyBtnText = GameController.Instance.GetLanguage("popup_paymentalt_money")
                + "\n<size=18><color=#FF0000FF>" + priceString + "</color></size>";

            
            string vedioBtnText = "\t\t" 
                + GameController.Instance.GetLanguage("popup_paymentalt_ad");

            PopupAction.ButtonImage playIcon = new PopupAction.ButtonImage();
            playIcon.spriteName = "icon_play";
            playIcon.position = new Vector2(-23.5f, 0f);
            playIcon.size = new Vector2(30f, 30f);

            popupParam.actions = new List<PopupAction>()
            {
                new PopupAction(moneyBtnText, ServicingVehicle, trackAction: true),
                new PopupAction(vedioBtnText, WatchRewardedAd, buttonColor: new Color32(0, 188, 32, 255), buttonImage: playIcon, trackAction: true)
            };
        }
        else
        {
            string freeBtnText = GameController.Instance.GetLanguage("popup_paymentalt_money")
                + "\n<size=18><color=#FF0000FF>" + GameController.Instance.GetLanguage("popup_paymentalt_free") + "</color></size>";

            popupParam.actions = new List<PopupAction>()
            {
                new PopupAction(freeBtnText, ServicingVehicle, trackAction: true)
            };
        }

        EventManager.TriggerEvent(new UIEvent.ShowPopup(popupParam));
    }

	IEnumerator ChangeCameraClipPanes(float waitForSeconds)
	{
        float normalizedRateTime = 0;
        
        // Counts scaled time, so the wait stalls while Time.timeScale is zero.
        while (normalizedRateTime < waitForSeconds)
        {
            normalizedRateTime += Time.deltaTime;
            yield return null;
        }
        
        // The mode is read again after the wait because the camera may have switched meanwhile. In
        // FollowTop the plane stays unchanged while the bus is inSPBU.
        if (_vehicleCameraController.mode == BUSSIDVehicleCameraController.Mode.FollowTop)
        {
            if (!_machineController.inSPBU)
            {
                Camera.main.nearClipPlane = 5.0f;
            }
        }
        else
        {
            Camera.main.nearClipPlane = 0.1f;
        }
	}

    void GameOver(GameplayEvent.GameOver evt)
    {
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
        {
            mode = PopupMode.Notification,
            title = "popuptitle_gameover",
            message = "popupmessage_gameover",
            actions = new List<PopupAction>()
            {
                new PopupAction("popup_ok", () =>  {
                    ExitGame();
                })
            }
        }));
    }

    public void ExitGame()
    {
        gameController.EndGame(menuSceneName);
    }

    public void ApplyPlayerSettings()
    {
        _playerSettings = GameController.Instance.player.settings;

        // Without a steer list, only the saved steer switch is turned on and the others are left
        // as they are. With a list, each listed switch is set so only the saved one is on.
        if (_settingMenuContainer.steers == null)
        {
            _inputRig.SetSwitchState(_playerSettings.steerID, true);

            // GameTuning steering hides the horn button and shows the native unit. Every other
            // mode does the opposite.
            if (Database.GetSteer(_playerSettings.steerID).mode == SteerMode.GameTuning)
            {
                _carInput.DisplayHornButton(false);
                _carInput.ShowNativeUnit(true);
            }
            else
            {
                _carInput.DisplayHornButton(true);
                _carInput.ShowNativeUnit(false);
            }
        }
        else
        {
            foreach (Steer _steer in _settingMenuContainer.steers)
            {
                if (_steer.id == _playerSettings.steerID)
                {
                    _inputRig.SetSwitchState(_steer.id, true);

                    if (_steer.mode == SteerMode.GameTuning)
                    {
                        _carInput.DisplayHornButton(false);
                        _carInput.ShowNativeUnit(true);
                    }
                    else
                    {
                        _carInput.DisplayHornButton(true);
                        _carInput.ShowNativeUnit(false);
                    }
                }
                else
                {
                    _inputRig.SetSwitchState(_steer.id, false);
                }
            }
        }
        _steeringController.ApplySteerChanges(_playerSettings.steerSensitivity, _playerSettings.steerID);

        // Sensitivity is bucketed in tens and rounded up, e.g. 41 becomes 5.
        float valueAfterCeiling = Mathf.CeilToInt(_playerSettings.steerSensitivity / 10f);
        // 70 minus 5 per bucket: 0 gives 70, 50 gives 45, 100 gives 20. Results of 5 or less, e.g.
        // 130, jump to 10 rather than stopping at 5.
        float speedRange = 70f - (valueAfterCeiling / 5f * 25f);
        if (speedRange <= 5)
            speedRange = 10;
        _inputRig.tilt.tiltState.analogRange = new Vector2(speedRange, 5);

        // _leftControl tracks the side the controls are on now. It starts true, so the mirror runs
        // only when the saved side differs.
        if (_playerSettings.steerLeft != _leftControl)
            SwipeController();

        QualitySettings.SetQualityLevel(_playerSettings.graphic);
        GameShaders.SetShadersQuality(_playerSettings.shadersQuality);
        GameShaders.SetShadowsQuality(_playerSettings.shadowsQuality);

        BusPreferenceModel busPref = _playerSettings.busPreferences.Get(GameController.Instance.player.selectedBusID);
        // Without a preference for the selected bus, the driver position is left unchanged.
        if (busPref != null)
        {
            _vehicleCameraController.attachTo.driverPosPref = busPref.driverHPosAdj;
        }

        gameController.sceneController.Traffic.ChangeTrafficDensity(_playerSettings.trafficDensity);
        _vehicleVisualEffects.EnableRearviewMirror(_playerSettings.leftRearView, _playerSettings.rightRearView);
    }

    void DisplayDashboard()
    {
        // Passengers are counted only in career mode.
        int totalPassenger = gameController.gameMode == GameMode.CAREER_MODE ? gameController.passengerController.passengerOnBus.Count : 0;
        minimapPlacement.DisplayInfo(totalPassenger, 
                                     (int)gameController.player.cash, 
                                     Mathf.Abs(_vehicleController.speed * 3.6f * gameController.speedMarkup), 
                                     Mathf.Round(_machineController.FuelLevel));
    }

    void SwipeController()
    {
        foreach (Transform child in _carInput.dynamicController.transform)
        {
            SwipePosition(child.gameObject);
        }
        
        _leftControl = !_leftControl;
    }

    void SwipePosition(GameObject obj)
    {
        // Mirrors the local x only, so the layout flips across its parent's vertical axis.
        Vector3 vect = new Vector3(obj.transform.localPosition.x * -1, obj.transform.localPosition.y, obj.transform.localPosition.z);
        obj.transform.localPosition = vect;
    }

    public void GotoMenu(GameObject source, GameObject destination)
    {
        // Only one level of history is kept. Each call overwrites the back target.
        _lastMenu = source;

        if (source != null)
        {
            source.SetActive(false);
        }
        destination.SetActive(true);
    }

    public void GoBackFromMenu(GameObject current)
    {
        if (_lastMenu == null)
        {
            CloseMenu(current);
        }
        else
        {
            GotoMenu(current, _lastMenu);
            // Cleared after use, so a second back press closes the menu instead.
            _lastMenu = null;
        }
    }

    public void CloseMenu(GameObject current)
    {
        current.SetActive(false);
    }

    public void SyncHUD(GameplayEvent.HUDChanged evt = null)
    {
        if (_carInput != null && evt != null)
        {
            _carInput.SyncHeadlamp((int)evt.vehicleState.headlamp);
            _carInput.SyncCarSignals(evt.vehicleState.signalStates);
            _carInput.SyncStarter(evt.vehicleState.engineState == VehicleState.ENGINE_ON ? true : false);
            _carInput.SyncGearAnimator(evt.vehicleState.gearStateForward);
            _carInput.SyncDoor(evt.vehicleState.doorStates == VehicleState.DOOR_OPEN ? true : false);
            _carInput.SyncWiper((int)evt.vehicleState.wiperMode);
            _carInput.SyncStrobes(evt.vehicleState.isStrobesOn);
        }
    }

    public void DisplayHUDDashboard(bool on)
    {
        _carInput.ShowTouchScreenButtonOnly(on);
        dashboardCanvas.SetActive(on);
    }
    
    void GotoRestMenu()
    {
        pauseMenu.SetActive(true);
    }

    public void ServicingVehicle()
    {
        serviceMenu.SetActive(false);
        // Nothing happens unless the service menu's CraneService flag is set.
        if (_serviceMenuContainer.CraneService)
        {
            if (gameController.gameMode.IsPayCrane())
            {
                // Raising this event also reaches CraneServiceLoading, which shows the loader and
                // pauses audio. The first callback gets the transaction result and the second runs
                // when offline.
                EventManager.TriggerEvent(new GameplayEvent.CraneService(result => {
                    
                    PopupParam popParam = new PopupParam();
                    popParam.mode = PopupMode.Error;
                    popParam.title = "popuptitle_craneservice";
                    popParam.actions = new List<PopupAction>()
                    {
                        new PopupAction("popup_yes")
                    };

                    if (result == TransactionResult.Success)
                    {
                        // On success the loader stays up until FixedUpdate performs the reset.
                        ResetToRestorePoint();
                    } 
                    else if (result == TransactionResult.Error)
                    {
                        // Each failure path hides the loader, shows its own message and returns
                        // the game to ON_GOING.
                        CraneServiceLoadingDone();
                        popParam.message = "warning_craneservice_error";
                        EventManager.TriggerEvent(new UIEvent.ShowPopup(popParam));
                        GameController.Instance.GameState = GameState.ON_GOING;
                    } 
                    else if (result == TransactionResult.OutOfMoney)
                    {
                        CraneServiceLoadingDone();
                        popParam.message = "warning_craneservice_error_out_money";
                        EventManager.TriggerEvent(new UIEvent.ShowPopup(popParam));
                        GameController.Instance.GameState = GameState.ON_GOING;
                    }
                }, () => {
                    CraneServiceLoadingDone();
                    
                    EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
                        mode = PopupMode.Error,
                        title = "popuptitle_craneservice",
                        message = "warning_craneservice_error_offline",
                        actions = new List<PopupAction>()
                        {
                            new PopupAction("popup_yes")
                        }
                    }));
                    GameController.Instance.GameState = GameState.ON_GOING;
                }));
            }
            else
            {
                ResetToRestorePoint();
            }
        }
    }
    
    public void SaveRestorePoint(Transform point)
    {
        // Duplicates are ignored.
        if(!restorePoints.Contains(point))
            restorePoints.Add(point);
    }

    public void ResetToRestorePoint()
    {
        // The target comes from the scene controller's restore point, not the restorePoints list.
        // The move itself is deferred to FixedUpdate.
        nearestRestorePoint = gameController.sceneController.restorePoint.Get();
        _doReset = true;
        GameController.Instance.GameState = GameState.ON_GOING;
    }

    void CustomResetVehicle()
    {
        EventManager.TriggerEvent(new GameplayEvent.CranePlayerToPosition(nearestRestorePoint.position, () => {
            // Gravity stays off while the crane carries the bus and comes back in
            // CraneServiceLoadingDone.
            _vehicleRigidbody.useGravity = false;
            Vector3 vehicleRot = nearestRestorePoint.eulerAngles;
            // Only the yaw of the restore point is kept, so the bus lands upright.
            _vehicleRigidbody.MoveRotation(Quaternion.Euler(0, vehicleRot.y, 0));
            // Lifted 0.1 units so the wheels start just above the ground.
            _vehicleRigidbody.MovePosition(nearestRestorePoint.position + Vector3.up * 0.1f);
            //Setting vehicle's velocity to zero
            _vehicleRigidbody.velocity = Vector3.zero;
            _vehicleRigidbody.angularVelocity = Vector3.zero;
            _vehicleCameraController.ResetSmoothFollowCamera();

            _carInput.SetCameraState((int)_vehicleCameraController.mode);
            _machineController.SetBlinkingState(true);
        }));
    }

    Transform GetNearestRestorePoint()
    {
        float nearestDist = 0f, shortestDistance = 999999f;
        // Falls back to the player spawner when the list is empty, or when every point is 999999
        // units or more away.
        Transform nearestPoint = GameController.Instance.playerSpawner.transform;
        foreach (Transform restorePoint in restorePoints)
        {
            nearestDist = Vector3.Distance(_busObject.transform.position, restorePoint.position);
            if (nearestDist < shortestDistance)
            {
                nearestPoint = restorePoint;
                shortestDistance = nearestDist;
            }
        }
        return nearestPoint;
    }

    void CraneServiceLoading(GameplayEvent.CraneService e)
    {
        craneLoader.SetActive(true);
        // Pauses all audio globally until CraneServiceLoadingDone.
        AudioListener.pause = true;
    }

    void CraneServiceLoadingDone()
    {
        if (!_vehicleRigidbody.useGravity)
            _vehicleRigidbody.useGravity = true;
        craneLoader.SetActive(false);
        AudioListener.pause = false;
    }

    void OnPayFuel(GameplayEvent.PayFuel eve)
    {
        // Fuel costs are deducted only in modes that charge for fuel.
        if (gameController.gameMode.IsPayBuyFuel())
        {
            Player player = gameController.player;
            player.cash -= eve.TotalPaid;
        }
    }

    void OnPayToll(GameplayEvent.TollPaid eve)
    {
        // Tolls are deducted only in modes that charge them.
        if (gameController.gameMode.IsPayToll())
        {
            Player player = gameController.player;
            player.cash -= eve.TotalPaid;
        }
    }

    /// <summary>
    /// Also serves as the error, cancel and close handler, so it hides the loader and restores
    /// audio as well. Removing a handler that is not subscribed has no effect.
    /// </summary>
    void RemoveTapdaqDelegates()
    {
        CraneServiceLoadingDone();
        TapdaqController.AdAvailable -= LoadAdSuccess;
        TapdaqController.AdNotAvailable -= LoadAdFailed;
        TapdaqController.AdDidDisplay -= CloseAdLoader;
        TapdaqController.OnRewarded -= OnVideoRewarded;
        TapdaqController.OnError -= RemoveTapdaqDelegates;
    }

    public void WatchRewardedAd()
    {
        serviceMenu.SetActive(false);

        // Remove-then-add keeps exactly one subscription of each when Retry calls this again.
        TapdaqController.AdAvailable -= LoadAdSuccess;
        TapdaqController.AdAvailable += LoadAdSuccess;

        TapdaqController.AdNotAvailable -= LoadAdFailed;
        TapdaqController.AdNotAvailable += LoadAdFailed;

        TapdaqController.AdDidDisplay -= CloseAdLoader;
        TapdaqController.AdDidDisplay += CloseAdLoader;

        TapdaqController.OnRewarded -= OnVideoRewarded;
        TapdaqController.OnRewarded += OnVideoRewarded;

        TapdaqController.OnError -= RemoveTapdaqDelegates;
        TapdaqController.OnError += RemoveTapdaqDelegates;

        // A ready video plays at once. Otherwise a cancelable loader is shown, and LoadAdSuccess
        // plays the ad once it loads.
        if (TapdaqController.IsRewardedVideoReady(string.Empty))
        {
            TapdaqController.ShowAd(TDAdType.TDAdTypeRewardedVideo, string.Empty);
        }
        else
        {
            CraneServiceLoading(new GameplayEvent.CraneService(null, null));
            EventManager.TriggerEvent(new UIEvent.ShowLoading("Loading ad", LoadingMode.Ad, cancelable: true, callOnCancel: RemoveTapdaqDelegates));
            TapdaqController.LoadAd(TDAdType.TDAdTypeRewardedVideo, string.Empty);
        }
    }
    
    void LoadAdSuccess(TDAdEvent e)
    {
        // Unsubscribes itself so a loaded ad is shown only once. The ad is skipped while this
        // object is inactive.
        TapdaqController.AdAvailable -= LoadAdSuccess;
        if (gameObject.activeSelf)
        {
            TapdaqController.ShowAd(e.GetTypeOfEvent(), string.Empty);
        }
    }

    void LoadAdFailed(TDAdEvent e)
    {
        if (e.IsRewardedVideoEvent())
        {
            // A failed rewarded video can fall back to an interstitial when the ad setting allows
            // it.
            if (GameController.Instance.database.adSetting.enableRvToInterFallback)
            {
                if (TapdaqController.IsInterstitialReady(string.Empty))
                {
                    // Unsubscribed before showing, so no further load failure is handled here.
                    TapdaqController.AdNotAvailable -= LoadAdFailed;
                    TapdaqController.ShowAd(TDAdType.TDAdTypeInterstitial, string.Empty);
                }
                else
                {
                    // The result arrives later: AdAvailable shows it, or a failure comes back as
                    // an interstitial event.
                    TapdaqController.LoadAd(TDAdType.TDAdTypeInterstitial, string.Empty);
                }
            }
            else
            {
                RemoveTapdaqDelegates();
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                PopRetryDialog();
            }
        }
        else if (e.IsInterstitialEvent())
        {
            // Failing the interstitial too ends the attempt and offers a retry.
            RemoveTapdaqDelegates();
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            PopRetryDialog();
        }
    }

    void PopRetryDialog()
    {
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
        {
            mode = PopupMode.Error,
            title = "Error",
            message = "Can't load ad",
            actions = new List<PopupAction>()
            {
                new PopupAction("Retry", WatchRewardedAd),
                new PopupAction("Close", RemoveTapdaqDelegates)
            }
        }));
    }

    void CloseAdLoader(TDAdEvent e)
    {
        TapdaqController.AdDidDisplay -= CloseAdLoader;
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
    }

    void OnVideoRewarded()
    {
        // The reward is the tow back to the restore point.
        TapdaqController.OnRewarded -= OnVideoRewarded;
        RemoveTapdaqDelegates();
        ResetToRestorePoint();
    }
}
