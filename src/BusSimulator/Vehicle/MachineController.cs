/*
 * Runs a bus's engine, lights, signals, door, reverse, wipers and strobes, and also its fuel tank.
 * Each of these systems is held as a VehicleState object. Its Enter applies the state, and its
 * HandleInput is polled every frame from Update while the vehicle is controllable. Awake caches
 * the sibling components and picks the starting fuel by game mode. Start resets the state fields
 * and enters most of them so the visuals match. StartEngine's coroutine later resumes signals,
 * physics and the fuel-drain coroutine. Fuel drains in proportion to speed until CheckFuel sees an
 * empty tank; it then pauses the game and offers refill popups whose callbacks restore a third of
 * capacity.
 */
using BusSimulator.Modules;
using BusSimulator.CustomEVP;
using System.Globalization;
using UnityEngine;

namespace BusSimulator.Vehicle
{
    /// <summary>
    /// Unity adds these components to the object if they are missing, so the matching GetComponent
    /// calls in GetComponents find them.
    /// </summary>
    [RequireComponent(typeof(EVP.VehicleController))]
    [RequireComponent(typeof(BUSSIDVehicleAudio))]
    [RequireComponent(typeof(BUSSIDRigidbodyPause))]
    [RequireComponent(typeof(BUSSIDVehicleVisualEffects))]
    public class MachineController : MonoBehaviour
    {
        /// <summary>
        /// Old buses show reverse through signalStates (see ResetGearSignal); only New buses poll
        /// and enter reverseStates.
        /// </summary>
        public enum Series
        {
            Old,
            New
        }

        /// <summary>
        /// The order matters: the numeric value indexes headlampStates, so Off=0, Near=1, Far=2 and
        /// Dim=3 must line up with the array built in Awake.
        /// </summary>
        public enum Headlamp
        {
            Off,
            Near,
            Far,
            Dim
        }

        public enum Wiper
        {
            Off,
            Intermittent,
            Medium
        }

        /// <summary>
        /// True only while currentStrobesStates holds the VehicleState.STROBES_ON object that
        /// ToggleStrobes assigns.
        /// </summary>
        public bool isStrobesOn { get { return currentStrobesStates == VehicleState.STROBES_ON; } }
        
        public BUSSIDVehicleVisualEffects vVisualEffects { get; set; }
        public EVP.VehicleController vController { get; set; }
        public BUSSIDVehicleAudio vAudio { get; set; }
        /// <summary>
        /// Read-only view of the tank level; this class writes fuel only through
        /// _currentValueSecure.
        /// </summary>
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat FuelLevel { get { return _currentValueSecure; } }
        /// <summary>
        /// Menentukan apakah sign (kiri/kanan/hazard) berkerlap-kerlip.
        /// Nilai true menunjukkan bahwa sign sedang berkelip, false sebaliknya.
        /// </summary>
        public bool IsBlinking { get { return _isBlinking; } }
        /// <summary>
        /// Status mesin kendaraan, memungkinkan memicu perubahan suara mesin, efek visual, dan aksi-aksi lainnya.
        /// Melakukan set properti ini akan ditangkap oleh method Enter milik class EngineState sesuai status baru mesin,
        /// yang nantinya akan secara otomatis dieksekusi oleh HandleInput.
        /// </summary>
        public VehicleState engineState
        {
            get
            {
                return _engineState;
            }

            set
            {
                // Assigning the current state again does nothing, so Enter runs only on a real
                // change; SetEngineState is the way to force a re-entry.
                if (_engineState != value)
                {
                    // The on-screen controller rig is hidden while the new state's Enter runs and
                    // shown again afterwards, but only when the player can control this vehicle.
                    if (vStandardInput.IsControllable)
                        _gc.uiController.controllerRig.SetActive(false);
                    // The field is updated before Enter, so anything reached from Enter that reads
                    // engineState already sees the new value.
                    _engineState = value;
                    _engineState.Enter(this);
                    if (vStandardInput.IsControllable)
                        _gc.uiController.controllerRig.SetActive(true);
                }
            }
        }
        public BUSSIDVehicleStandardInput standardInput { get { return vStandardInput; } }

