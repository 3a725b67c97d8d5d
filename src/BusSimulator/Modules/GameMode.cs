/*
 * Keeps a per-mode save of an unfinished bus trip, along with the rules that differ by mode. Each
 * subclass constructor sets its own prefs keys, and the base class then reads, fills, writes and
 * deletes the route, state, fuel and rain snapshots under those keys. During play, SetState,
 * SetRoute, SetRain and SetRestorePoint copy live scene values into the _last fields. SaveState
 * and SaveRoute write them out, and LoadGameplayState reads them back. Enter copies _lastState
 * into _startState, so later SetState calls add this session's time and speed to the saved ones.
 */
using BusSimulator.Modules;
using CodeStage.AntiCheat.ObscuredTypes;
using Fabric.Answers;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BusSimulator.Modules
{
    public class GameMode
    {
        #region GAME MODE INSTANCE
        /// <summary>
        /// The three shared instances outlive scene loads, so their fields carry a trip between
        /// menu and gameplay. Callers test the active mode by reference, as in gameMode ==
        /// GameMode.CAREER_MODE, which matches only these objects.
        /// </summary>
        public static FreeMode FREE_MODE = new FreeMode();
        public static CareerMode CAREER_MODE = new CareerMode();
        public static MultiplayerMode MULTIPLAYER_MODE = new MultiplayerMode();
        /// <summary>
        /// Run by the continue button of ShowContinueGamePopup. The delegate's value is read when
        /// the popup is built, so it has to be assigned before that call; a later assignment
        /// doesn't reach a popup already built.
        /// </summary>
        public Action OnContinue;
        #endregion

        #region Keys
        /// <summary>
        /// Prefs keys, null until a subclass constructor sets them. Save tests its argument against
        /// each one with separate ifs, so within a mode they have to differ, or one call would
        /// write several entries under one key.
        /// </summary>
        protected string _routeKey;
        protected string _fuelKey;
        protected string _stateKey;
        protected string _rainKey;

        /// <summary>
        /// fabricKey names the level in the Answers start and end events; popupNotice is the
        /// message key of the continue popup.
        /// </summary>
        protected string fabricKey;
        protected string popupNotice;
        #endregion

        #region Last Data
        /// <summary>
        /// In-memory copy of the trip. LoadGameplayState fills it from prefs, the Set methods fill
        /// it from the scene, and Save writes it out.
        /// </summary>
        protected JsonDatabase.GameplayRoute _lastRoute;
        protected JsonDatabase.GameplayState _lastState;
        /// <summary>
        /// EMPTY_FLOAT here means no fuel level has been captured or loaded yet.
        /// </summary>
        protected ObscuredFloat _lastFuel;
        protected JsonDatabase.RainData _lastRainData;
        protected JsonDatabase.PassengerData _lastPassengerData;
        /// <summary>
        /// The state as the session found it (Enter): a resumed trip's earlier part, counted once in
        /// the trip's time and average speed, or an empty state for a new trip.
        /// </summary>
        protected JsonDatabase.GameplayState _startState = new JsonDatabase.GameplayState();
        #endregion

        /// <summary>
        /// Gives every snapshot an empty object, so the Set methods can write into them before
        /// anything is loaded.
        /// </summary>
        public GameMode()
        {
            _lastRoute = new JsonDatabase.GameplayRoute();
            _lastState = new JsonDatabase.GameplayState();
            _lastFuel = JsonDatabase.GameplayData.EMPTY_FLOAT;
            _lastRainData = new JsonDatabase.RainData();
            _lastPassengerData = new JsonDatabase.PassengerData();
        }

        public JsonDatabase.GameplayRoute LastRoute
        {
            get { return _lastRoute; }
            set { _lastRoute = value; }
        }

        public JsonDatabase.GameplayState LastState
        {
            get { return _lastState; }
            set { _lastState = value; }
        }

        public JsonDatabase.GameplayState StartState
        {
            get { return _startState; }
        }

        public ObscuredFloat LastFuel
        {
            get { return _lastFuel; }
        }

        public JsonDatabase.RainData LastRainData
        {
            get { return _lastRainData; }
        }

        public JsonDatabase.PassengerData LastPassengerData
        {
            get { return _lastPassengerData; }
        }

        /// <summary>
        /// Counts a trip as unfinished only when a non-zero position and a track index other than
        /// EMPTY_INT were both saved. ShowContinueGamePopup uses the same test to decide whether to
        /// offer continuing.
        /// </summary>
        public virtual bool IsFinished()
        {
            if (_lastState.worldPosition != Vector3.zero && _lastRoute.trackIndex != JsonDatabase.GameplayData.EMPTY_INT)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each entry is read only if its key exists, so a missing entry leaves the field as it
        /// was, whether that is the constructor's empty object or an earlier load. A found entry
        /// replaces the whole object with a freshly parsed one.
        /// </summary>
        public virtual void LoadGameplayState()
        {
            if (ObscuredPrefs.HasKey(_fuelKey))
            {
                _lastFuel = ObscuredPrefs.GetFloat(_fuelKey, JsonDatabase.GameplayData.EMPTY_FLOAT);
            }

            if (ObscuredPrefs.HasKey(_routeKey))
            {
                _lastRoute = JsonUtility.FromJson<JsonDatabase.GameplayRoute>(ObscuredPrefs.GetString(_routeKey));
            }

            if (ObscuredPrefs.HasKey(_stateKey))
            {
                _lastState = JsonUtility.FromJson<JsonDatabase.GameplayState>(ObscuredPrefs.GetString(_stateKey));
            }

            if (ObscuredPrefs.HasKey(_rainKey))
            {
                _lastRainData = JsonUtility.FromJson<JsonDatabase.RainData>(PlayerPrefs.GetString(_rainKey));
            }
        }

        public virtual void Enter()
        {
            // The JSON round trip gives _startState its own object. A plain assignment would share
            // it, so SetState's writes would also move the baseline it adds to. With 100 saved,
            // calls at level times 30 and then 40 would give 130 and then 170 instead of 140.
            _startState = JsonUtility.FromJson<JsonDatabase.GameplayState>(JsonUtility.ToJson(_lastState));
            Answers.LogLevelStart(fabricKey);
        }

        /// <summary>
        /// Logs a level end only when the game was running or paused. Setting NOT_STARTED runs that
        /// state's Enter through the GameController setter, and SaveState then writes fuel, state
        /// and rain; only SaveRoute writes the route.
        /// </summary>
        public virtual void Exit()
        {
            if (GameController.Instance.GameState == GameState.ON_PAUSED || GameController.Instance.GameState == GameState.ON_GOING)
            {
                Answers.LogLevelEnd(fabricKey, null, null);
            }

            GameController.Instance.GameState = GameState.NOT_STARTED;
            SaveState();
        }

        //Save the rain state
        public void SetRain(RainGenerator generator)
        {
            // Copies into memory only; nothing reaches prefs until SaveState writes the rain key.
            _lastRainData.targetState = generator.TargetState;
            _lastRainData.currentState = generator.CurrentState;
            _lastRainData.timeToRain = generator.timeToRain;
            _lastRainData.timeToChange = generator.timeToChange;
            _lastRainData.rainDuration = generator.rainDuration;
            _lastRainData.isStorm = generator.isStorm;
            _lastRainData.timeToLightning = generator.LightningTime;
        }

        /// <summary>
        /// Stores city names rather than city objects, plus the gate arrays of the visit record.
        /// These stay in memory until SaveRoute.
        /// </summary>
        public void SetRoute(RouteSceneController sceneControl)
        {
            _lastRoute.sourceCity = sceneControl.SourceCity.Name;
            _lastRoute.destinationCity = sceneControl.DestinationCity.Name;
            _lastRoute.trackIndex = sceneControl.TrackIndex;
            _lastRoute.enterGate = sceneControl.GateVisited.GetEnterGateArray();
            _lastRoute.exitGate = sceneControl.GateVisited.GetExitGateArray();
        }

        /// <summary>
        /// passengerController is not read here; CareerMode's override uses it. The bus has to
        /// carry the MachineController and BusSpeedAnalyzer components read below.
        /// </summary>
        public virtual void SetState(RouteSceneController sceneControl, GameObject bus, DayNightController tod, PassengerController passengerController)
        {
            //World Position
            Transform busTransform = bus.GetComponent<Transform>();
            BusSimulator.Vehicle.MachineController machineController = bus.GetComponent<BusSimulator.Vehicle.MachineController>();
            BusSpeedAnalyzer speedAnalyzer = bus.GetComponent<BusSpeedAnalyzer>();

            // While the scene controller reports loading, the position comes from the last visited
            // gate, 15 units along its portal's forward direction. With no such gate or portal,
            // the earlier saved position is left as it was.
            if (sceneControl.IsLoading)
            {
                Core.Gate lastVisitGate = sceneControl.GateVisited.GetLastVisited(false);

                if (lastVisitGate != null)
                {
                    if (lastVisitGate.portal != null)
                    {
                        _lastState.worldPosition = lastVisitGate.position + lastVisitGate.portal.transform.forward * 15f;
                    }
                }
            }
            else
            {
                _lastState.worldPosition = busTransform.position;
            }
            // Rotation is taken from the bus in both branches.
            _lastState.worldEulerAngles = busTransform.eulerAngles;

            _lastState.cycleTime = tod.currentCycleTime;
            _lastState.fullDayDelta = tod.fullDayDelta;
            _lastFuel = machineController.FuelLevel;

            // A new trip stores the level time, and a resumed one adds it to the time saved before
            // this session. For example, 100 saved plus a level time of 30 gives 130.
            _lastState.travelDur = _startState.travelDur == JsonDatabase.GameplayData.EMPTY_FLOAT ? Time.timeSinceLevelLoad : _startState.travelDur + Time.timeSinceLevelLoad;
            // Keeps the larger of the saved maximum and this session's, so a slower session never
            // lowers it: a saved 90 and a session 70 keep 90.
            _lastState.maxSpeed = (speedAnalyzer.MaxSpeed > _lastState.maxSpeed) ? speedAnalyzer.MaxSpeed : _lastState.maxSpeed;

            if (_startState.avgSpeed != JsonDatabase.GameplayData.EMPTY_FLOAT)
            {
                // Averages the value saved before this session with this session's, so 40 and 60
                // give 50 and the latest session weighs as much as all earlier ones.
                _lastState.avgSpeed = (_startState.avgSpeed + speedAnalyzer.AverageSpeed) / 2;
            }
            else
            {
                // New trip with no earlier average, so this session's average stands alone.
                _lastState.avgSpeed = speedAnalyzer.AverageSpeed;
            }
        }

        /// <summary>
        /// While loading, uses the same gate rule as SetState, with the rotation taken from the
        /// bus. Otherwise both position and rotation come from the restore point's Get() result.
        /// </summary>
        public virtual void SetRestorePoint(RouteSceneController sceneControl, GameObject bus, RestorePoint point)
        {
            //World Position
            Transform busTransform = bus.GetComponent<Transform>();

            if (sceneControl.IsLoading)
            {
                Core.Gate lastVisitGate = sceneControl.GateVisited.GetLastVisited(false);
                if (lastVisitGate != null)
                {
                    if (lastVisitGate.portal != null)
                    {
                        _lastState.restorePosition = lastVisitGate.position + lastVisitGate.portal.transform.forward * 15f;
                    }
                }
                _lastState.restoreEulerAngles = busTransform.eulerAngles;
            }
            else
            {
                _lastState.restorePosition = point.Get().position;
                _lastState.restoreEulerAngles = point.Get().eulerAngles;
            }
        }

        /// <summary>
        /// Writes just the entry whose key equals the argument. Rain goes through the database
        /// helper on GameController, not ObscuredPrefs. Subclasses call this first and then handle
        /// their own keys.
        /// </summary>
        protected virtual void Save(string key)
        {
            if (key == _fuelKey)
            {
                ObscuredPrefs.SetFloat(key, _lastFuel);
            }

            if (key == _routeKey)
            {
                string json = JsonUtility.ToJson(_lastRoute);
                ObscuredPrefs.SetString(key, json);
            }

            if (key == _stateKey)
            {
                string json = JsonUtility.ToJson(_lastState);
                ObscuredPrefs.SetString(key, json);
            }

            if (key == _rainKey)
            {
                string json = JsonUtility.ToJson(_lastRainData);
                GameController.Instance.database.SetJsonToPlayerPrefs(key, json, false);
            }
        }

        /// <summary>
        /// The route is not part of this set; SaveRoute writes it.
        /// </summary>
        public virtual void SaveState()
        {
            Save(_fuelKey);
            Save(_stateKey);
            Save(_rainKey);
        }

        public void SaveRoute()
        {
            Save(_routeKey);
        }

        /// <summary>
        /// Shows nothing unless the IsFinished test finds an unfinished trip. Continue runs
        /// OnContinue, restart opens ShowConfirm, and closing goes back one menu.
        /// </summary>
        public virtual void ShowContinueGamePopup()
        {
            if (_lastState.worldPosition != Vector3.zero && _lastRoute.trackIndex != JsonDatabase.GameplayData.EMPTY_INT)
            {
                EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
                {
                    mode = PopupMode.Notification,
                    title = "fbwarning_title",
                    message = popupNotice,
                    actions = new List<PopupAction>
                    {
                    new PopupAction("popup_contCareer", OnContinue, false, false, null, null, true),
                    new PopupAction("popup_restartCareer", ShowConfirm,false, false, null, null, true)
                    },
                    showCloseButton = true,
                    closeAction = () =>
                    {
                        TitleScreenController.Instance.menuHolder.Goback();
                    }
                }));
            }
        }

        /// <summary>
        /// Second step before wiping the save. The yes button is bound to the virtual ResetState,
        /// so in CareerMode the override runs and passenger data is cleared too; no and close both
        /// go back one menu.
        /// </summary>
        private void ShowConfirm()
        {
            EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam()
            {
                mode = PopupMode.Notification,
                title = "confirmationdialogue_areyousure",
                message = "popup_resethistory",
                actions = new List<PopupAction>
                {
                    new PopupAction("popup_yes", ResetState, false, false, null, null, true),
                    new PopupAction("popup_no", ()=> { TitleScreenController.Instance.menuHolder.Goback(); }, false, false, null, null, true)
                },
                showCloseButton = true,
                closeAction = () =>
                {
                    TitleScreenController.Instance.menuHolder.Goback();
                }
            }));
        }

        //Be carefull when calling this method
        public virtual void ResetState()
        {
            // Deletes the stored entries, then resets the in-memory objects. The rain entry is
            // deleted through PlayerPrefs.
            ObscuredPrefs.DeleteKey(_fuelKey);
            ObscuredPrefs.DeleteKey(_routeKey);
            ObscuredPrefs.DeleteKey(_stateKey);
            PlayerPrefs.DeleteKey(_rainKey);

            _lastFuel = JsonDatabase.GameplayData.EMPTY_FLOAT;
            _lastRoute.Reset();
            _lastState.Reset();
            _lastRainData.Reset();
        }

        /// <summary>
        /// Does nothing in the base class; each mode forwards to its own start call on the title
        /// screen.
        /// </summary>
        public virtual void StartGame(bool isContinue = false, Action onStart = null, Action onError = null)
        {

        }

        //payment
        public virtual bool IsPayFuelExchange()
        {
            // Default for every cost check: charged unless a mode overrides it.
            return true;
        }

        public virtual bool IsPayToll()
        {
            return true;
        }

        public virtual bool IsPayBuyFuel()
        {
            return true;
        }

        public virtual bool IsPayCrane()
        {
            return true;
        }
    }

    /// <summary>
    /// Free mode uses its own keys and, of the four costs, charges only for the crane.
    /// </summary>
    public class FreeMode : GameMode
    {
        public FreeMode()
        {
            _routeKey = "fRoute";
            _stateKey = "fState";
            _fuelKey = "fFuelSecure";
            _rainKey = "fRain";

            fabricKey = "FreeMode";
            popupNotice = "warning_contFree";
        }

        /// <summary>
        /// onStart and onError are not passed on here.
        /// </summary>
        public override void StartGame(bool isContinue = false, Action onStart = null, Action onError = null)
        {
            TitleScreenController.Instance.StartGamev2(isContinue);
        }

        public override bool IsPayFuelExchange()
        {
            return false;
        }

        public override bool IsPayToll()
        {
            return false;
        }

        public override bool IsPayBuyFuel()
        {
            return false;
        }

        public override bool IsPayCrane()
        {
            return true;
        }

        /// <summary>
        /// base.Exit sets NOT_STARTED while playerBus still exists, so that state's Enter still
        /// gets the bus's pause component. ClearGameResidue then destroys and nulls the session
        /// objects.
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            GameController.Instance.ClearGameResidue();
        }
    }

    /// <summary>
    /// Career mode also saves the passengers on board, the waiting spawner state and the drops per
    /// city, under one more key.
    /// </summary>
    public class CareerMode : GameMode
    {
        private string _passengerDataKey;

        public CareerMode()
        {
            _routeKey = "cRoute";
            _stateKey = "cState";
            _fuelKey = "cFuelSecure";
            _rainKey = "cRain";
            _passengerDataKey = "cPassengerData";
            fabricKey = "CareerMode";
            popupNotice = "warning_contCareer";
        }

        public string KEY_PASSENGER_DATA { get { return _passengerDataKey; } }

        /// <summary>
        /// Passenger data is parsed with the PlayFab JsonWrapper, and Save writes it with the same
        /// wrapper, so both sides have to change together.
        /// </summary>
        public override void LoadGameplayState()
        {
            base.LoadGameplayState();
            if (ObscuredPrefs.HasKey(_passengerDataKey))
            {
                _lastPassengerData = PlayFab.Json.JsonWrapper.DeserializeObject<JsonDatabase.PassengerData>(ObscuredPrefs.GetString(_passengerDataKey));
            }
        }

        /// <summary>
        /// The base handles the shared keys; this adds the passenger entry.
        /// </summary>
        protected override void Save(string key)
        {
            base.Save(key);
            if (key == _passengerDataKey)
            {
                string json = PlayFab.Json.JsonWrapper.SerializeObject(_lastPassengerData);
                ObscuredPrefs.SetString(_passengerDataKey, json);
            }
        }

        public override void SaveState()
        {
            base.SaveState();
            Save(_passengerDataKey);
        }

        /// <summary>
        /// The four passenger collections are cleared before refilling, so repeated saves don't
        /// pile up entries. With a null controller they stay empty.
        /// </summary>
        public override void SetState(RouteSceneController sceneControl, GameObject bus, DayNightController tod, PassengerController passengerController)
        {
            base.SetState(sceneControl, bus, tod, passengerController);

            _lastPassengerData.passengerStates.Clear();
            _lastPassengerData.passengerSpawnerStates.Clear();
            _lastPassengerData.passengerDroppedPerCity.Clear();
            _lastPassengerData.visitedCityTerminals.Clear();

            if (passengerController != null)
            {
                //current passenger state
                List<PassengerAI> passengers = passengerController.passengerOnBus;
                // Each passenger on the bus is kept by name, with its source and destination city.
                for (int i = 0; i < passengers.Count; i++)
                {
                    _lastPassengerData.passengerStates.Add(new JsonDatabase.PassengerState()
                    {
                        passengerName = passengers[i].name,
                        sourceCity = passengers[i].SourceCity,
                        destinationCity = passengers[i].DestinationCity
                    });
                }

                //passenger that haven't been picked up
                Dictionary<string, List<PassengerSpawnerInfo>> states = passengerController.passengerSpawnerState;
                // One entry per city, holding that city's spawner info list.
                foreach (var state in states)
                {
                    _lastPassengerData.passengerSpawnerStates.Add(new JsonDatabase.PassengerSpawnerState()
                    {
                        city = state.Key,
                        spawnerInfo = state.Value
                    });
                }

                //passenger that dropped
                Dictionary<string, string> dropped = passengerController.passengerDroppedInfo;
                // Keys come from a dictionary, so they are unique after the clear. Each city with
                // a drop is also recorded as a visited terminal.
                foreach (var drop in dropped)
                {
                    _lastPassengerData.passengerDroppedPerCity.Add(drop.Key, drop.Value);
                    _lastPassengerData.visitedCityTerminals.Add(drop.Key);
                }
            }
        }

        /// <summary>
        /// On top of the shared reset, clears the passenger entry and its in-memory copy.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            ObscuredPrefs.DeleteKey(_passengerDataKey);
            _lastPassengerData.Reset();
        }

        /// <summary>
        /// Unlike FreeMode, forwards the start and error callbacks.
        /// </summary>
        public override void StartGame(bool isContinue = false, Action onStart = null, Action onError = null)
        {
            TitleScreenController.Instance.StartCareerMode(isContinue, onStart, onError);
        }

        /// <summary>
        /// Gives the same answers as the base class, stated explicitly.
        /// </summary>
        public override bool IsPayFuelExchange()
        {
            return true;
        }

        public override bool IsPayToll()
        {
            return true;
        }

        public override bool IsPayBuyFuel()
        {
            return true;
        }

        public override bool IsPayCrane()
        {
            return true;
        }

        /// <summary>
        /// Same order as in FreeMode: save and state change first, then the session objects are
        /// destroyed.
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            GameController.Instance.ClearGameResidue();
        }
    }
}