        /// <summary>
        /// Default key bindings, shown read-only in the Inspector; headlampKey and strobeKey are
        /// polled directly in Update.
        /// </summary>
        [Header("Key Input")]
        [ReadOnly] public KeyCode turnEngineKey = KeyCode.O;
        [ReadOnly] public KeyCode leftSignalKey = KeyCode.Alpha1;
        [ReadOnly] public KeyCode rightSignalKey = KeyCode.Alpha2;
        [ReadOnly] public KeyCode hazardSignalKey = KeyCode.Alpha3;
        [ReadOnly] public KeyCode headlampKey = KeyCode.Alpha4;
        [ReadOnly] public KeyCode dimKey = KeyCode.Alpha5;
        [ReadOnly] public KeyCode strobeKey = KeyCode.Alpha6;
        [ReadOnly] public KeyCode changeGearKey = KeyCode.G;
        [ReadOnly] public KeyCode toggleDoorKey = KeyCode.T;
        [ReadOnly] public KeyCode wiperKey = KeyCode.LeftControl;

        /// <summary>
        /// True for forward gear; SyncAxisScale uses it to set the throttle and brake axes, and
        /// ResetGearSignal uses it to pick the signal state.
        /// </summary>
        [HideInInspector] public bool gearStateForward = true;
        public Series busSeries;
        /// <summary>
        /// Tank size in litres, used for every refill to a third of capacity, e.g. 200 gives about
        /// 66.67.
        /// </summary>
        [Header("Fuel")] public float capacity = 200;

        [HideInInspector]
        public bool inSPBU = false;

        /// <summary>
        /// prevRearState is a snapshot of rearStates taken whenever the headlamp settles on a
        /// non-Dim mode (see Update).
        /// </summary>
        public RearLight rearStates;

        public RearLight prevRearState;

        public SignalOff signalStates;

        public DoorClose doorStates;

        public ReverseOff reverseStates;
        public HeadlampOff currentHeadlampStates;
        public StrobesOff currentStrobesStates;

        /// <summary>
        /// Current headlamp mode; its int value indexes headlampStates. Changing it alone does not
        /// apply it until ResetHeadlamp runs.
        /// </summary>
        [HideInInspector] public Headlamp headlamp;
        [HideInInspector] public Wiper wiperMode;

        public WiperOff wiperState;

        public float meterPerLiter;  // Perhitungan dlm meter per Liter (m/L)
        /// <summary>
        /// Interval of the fuel-drain coroutine in real-time seconds, also used as the time factor
        /// in each usage step.
        /// </summary>
        public float updateInSeconds;
        /// <summary>
        /// Fuel in the tank, held as an anti-cheat ObscuredFloat; nothing here clamps it, so
        /// UpdateFuel can drive it below zero.
        /// </summary>
        private CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat _currentValueSecure;
        /// <summary>
        /// Nilai true menyatakan bahwa sign (kiri/kanan/hazard) sedang berkedip.
        /// </summary>
        private bool _isBlinking;
        // cache variables
        private GameController _gc;

        BUSSIDRigidbodyPause vBodyPause;
        BUSSIDVehicleStandardInput vStandardInput;
        BUSSIDVehicleCameraController vCameraController;

        /// <summary>
        /// False until a starting fuel value is known, and Update skips CheckFuel while it is
        /// false. This matters in career mode, where ResetFuel fills it in a backend callback.
        /// </summary>
        private bool _defaultFuelIsSet;
        /// <summary>
        /// Keeps CalculateUsage looping and lets CheckFuel act; it is cleared when the tank runs
        /// dry or StopFuelCalculation is called.
        /// </summary>
        private bool _fuelCalculation;
        /// <summary>
        /// Kept across calls and passed by reference to InputRig.GetAxisConfig in SyncAxisScale.
        /// </summary>
        private int gasAxisId;
        /// <summary>
        /// Litres used per metre, the reciprocal of meterPerLiter, computed in Start.
        /// </summary>
        private float perMeterConsumption;
        // hidden variables
        private HeadlampOff[] headlampStates;
        /// <summary>
        /// Last non-Dim headlamp mode, restored by RevertHeadlamp.
        /// </summary>
        private Headlamp prevHeadlamp;
        private VehicleState _engineState = VehicleState.ENGINE_OFF;

        private void Awake()
        {
            _defaultFuelIsSet = false;
            // Must run first, because _gc and the component references are used right below and by
            // every later method.
            GetComponents();

            headlampStates = new HeadlampOff[]
        {
            VehicleState.HEADLAMP_OFF,
            VehicleState.HEADLAMP_NEAR,
            VehicleState.HEADLAMP_FAR,
            VehicleState.HEADLAMP_DIM
        };

            // Career mode asks the backend for a reset when no saved fuel exists. Free and
            // multiplayer modes start with the saved LastFuel, or with a third of the tank when
            // none is saved (capacity 200 gives about 66.67).
            if (_gc.gameMode == GameMode.CAREER_MODE)
            {
                if (_gc.gameMode.LastFuel == JsonDatabase.GameplayData.EMPTY_FLOAT)
                {
                    // _currentValueSecure and _defaultFuelIsSet are set only inside ResetFuel's
                    // success callback, so the log below can show the value from before that
                    // callback.
                    ResetFuel();
                    Debug.Log($"career-empty fuel: {_currentValueSecure}");
                }
                else
                {
                    _currentValueSecure = _gc.gameMode.LastFuel;
                    _defaultFuelIsSet = true;
                    Debug.Log($"career-pref fuel: {_currentValueSecure}");
                }
            }
            else if (_gc.gameMode == GameMode.FREE_MODE)
            {
                if (_gc.gameMode.LastFuel == JsonDatabase.GameplayData.EMPTY_FLOAT)
                {
                    _currentValueSecure = 0.33333334f * capacity; // Ngisi 33% dari tangki
                    Debug.Log($"free-empty fuel: {_currentValueSecure}");
                }
                else
                {
                    _currentValueSecure = _gc.gameMode.LastFuel;
                    Debug.Log($"free-pref fuel: {_currentValueSecure}");
                }
                _defaultFuelIsSet = true;
            }
            else if (_gc.gameMode == GameMode.MULTIPLAYER_MODE)
            {
                if (_gc.gameMode.LastFuel == JsonDatabase.GameplayData.EMPTY_FLOAT)
                {
                    _currentValueSecure = 0.33333334f * capacity; // Ngisi 33% dari tangki
                    Debug.Log($"multiplayer-empty fuel: {_currentValueSecure}");
                }
                else
                {
                    _currentValueSecure = _gc.gameMode.LastFuel;
                    Debug.Log($"multiplayer-pref fuel: {_currentValueSecure}");
                }
                _defaultFuelIsSet = true;
            }
        }

        void Start()
        {
            // With meterPerLiter at 0 this float division yields infinity, so any movement would
            // empty the tank in one step.
            perMeterConsumption = 1f / meterPerLiter;
            _isBlinking = false;
            // sync states to match with initial state
            signalStates = VehicleState.SIGNAL_OFF;
            // Resets every state field to its starting object. Door, wiper and reverse are only
            // assigned, while headlamp, engine, signal, rear and strobes are entered below so
            // their visuals match.
            rearStates = VehicleState.REAR_OFF;
            doorStates = VehicleState.DOOR_CLOSE;
            wiperState = VehicleState.WIPER_OFF;
            reverseStates = VehicleState.REVERSE_OFF;
            currentStrobesStates = VehicleState.STROBES_OFF;
            // Applies whatever mode headlamp holds, so a starting mode chosen in the Inspector
            // takes effect.
            headlampStates[(int)headlamp].Enter(this);
            engineState.Enter(this);
            signalStates.Enter(this);
            rearStates.Enter(this);
            currentStrobesStates.Enter(this);
            // Baselines for the change tracking in Update and for RevertHeadlamp.
            prevHeadlamp = headlamp;
            prevRearState = rearStates;
            // Requires the main camera to carry BUSSIDVehicleCameraController, because
            // SyncAxisScale writes to it.
            vCameraController = Camera.main.GetComponent<BUSSIDVehicleCameraController>();
            Debug.Log($"Start machine controller: {_currentValueSecure}");
        }

        /// <summary>
        /// Setting DoSetFuel from outside, for example in the Inspector, writes DesiredFuel into
        /// the tank on the next Update and clears the flag.
        /// </summary>
        public bool DoSetFuel;
        public float DesiredFuel;

        void Update()
        {
            if (DoSetFuel)
            {
                DoSetFuel = false;
                _currentValueSecure = DesiredFuel;
            }
            // All per-frame input goes through the state objects, and only while this vehicle is
            // controllable.
            if (vStandardInput.IsControllable)
            {
                rearStates.HandleInput(this);
                signalStates.HandleInput(this);
                doorStates.HandleInput(this);
                // Reverse input is polled only on New buses; Old ones show reverse through
                // signalStates.
                if (busSeries == Series.New)
                {
                    reverseStates.HandleInput(this);
                }
                if (ControlFreak2.CF2Input.GetKeyDown(headlampKey))
                {
                    SwitchHeadlamp();
                }
                if (ControlFreak2.CF2Input.GetKeyDown(strobeKey))
                {
                    ToggleStrobes();
                }
                // The engine and headlamp states are polled after the direct key checks, so after
                // a headlamp key press the newly switched mode's state is the one polled here.
                _engineState.HandleInput(this);
                headlampStates[(int)headlamp].HandleInput(this);
                wiperState.HandleInput(this);
            }
            // The tank is not judged empty before its starting value has been loaded.
            if (_defaultFuelIsSet)
            { CheckFuel(); }
            // Tracks the last non-Dim mode. Switching from Far to Dim keeps prevHeadlamp as Far,
            // so RevertHeadlamp later restores Far; prevRearState is snapshotted at the same
            // moment.
            if (headlamp != prevHeadlamp)
            {
                if (headlamp != Headlamp.Dim)
                {
                    prevHeadlamp = headlamp;
                    prevRearState = rearStates;
                }
            }
            // While a turn or hazard signal blinks, the shared BLINKING state is advanced every
            // frame.
            if (_isBlinking)
            {
                VehicleState.BLINKING.Update(this);
            }
        }

        /// <summary>
        /// Sends a backend request with two callbacks. On success it stores the returned fuel and
        /// enables CheckFuel; on failure it shows an error popup whose only button exits the game.
        /// </summary>
        private void ResetFuel()
        {
            EventManager.TriggerEvent(new BackendEvent.ResetUserFuel((float currentFuel) =>
            {
                Debug.Log("Setelah direset, bensin sekarang jadi:" + currentFuel);
                _currentValueSecure = currentFuel;
                _defaultFuelIsSet = true;
            },
            () =>
            {
                EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
                {
                    mode = PopupMode.Error,
                    title = "fbwarning_title",
                    message = "warning_craneservice_error_offline",
                    actions = new System.Collections.Generic.List<PopupAction>()
                        {
                            new PopupAction(
                                "popup_ok",
                                () =>
                                {
                                    _gc.uiController.ExitGame();
                                })
                        }
                }));
            }));
        }

        #region PUBLIC METHODS

        #region FUEL CALCULATIONS
        /// <summary>
        /// The flag must be set before the coroutine starts, or its loop exits at once.
        /// </summary>
        public void StartFuelCalculation()
        {
            _fuelCalculation = true;
            StartCoroutine(CalculateUsage());
        }

        /// <summary>
        /// Does not stop the coroutine directly; CalculateUsage sees the cleared flag after its
        /// current wait and ends.
        /// </summary>
        public void StopFuelCalculation()
        {
            _fuelCalculation = false;
        }

        /// <summary>
        /// Drains fuel in steps of updateInSeconds of real time, so Time.timeScale does not affect
        /// the drain rate.
        /// </summary>
        System.Collections.IEnumerator CalculateUsage()
        {
            while (_fuelCalculation)
            {
                // While the game is paused it yields one frame at a time without consuming fuel.
                if (_gc.GameState != GameState.ON_PAUSED)
                {
                    // Distance covered in the step times litres per metre. For example, speed 10,
                    // updateInSeconds 0.5 and meterPerLiter 1000 give 10 × 0.5 × 0.001 = 0.005
                    // litres. Abs makes driving in reverse use fuel as well.
                    var usage = Mathf.Abs(vController.speed) * updateInSeconds * perMeterConsumption;
                    UpdateFuel(usage * -1);
                    yield return new WaitForSecondsRealtime(updateInSeconds);
                }
                else
                {
                    yield return null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Ignored while this component is disabled. Otherwise it flips between ENGINE_ON and
        /// ENGINE_OFF through the engineState setter, which runs the new state's Enter.
        /// </summary>
        public void SwitchEngine()
        {
            if (!enabled)
            {
                return;
            }
            if (engineState == VehicleState.ENGINE_ON)
            {
                engineState = VehicleState.ENGINE_OFF;
            }
            else
            {
                engineState = VehicleState.ENGINE_ON;
            }
        }

        public void SwitchHeadlamp()
        {
            if (!enabled)
            {
                return;
            }
            // Cycles by enum value and wraps when the value reaches headlampStates.Length - 1,
            // which is 3. So the order is Off → Near → Far → Off, and this path never lands on
            // Dim.
            ++headlamp;
            if ((int)headlamp >= (headlampStates.Length - 1))
            {
                headlamp = Headlamp.Off;
            }
            ResetHeadlamp();
        }

        public void ToggleStrobes()
        {
            if (!enabled)
            {
                return;
            }
            // Flips between the two strobe objects and enters the new one at once.
            currentStrobesStates = (currentStrobesStates == VehicleState.STROBES_ON) ? VehicleState.STROBES_OFF : VehicleState.STROBES_ON;
            currentStrobesStates.Enter(this);
        }

        /// <summary>
        /// Only changes headlamp; the matching state's Enter runs only if ResetHeadlamp is called
        /// afterwards.
        /// </summary>
        public void RevertHeadlamp()
        {
            headlamp = prevHeadlamp;
        }

        /// <summary>
        /// Enters the state object for the current headlamp value.
        /// </summary>
        public void ResetHeadlamp()
        {
            headlampStates[(int)headlamp].Enter(this);
        }

        public void SyncAxis()
        {
            SyncAxisScale();
        }

        #endregion

        #region PROTECTED METHODS

        protected void SyncAxisScale()
        {
            // When no ControlFreak2 rig is active, nothing below changes.
            ControlFreak2.InputRig currentRig = ControlFreak2.CF2Input.activeRig;
            if (currentRig != null)
            {
                ControlFreak2.InputRig.AxisConfig gearStateAxis = currentRig.GetAxisConfig(vStandardInput.throttleAndBrakeAxis, ref gasAxisId);
                if (gearStateAxis != null)
                {
                    // A scale of -1 inverts the combined throttle/brake axis while in reverse
                    // gear.
                    gearStateAxis.scale = (gearStateForward) ? 1 : -1;

                }
                vStandardInput.separateReverse = !gearStateForward; // jika maju staterevearce false dan sebaliknya
                // Forward gear uses Fire2 for throttle and Fire3 for brake; reverse gear swaps the
                // two names.
                if (gearStateForward)
                {
                    vStandardInput.throttleAxis = "Fire2";
                    vStandardInput.brakeAxis = "Fire3";
                }
                else
                {
                    vStandardInput.throttleAxis = "Fire3";
                    vStandardInput.brakeAxis = "Fire2";
                }
                // Tells the follow camera which axis is now the throttle; this relies on
                // vCameraController having been set in Start.
                vCameraController.smoothFollow.throttleActive = vStandardInput.throttleAxis;
            }
        }

        /// <summary>
        /// Manggil daftar component-component yg nempel di child object namun hanya diperlukan.
        /// </summary>
        private void GetComponents()
        {
            // Cached once from Awake; every later use of these fields depends on this.
            _gc = GameController.Instance;
            vStandardInput = GetComponent<BUSSIDVehicleStandardInput>();
            vController = GetComponent<EVP.VehicleController>();
            vAudio = GetComponent<BUSSIDVehicleAudio>();
            vBodyPause = GetComponent<BUSSIDRigidbodyPause>();
            vVisualEffects = GetComponent<BUSSIDVehicleVisualEffects>();
        }

        #endregion

        public void UpdateFuel(float value)
        {
            // Adds a signed amount, so negative values drain; there is no lower bound.
            _currentValueSecure = (float)_currentValueSecure + value;
        }

        public void SetFuel(float value)
        {
            _currentValueSecure = value;
        }

        private void CheckFuel()
        {
            if (_fuelCalculation)
            {
                // Rounds to one decimal before comparing. For example, 0.04 → RoundToInt(0.4) = 0
                // counts as empty, while 0.06 → RoundToInt(0.6) = 1 → 0.1 keeps running; negative
                // fuel always counts as empty.
                if (Mathf.RoundToInt((float)_currentValueSecure * 10f) / 10f <= 0)    // Bensin habis
                {
                    var popup = new PopupParam();
                    popup.mode = PopupMode.Notification;
                    popup.title = "fuelrunout_title";
                    popup.message = "popupmessage_fuelrunout";
                    popup.actions = new System.Collections.Generic.List<PopupAction>();
                    PopupAction.ButtonImage fuelEmptyImage = new PopupAction.ButtonImage();
                    fuelEmptyImage.spriteName = "icon_play";
                    fuelEmptyImage.position = new Vector2(-28f, 0f);
                    fuelEmptyImage.size = new Vector2(20f, 20f);
                    // Only career mode offers the ad-based refill button.
                    if (_gc.gameMode == GameMode.CAREER_MODE)
                    {
                        var exchangeByVideo = new PopupAction("popup_paymentalt_ad", () =>
                        {
                            TriggerFuelRunOut();
                        }, false, false, new Color32(0, 188, 32, 255), fuelEmptyImage, true);
                        popup.actions.Add(exchangeByVideo);
                    }
                    string fuelEmptyMessage = string.Empty;

                    if (_gc.gameMode.IsPayFuelExchange())
                    {
                        // The transaction price is formatted with Indonesian digit grouping, so
                        // 5000 becomes "Rp 5.000".
                        fuelEmptyMessage = "Rp " + string.Format(new CultureInfo("id-ID"), "{0:N0}", Database.GetTransactionData("ExchangeEmptyFuel").Value);
                    }
                    else
                    {
                        fuelEmptyMessage = GameController.Instance.GetLanguage("popup_paymentalt_free");
                    }
                    var exchangeByMoney = new PopupAction(
                        GameController.Instance.GetLanguage("popup_paymentalt_money") + "\n(" + fuelEmptyMessage + ")",
                        () =>
                        {
                            ExchangeEmptyFuel();
                        },
                        false, false, null, null, false);
                    popup.actions.Add(exchangeByMoney);
                    var exit = new PopupAction(
                        "popup_exit",
                        () =>
                        {
                            EventManager.TriggerEvent(new GameplayEvent.GameOver());
                        }
                    );
                    popup.actions.Add(exit);
                    EventManager.TriggerEvent(new UIEvent.ShowPopup(popup));
                    // Clearing the flag ends the drain loop and keeps this check from showing the
                    // popup again on the next frame.
                    StopFuelCalculation();
                    _gc.GameState = GameState.ON_PAUSED;
                }
            }
        }

        /// <summary>
        /// The paid path charges through the backend and retries on failure, while the free path
        /// refills at once. Both refill to a third of capacity and restart the drain.
        /// </summary>
        private void ExchangeEmptyFuel()
        {
            if (_gc.gameMode.IsPayFuelExchange())
            {
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                EventManager.TriggerEvent(new GameplayEvent.MoneyExchangeEmptyFuel((bool isSuccess) =>
                {
                    if (isSuccess)
                    {
                        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                        StartFuelCalculation();
                        SetFuel(0.33333334f * capacity);
                        float moneyForFuel = Database.GetTransactionData("ExchangeEmptyFuel").Value;
                        var player = GameController.Instance.player;
                        // The local cash balance is reduced by the same transaction price,
                        // truncated to int.
                        player.cash -= (int)moneyForFuel;
                    }
                    else
                    {
                        // A false result and the error callback both show the same retry/exit
                        // popup, and retry calls this method again.
                        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
                        {
                            mode = PopupMode.Notification,
                            title = "fbwarning_title",
                            message = "popup_exchangefuel_failed",
                            actions = new System.Collections.Generic.List<PopupAction>()
                            {
                                new PopupAction("popup_tryagain", () =>
                                {
                                    ExchangeEmptyFuel();
                                }),
                                new PopupAction("popup_exit", () =>
                                {
                                    EventManager.TriggerEvent(new GameplayEvent.GameOver());
                                })
                            }
                        }));
                    }
                },
                () =>
                {
                    EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                    EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
                    {
                        mode = PopupMode.Notification,
                        title = "fbwarning_title",
                        message = "popup_exchangefuel_failed",
                        actions = new System.Collections.Generic.List<PopupAction>()
                        {
                            new PopupAction("popup_tryagain", () =>
                            {
                                ExchangeEmptyFuel();
                            }),
                            new PopupAction("popup_exit", () =>
                            {
                                EventManager.TriggerEvent(new GameplayEvent.GameOver());
                            })
                        }
                    }));
                }
                ));
            }
            else
            {
                // Free exchange makes no backend call, and the tank gets a third of capacity right
                // away.
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                StartFuelCalculation();
                SetFuel(0.33333334f * capacity);
            }
        }

        /// <summary>
        /// Ad-based refill, offered by CheckFuel only in career mode.
        /// </summary>
        private void TriggerFuelRunOut()
        {
            EventManager.TriggerEvent(new UIEvent.ShowLoading("process fuel run out", LoadingMode.Plain, true));
            EventManager.TriggerEvent(new GameplayEvent.FuelRunOut(() =>
            {
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
                {
                    mode = PopupMode.Notification,
                    title = "complete_title",
                    message = "popup_fuel_ad_exchanged",
                    actions = new System.Collections.Generic.List<PopupAction>()
                    {
                        new PopupAction("popup_ok", () =>
                        {
                            // Fuel is restored only when the player confirms this popup, not at
                            // the moment the backend reports success.
                            SetFuel(0.33333334f * capacity);
                            StartFuelCalculation();
                        })
                    }
                    }));
            },
            () =>
            {
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
                {
                    mode = PopupMode.Error,
                    title = "fbwarning_title",
                    message = "warning_fuelrunout_error",
                    actions = new System.Collections.Generic.List<PopupAction>()
                    {
                        new PopupAction("popup_tryagain", () =>
                        {
                            // Retry repeats the whole request, while cancel ends the game.
                            TriggerFuelRunOut();
                        }),
                        new PopupAction("popup_cancel", () =>
                        {
                            EventManager.TriggerEvent(new GameplayEvent.GameOver());
                        })
                    }
                }));
            }));
        }

        public void StopEngine()
        {
            // Freezes the bus through BUSSIDRigidbodyPause, then fades the engine sound over two
            // seconds if audio exists.
            vBodyPause.SetPause(true);
            if (vAudio != null)
            {
                var fadeTime = 2f;
                vAudio.DoEngineStopAudio(fadeTime);
            }
        }

        public void StartEngine()
        {
            // Unity cannot start a coroutine on an inactive object, so the start sequence is
            // skipped while the bus is inactive in the hierarchy.
            if (this.gameObject.activeInHierarchy) StartCoroutine(StartEngineProcess());
        }

        /// <summary>
        /// Timeline: headlamps are forced off for 0.9 s while the start sound plays, then restored.
        /// After another 1.6 s (2.5 s total), signals, reverse, engine sound, physics and fuel
        /// drain resume, unless the engine was turned off meanwhile.
        /// </summary>
        System.Collections.IEnumerator StartEngineProcess()
        {
            vAudio.DoEngineStartAudio();
            var oldState = headlamp;    // seharusnya kondisi lampu sebelum engine dimatikan, contoh engine dimatikan lampu dlm kondisi Far, maka disimpan di oldState
            headlamp = Headlamp.Off;    // lampu mati selama proses start engine
            ResetHeadlamp();
            yield return new WaitForSeconds(0.9f);
            headlamp = oldState;
            ResetHeadlamp();    // hidupkan lampu setelah mesin aktif kembali atau kondisi yg sebelumnya
            yield return new WaitForSeconds(1.6f);
            if (engineState != VehicleState.ENGINE_ON) yield break;
            ResetGearSignal();  // seharusnya kondisi gear signal seperti pada kondisi mesin mati
            signalStates.Enter(this);
            // Reverse is re-entered only for New buses, matching the polling in Update.
            if (busSeries == Series.New)
            {
                reverseStates.Enter(this);
            }
            vAudio.TurnEngineSound(true);
            vBodyPause.pause = false;
            StartFuelCalculation();
        }

        /// <summary>
        /// With isGearChanged false, the Old-bus signal is rebuilt from the gear alone. With true,
        /// it only swaps between SIGNAL_OFF and SIGNAL_REVERSE, so an active turn or hazard signal
        /// survives a gear change.
        /// </summary>
        public void ResetGearSignal(bool isGearChanged = false)
        {
            if (busSeries == Series.Old)
            {
                if (!isGearChanged) // cuma bilang, apakah gear berubah
                {
                    if (gearStateForward)
                    {
                        signalStates = VehicleState.SIGNAL_OFF;
                    }
                    else
                    {
                        signalStates = VehicleState.SIGNAL_REVERSE;
                    }
                }
                else
                {
                    if (gearStateForward && signalStates == VehicleState.SIGNAL_REVERSE)
                    {
                        signalStates = VehicleState.SIGNAL_OFF;
                    }
                    else if (!gearStateForward && signalStates == VehicleState.SIGNAL_OFF)
                    {
                        signalStates = VehicleState.SIGNAL_REVERSE;
                    }
                }
            }
            else
            {
                // New buses keep reverse in reverseStates, so their signal always resets to off.
                signalStates = VehicleState.SIGNAL_OFF;
            }
        }

        /// <summary>
        /// Menentukan apakah sign (kiri/kanan/hazard) berkedip atau tidak.
        /// </summary>
        public void SetBlinkingState(bool on)
        {
            _isBlinking = on;
            // Turning blinking off only stops the per-frame BLINKING.Update calls; no state is
            // entered.
            if (on)
            {
                VehicleState.BLINKING.Enter(this);
            }
        }

        public void RandomFuelCrypto()
        {
            // Re-encrypts the stored fuel under a fresh random key without changing its value.
            _currentValueSecure.RandomizeCryptoKey();
            _currentValueSecure.ApplyNewCryptoKey();
            FuelLevel.ApplyNewCryptoKey();
        }

        /// <summary>
        /// Unlike the engineState setter, this always enters the state, even when it is unchanged.
        /// It hides the controller rig only when asked, rather than based on controllability.
        /// </summary>
        public void SetEngineState(VehicleState value, bool ignoreControllerRig = false)
        {
            if (ignoreControllerRig)
                _gc.uiController.controllerRig.SetActive(false);
            _engineState = value;
            _engineState.Enter(this);
            if (ignoreControllerRig)
                _gc.uiController.controllerRig.SetActive(true);
        }
    }
}
