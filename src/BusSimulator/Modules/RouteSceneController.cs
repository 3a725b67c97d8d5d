/*
 * Drives a bus route as a chain of scenes loaded additively, one per entry in the game
 * controller's track list. Awake either restores saved progress or starts fresh. When
 * OnPlayerLoaded is invoked, it caches the bus components and loads the active track. A gate hit
 * in a loaded scene calls ChangeScene, which compares the nearest gate with the last arrival
 * record to pick the next or previous track. The scene change then fades out, unloads the old
 * scene, loads scene objects and the new scene, and respawns the bus relative to the matching
 * gate. The flags isLoading, _startDetectPos, isPrevious and isContinue order these steps, and
 * route and state are saved through the game mode before and after each change.
 */
using BusSimulator.Core;
using BusSimulator.CustomEVP;
using BusSimulator.Vehicle;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BusSimulator.Modules {
    public class RouteSceneController : MonoBehaviour {
        private TrafficController _trafficController;
        public TrafficController Traffic { get { return _trafficController; } }

        /// <summary>
        /// Index into _currentTracks of the scene now loaded. Each scene change moves it by exactly
        /// one, and on continue it is set from the saved route.
        /// </summary>
        private int _activeTrackIndex;
        /// <summary>
        /// Shared list taken from the game controller. Entry 0 is the source city and the last
        /// entry is the destination. Each entry's Name is both the scene name loaded and the folder
        /// under SceneObjects.
        /// </summary>
        private List<MapMenu.MapTrack> _currentTracks;
        /// <summary>
        /// Minimap ids indexed by the same track index, read in IESetupActiveScene for tracks that
        /// are neither the source nor a visited station.
        /// </summary>
        private List<string> _currentMinimaps;

        //gate record 
        private GameController _gc;
        private RouteSceneData _currentSceneData;
        /// <summary>
        /// Starts true so gate hits are ignored until StartFadeOut of the first load clears it.
        /// LoadActiveScene sets it again for every change.
        /// </summary>
        private bool isLoading = true;
        public bool IsLoading { get { return isLoading; } }
        /// <summary>
        /// Holds two gate records. The true side is filled with the gate arrived at in each scene,
        /// and the false side with the gate left through. Going backwards pops one entry from each.
        /// </summary>
        private GateVisited _gateVisited = new GateVisited();
        public GateVisited GateVisited { get { return _gateVisited; } }

        public LoadingListener loadingListener;
        public GameObject firstLoadingScreen;
        public GameObject inBetweenLoadingScreen;
        public Image firstLoadingBar, inBetweenLoadingBar;
        /// <summary>
        /// True while the loading listener holds the first loading screen, which LoadActiveScene
        /// sets only for its first load and replaces on any later load.
        /// </summary>
        public bool isFirstLoading {
            get {
                return (loadingListener.FullScreenLoading == firstLoadingScreen);
            }
        }

        /// <summary>
        /// Set only by LoadPreviousScene so IESetupActiveScene takes the backward branch. It is
        /// reset near the end of that setup.
        /// </summary>
        private bool isPrevious;
        /// <summary>
        /// True when Awake restored a saved position. Cleared at the end of IESetupActiveScene so
        /// only the first load spawns at the saved world position.
        /// </summary>
        private bool isContinue;

        private GameObject _playerBus;

        public float playerMaxSpeed;

        //gate record
        public RestorePoint restorePoint;

        public int TrackIndex {
            get { return _activeTrackIndex; }
            set { _activeTrackIndex = value; }
        }

        /// <summary>
        /// Reads entry 0 without a bounds check, so an empty track list throws here and in
        /// DestinationCity.
        /// </summary>
        public MapMenu.MapTrack SourceCity {
            get {
                return _currentTracks[0];
            }
        }

        public MapMenu.MapTrack DestinationCity {
            get {
                return _currentTracks[this._currentTracks.Count - 1];
            }
        }

        /// <summary>
        /// Returns null when the index leaves the list, for example -1 after LoadPreviousScene from
        /// index 0.
        /// </summary>
        public MapMenu.MapTrack CurrentScene {
            get {
                if (_activeTrackIndex >= 0 && _activeTrackIndex < _currentTracks.Count) {
                    return _currentTracks[_activeTrackIndex];
                }

                return null;
            }
        }

        public RouteSceneData CurrentSceneData {
            get {
                return _currentSceneData;
            }
        }

        public LicensePlateSetter licensePlateSetter;

        public SceneObjectModel[] sceneObjectsToLoad;

        private GameObject sceneObjectsContainer;

        private BUSSIDRigidbodyPause v_rigidbodyPause;
        private Rigidbody v_rigidbody;
        private BUSSIDPlayerReservePoints v_reservePoint;
        private BUSSIDPlayerFinder v_finder;
        private BUSSIDVehicleCameraController v_camera;
        private MachineController v_machine;

        /// <summary>
        /// Awake subscribes PlayerLoaded to this. Whoever invokes it starts the first scene load,
        /// so it must run after the game controller's playerBus is set.
        /// </summary>
        public Action OnPlayerLoaded;
        /// <summary>
        /// False from ChangeScene until EndFadeOut, so further gate hits during a transition cannot
        /// start a second change.
        /// </summary>
        bool _startDetectPos;

        /// <summary>
        /// Counts scene changes. The first load leaves it at 0, and each ChangeScene adds one
        /// before the ad decision in EndFadeIn reads it.
        /// </summary>
        private int mapLoadingCounter;
        private JsonDatabase.GameplayRoute _gameplayRoute;
        private JsonDatabase.GameplayState _gameplayState;

        /// <summary>
        /// Pose the bus is spawned at. It is either a gate mapped by GetActualGate, a scene gate,
        /// or a synthetic gate holding the saved position.
        /// </summary>
        private Gate target;
        private Gate fromGate;
        private Gate toGate;

        /// <summary>
        /// Runs before any load: it hooks events, reads the saved route and state, decides continue
        /// or fresh start, and saves the route at once.
        /// </summary>
        private void Awake() {

            EventManager.AddListener<GameplayEvent.DropArea>(this.OnPassengerDropped);

            OnPlayerLoaded += PlayerLoaded;
            //gate record
            restorePoint = new RestorePoint();

            _gc = GameController.Instance;
            _currentTracks = _gc.playerTracks;
            _currentMinimaps = _gc.minimapIDs;
            _trafficController = gameObject.GetComponentInChildren<TrafficController>();
            _gameplayRoute = _gc.gameMode.LastRoute;
            _gameplayState = _gc.gameMode.LastState;

            if (_gc.gameMode != GameMode.MULTIPLAYER_MODE) {
                BOMultiplayerAuth.Instance.OnPDisconnectedFromPhoton += this.OnPDisconnectedFromPhoton;
                // A save counts as resumable only if its world position is non-zero and its track
                // index is not the empty marker. Otherwise the route starts at index 0 with empty
                // gate records.
                if (_gameplayState.worldPosition != Vector3.zero &&
                    _gameplayRoute.trackIndex != JsonDatabase.GameplayData.EMPTY_INT) {
                    _activeTrackIndex = _gameplayRoute.trackIndex;
                    _gateVisited.SetGateArray(_gameplayRoute.enterGate, _gameplayRoute.exitGate);

                    // RestorePoint.Set takes a Transform, so a new GameObject is created just to
                    // carry the saved position and angles.
                    Transform restorePosition = new GameObject().transform;
                    restorePosition.position = _gameplayState.restorePosition;
                    restorePosition.eulerAngles = _gameplayState.restoreEulerAngles;
                    restorePoint.Set(restorePosition);

                    isContinue = true;
                }
                // Saving straight away writes the route with either the restored index or the
                // fresh one.
                _gc.gameMode.SetRoute(this);
                _gc.gameMode.SaveRoute();
            } else if (_gc.gameMode == GameMode.MULTIPLAYER_MODE) {
                // In multiplayer the saved data is used only when the multiplayer mode flags a
                // continue. A fresh multiplayer session charges its entry fee instead.
                if (GameMode.MULTIPLAYER_MODE.IsContinue) {
                    if (_gameplayState.worldPosition != Vector3.zero &&
                        _gameplayRoute.trackIndex != JsonDatabase.GameplayData.EMPTY_INT) {

                        _activeTrackIndex = _gameplayRoute.trackIndex;
                        _gateVisited.SetGateArray(_gameplayRoute.enterGate, _gameplayRoute.exitGate);

                        Transform restorePosition = new GameObject().transform;
                        restorePosition.position = _gameplayState.restorePosition;
                        restorePosition.eulerAngles = _gameplayState.restoreEulerAngles;
                        restorePoint.Set(restorePosition);

                        isContinue = true;
                    }
                } else {
                    PayMultiplayer();
                }
                _gc.gameMode.SetRoute(this);
                _gc.gameMode.SaveRoute();
            }

            // The inspector may leave MinimapCameraUI empty; it is then looked up by object name
            // once.
            if (MinimapCameraUI == null) {
                MinimapCameraUI = GameObject.Find("MinimapCameraUI").GetComponent<MinimapUI>();
            }

            // Entry interstitial is shown only outside multiplayer.
            if (_gc.gameMode != GameMode.MULTIPLAYER_MODE) {
                TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeInterstitial, string.Empty);
            }
        }

        private void Start() {
        }

        /// <summary>
        /// Caches the bus and its components, then performs the first load, which skips the fade
        /// and unloads nothing.
        /// </summary>
        private void PlayerLoaded() {
            _playerBus = _gc.playerBus;
            GetBusComponents();
            LoadActiveScene(true);
        }
        /// <summary>
        /// Components are read once per PlayerLoaded. Every later load step uses these cached
        /// references, and the camera is taken from Camera.main at this moment.
        /// </summary>
        private void GetBusComponents() {
            v_rigidbodyPause = _playerBus.GetComponent<BUSSIDRigidbodyPause>();
            v_rigidbody = _playerBus.GetComponent<Rigidbody>();
            v_reservePoint = _playerBus.GetComponent<BUSSIDPlayerReservePoints>();
            v_finder = _playerBus.GetComponent<BUSSIDPlayerFinder>();
            v_camera = Camera.main.GetComponent<BUSSIDVehicleCameraController>();
            v_machine = _playerBus.GetComponent<MachineController>();
        }

        private void Update() {
            if (!isLoading && _currentSceneData != null) {
            }

            // doDrop is a public one-shot flag. Setting it raises a DropArea event with this
            // object as source on the next frame, which also reaches OnPassengerDropped.
            if (doDrop) {
                doDrop = false;
                EventManager.TriggerEvent(new GameplayEvent.DropArea(0, this.gameObject));
            }
        }

        /// <summary>
        /// Called from a gate hit once loading has finished. It decides the direction of travel and
        /// starts the matching load.
        /// </summary>
        private void ChangeScene() {
            if (_gc.testRefresh) {
                if(_gc.database.adSetting.greedygame.loadingBased) {
                    Debug.Log("Greedy - start event refresh");
                    GreedyGame.Runtime.GreedyGameAgent.Instance.startEventRefresh();
                    _gc.greedyManager.ResetRefreshTimer();
                }
            }

            // Incremented before the load starts, so the first change passes 1 to the ad decision.
            mapLoadingCounter++;
            this._startDetectPos = false;
            // The gate nearest the bus is taken as the gate being driven through.
            Gate gate = _currentSceneData.GetNearestGate(_playerBus.transform);
            //--------------------record gate, if last gate == near gate -> back to recent visited Gateway--------------------
            Gate lastGate = _gateVisited.GetLastVisited(true);

            // State and restore point are saved before the track index moves.
            _gc.gameMode.SetState(this, _gc.playerBus, _gc.todController, _gc.passengerController);
            _gc.gameMode.SetRestorePoint(this, _gc.playerBus, restorePoint);
            _gc.gameMode.SaveState();

            // Leaving through the gate last arrived at means turning back. For example, a bus that
            // entered track 3 through gate X and leaves through X goes to track 2, while leaving
            // through any other gate goes to track 4. In the backward case the record takes this
            // scene's gate geometry so IESetupActiveScene can map the bus from it.
            if (gate.id == lastGate.id) { // back to recent gateway
                lastGate.activeEulerAngles = gate.activeEulerAngles;
                lastGate.deadZone = gate.deadZone;
                lastGate.portal = gate.portal;
                lastGate.roadWidth = gate.roadWidth;
                lastGate.eulerAngles = gate.eulerAngles;
                lastGate.position = gate.position;
                LoadPreviousScene();
            } else {
                // The exit gate goes on the false side so the next scene can map the bus from it,
                // or a later turn-back can find its id.
                _gateVisited.Add(gate, false);
                LoadNextScene();
            }
        }

        /// <summary>
        /// Subscribes to FullScreenLoadingFinished on every call; GameplayLoadingFinished removes
        /// it again. A first load goes straight to EndFadeIn, while later loads fade to black over
        /// 0.7 s and call EndFadeIn when the fade completes. indexToUnload of -1 means no scene is
        /// unloaded.
        /// </summary>
        private void LoadActiveScene(bool first, int indexToUnload = -1) {
            EventManager.AddListener<UIEvent.FullScreenLoadingFinished>(GameplayLoadingFinished);

            isLoading = true;

            if (first) {
                loadingListener.FullScreenBar = firstLoadingBar;
                loadingListener.FullScreenLoading = firstLoadingScreen;
                EndFadeIn(indexToUnload);
            } else {
                CameraFade.Instance.CameraFadeAdd();
                CameraFade.Instance.CameraFadeTo(1, 0.7f, StartFadeIn, () => { EndFadeIn(indexToUnload); });
                // Swapping to the in-between screen makes isFirstLoading false from here on.
                loadingListener.FullScreenBar = inBetweenLoadingBar;
                loadingListener.FullScreenLoading = inBetweenLoadingScreen;
            }
        }
        /// <summary>
        /// Hides the driving controls and dashboard while the screen goes black; EndFadeOut shows
        /// them again.
        /// </summary>
        private void StartFadeIn() {
            _gc.uiController.controllerRig.SetActive(false);
            _gc.uiController.dashboardCanvas.SetActive(false);
        }

        /// <summary>
        /// Traffic is dropped before the old scene goes. The bus is frozen with its current angles
        /// and gravity is turned off so it cannot fall while no ground is loaded; SpawnPlayer
        /// restores gravity and EndFadeOut unpauses audio.
        /// </summary>
        private void EndFadeIn(int indexToUnload) {
            EventManager.TriggerEvent(new UIEvent.FullScreenLoading(0, 50, "Loading Scene"));
            if (_trafficController != null) {
                _trafficController.DropiTSManager();
            }

            v_rigidbodyPause.m_eulerAngles = _playerBus.transform.eulerAngles;
            v_rigidbodyPause.SetPause(true, false);

            v_rigidbody.useGravity = false;

            AudioListener.pause = true;

            if (_gc.gameMode != GameMode.MULTIPLAYER_MODE) {
                if (TapdaqController.ShouldShowAd(_gc.database.adSetting.inGameMapLoadMode, mapLoadingCounter)) {
                    TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeInterstitial, string.Empty);
                }
            }

            StartCoroutine(SceneLoadingRoutine(indexToUnload));
        }

        /// <summary>
        /// Unloads the previous scene and frees unused assets first. It then loads the optional
        /// scene objects for the current game mode, then the new track scene. Each wait yields one
        /// frame at a time.
        /// </summary>
        IEnumerator SceneLoadingRoutine(int indexToUnload) {
            //unload previous scene
            if (indexToUnload > -1) {
                // The container holding the previous scene's objects is destroyed before a new one
                // is made; the first load has none.
                if (sceneObjectsContainer != null)
                    Destroy(sceneObjectsContainer);

                Debug.Log("Unload:" + indexToUnload);
                AsyncOperation unloadSceneOp = SceneManager.UnloadSceneAsync(_currentTracks[indexToUnload].Name);
                while (!unloadSceneOp.isDone) {
                    yield return null;
                }

                AsyncOperation unloadAssetsOp = Resources.UnloadUnusedAssets();
                while (!unloadAssetsOp.isDone) {
                    yield return null;
                }

                GC.Collect();
            } 

            sceneObjectsContainer = new GameObject("SceneObjContainer");

            // An entry is loaded only if its flag for the current mode is set. Its path is
            // SceneObjects/<track name>/<ObjectName>, so track A and object B give
            // SceneObjects/A/B. An asset that is not found is skipped.
            for (int i = 0; i < sceneObjectsToLoad.Length; i++) {
                SceneObjectModel currentObject = sceneObjectsToLoad[i];
                if ((_gc.gameMode == GameMode.CAREER_MODE && currentObject.CareerMode) 
                    || (_gc.gameMode == GameMode.FREE_MODE && currentObject.FreeMode)
                    || (_gc.gameMode == GameMode.MULTIPLAYER_MODE && currentObject.MultiplayerMode)) {
                    ResourceRequest resource = Resources.LoadAsync("SceneObjects/" + _currentTracks[_activeTrackIndex].Name + "/" + currentObject.ObjectName);
                    while (!resource.isDone) {
                        yield return null;
                    }
                    if (resource.asset != null) {
                        GameObject newObject = Instantiate(resource.asset) as GameObject;
                        newObject.transform.SetParent(sceneObjectsContainer.transform);
                    }
                } 
            }

            //load current scene
            SceneManager.sceneLoaded += SetupActiveScene;
            // Scene activation is held back until progress reaches 0.9, the point where Unity has
            // finished loading and waits only for activation. Activating then fires sceneLoaded,
            // which reaches SetupActiveScene.
            AsyncOperation loadSceneOp = SceneManager.LoadSceneAsync(_currentTracks[_activeTrackIndex].Name, LoadSceneMode.Additive);
            loadSceneOp.allowSceneActivation = false;
            while (loadSceneOp.progress < 0.9f) {
                yield return null;
            }
            loadSceneOp.allowSceneActivation = true;
        }

        /// <summary>
        /// Handler for a gate hit in the loaded scene. It needs loading finished, scene data
        /// present and detection re-enabled after the fade.
        /// </summary>
        private void RouteSceneData_OnHit() {
            if (!isLoading
                && _currentSceneData != null
                && _startDetectPos)
                ChangeScene();
        }

        /// <summary>
        /// Kept so a repeated sceneLoaded call can restart the setup and a disconnect can stop it.
        /// </summary>
        private Coroutine SetupActiveSceneRoutine = null;
        /// <summary>
        /// Stops any setup already running before starting a new one, so only one
        /// IESetupActiveScene runs at a time.
        /// </summary>
        private void SetupActiveScene(Scene sceneName, LoadSceneMode mode) {
            //unfortunaly, unity raise this event twice. - workaround
            if (SetupActiveSceneRoutine != null)
                StopCoroutine(SetupActiveSceneRoutine);

            SetupActiveSceneRoutine = StartCoroutine(IESetupActiveScene(sceneName, mode));

            _gc.greedyManager.SetupNativeObjectForAdmob();
        }

        /// <summary>
        /// Unsubscribes first so scenes loaded later cannot re-enter this setup. It then finds the
        /// scene data by tag, closes gates, positions the bus, sets the minimap and reports
        /// progress from 50 to 100.
        /// </summary>
        IEnumerator IESetupActiveScene(Scene sceneName, LoadSceneMode mode) {

            SceneManager.sceneLoaded -= SetupActiveScene;

            EventManager.TriggerEvent(new UIEvent.FullScreenLoading(50, 80, "Setup Scene"));
            _currentSceneData = GameObject.FindWithTag("SceneData").GetComponent<RouteSceneData>();

            if (_currentSceneData == null) {
                Debug.LogError("No SceneData in this scene!");
            }
            _currentSceneData.OnHit += RouteSceneData_OnHit;
            _currentSceneData.Initialize();

            //if the current scene is a city (correct even this will immediately call when the game actually load bufer scene) - workaround
            //close the city entry gate
            if (CurrentScene.Name == SourceCity.Name) {
                Gate entryGate = _currentSceneData.GetEntryGate();
                if (entryGate != null) {
                    entryGate.Close();
                } else {
                    List<string> shortestPath = _gc.database.worldMap.shortest_path(SourceCity.Name, DestinationCity.Name);
                    shortestPath.Reverse();
                    string searchString = CurrentScene.Name;
                    int searchIndex = shortestPath.FindIndex((string c) => c == searchString) + 1;
                    entryGate = (searchIndex < shortestPath.Count) ? _currentSceneData.GetEntryGate(shortestPath[searchIndex]) : null;
                    if (entryGate != null) {
                        entryGate.Close();
                    }
                }
            }

            // The departure area, gate S-01, gets its portal hidden once this station is visited.
            if (_gameplayRoute.IsStationVisited(CurrentScene.Name)) {
                //close departure area
                Gate tmpGate = _currentSceneData.GetGate("S-01");
                tmpGate.portal.SetActive(false);
            }

            // On continue both branches spawn at the saved world position. The first also closes
            // the gate last arrived through, unless it is S-01. The synthetic gate has no portal,
            // so SpawnPlayer uses the plain-position branch.
            if (isContinue) {
                Gate lastVisited = _gateVisited.GetLastVisited(true);
                if (lastVisited != null && lastVisited.id != "S-01") {
                    _currentSceneData.GetGate(lastVisited.id).Close();

                    target = new Gate();
                    target.position = _gameplayState.worldPosition;
                    target.activeEulerAngles = _gameplayState.worldEulerAngles;
                } else {
                    target = new Gate();
                    target.position = _gameplayState.worldPosition;
                    target.activeEulerAngles = _gameplayState.worldEulerAngles;
                }
            } else if (!isPrevious) {
                // comming from start gate (fromGate = null case)
                fromGate = _gateVisited.GetLastVisited(false);
                toGate = _currentSceneData.GetGate(_currentTracks[_activeTrackIndex].GateId);

                if (fromGate != null)
                    fromGate.activeEulerAngles = _currentSceneData.Turn180(fromGate.eulerAngles, Vector3.up);

                target = GetActualGate(fromGate, toGate, _playerBus.transform);
                _gateVisited.Add(toGate, true); //recall since fromGate = null (currently record the gate where coming to)
            } else {
                // comming from previous gate (fromGate = previous)
                fromGate = _gateVisited.GetLastVisited(true);
                toGate = _currentSceneData.GetGate(_gateVisited.GetLastVisited(false).id);

                if (fromGate != null)
                    fromGate.activeEulerAngles = _currentSceneData.Turn180(fromGate.eulerAngles, Vector3.up);
                target = GetActualGate(fromGate, toGate, _playerBus.transform);
                _gateVisited.RemoveLastVisited(true);
                _gateVisited.RemoveLastVisited(false);
            }

            // On the final track every other gate with a portal and a positive road width is
            // closed, leaving only the GateId gate open.
            if (_activeTrackIndex == _currentTracks.Count - 1) {
                //destination gate
                List<string> except = new List<string>();
                except.Add(_currentTracks[_activeTrackIndex].GateId);
                _currentSceneData.GetGateExcept(except).ForEach((Gate g) => {
                    if (g.portal != null && g.roadWidth > 0f)
                        g.Close();
                });
            }

            // Velocity-based camera follow is off while the bus is teleported; StartFadeOut turns
            // dynamic follow back on.
            v_camera.smoothFollow.dynamicFollowVelocity = false;
            v_camera.smoothFollow.followVelocity = false;

            SpawnPlayer(target);

            EventManager.TriggerEvent(new UIEvent.FullScreenLoading(80, 90, "set player position"));

            //Adjust minimap based on destination
            if (CurrentScene == SourceCity || _gameplayRoute.IsStationVisited(CurrentScene.Name)) {
                SetDepartureMinimap();
            } else {
                SetupMinimap(_currentMinimaps[_activeTrackIndex]);
            }

            if (_trafficController != null) {
                _trafficController.GetiTSManager();
            }

            _gc.isPlayerInCounty = _currentSceneData.sceneType == RouteSceneData.Type.County ? true : false;
            isPrevious = false;
            EventManager.TriggerEvent(new GameplayEvent.SceneLoaded(sceneName.name));

            // Multiplayer holds the loading screen at 90 and checks every frame until all players
            // report ready. It then announces that to the rest of the game.
            if (_gc.gameMode == GameMode.MULTIPLAYER_MODE) {
                EventManager.TriggerEvent(new UIEvent.FullScreenLoading(90, 95, "waiting all player ready"));
                while (!BOGameObjectHandler.Instance.IsAllPlayerReady) {
                    yield return null;
                }
                Debug.LogError("All player is ready");
                string enterGates = string.Empty;
                for (int i = 0; i < _gameplayRoute.enterGate.Length; i++) {
                    enterGates += _gameplayRoute.enterGate[i];
                }
                Debug.Log("ENTER GATES:" + enterGates);
                EventManager.TriggerEvent(new GameplayEvent.AllPlayerReady());
            }

            // GameplayLoadingFinished continues the flow once a FullScreenLoadingFinished event
            // arrives.
            EventManager.TriggerEvent(new UIEvent.FullScreenLoading(90, 100, "finishing"));

            SetupLicensePlates();

            // Cleared after SpawnPlayer has read it for the portal id, so later loads use gate
            // mapping.
            if (isContinue)
                isContinue = false;

            yield return null;
        }

        /// <summary>
        /// Maps the bus pose from one gate to another, keeping its offset across the road scaled by
        /// road width and its heading relative to the gate. For example, with from width 10 and to
        /// width 20 the ratio is 2, and to deadZone 5 gives 0.25. A bus 3 m right of the from gate
        /// with equal gate yaws gives offset (3,0,0), scaled to (6,0,0), then (7.5,0,0), and height
        /// is taken from the to gate. With either gate null, to is returned unchanged.
        /// </summary>
        private Gate GetActualGate(Core.Gate from, Core.Gate to, Transform player) {

            Gate target = new Gate();

            if (from != null && to != null) {

                target.id = to.id;
                target.roadWidth = to.roadWidth;
                target.deadZone = to.deadZone;
                target.portal = to.portal;

                //relative ratio
                float distanceRatio = to.roadWidth / from.roadWidth;
                float deadzoneRatio = to.deadZone / to.roadWidth;

                //relative position
                Vector3 relativePosition = player.position - from.position;
                float angleFix = Mathf.DeltaAngle(from.activeEulerAngles.y, to.activeEulerAngles.y);
                Quaternion rotationFix = Quaternion.AngleAxis(angleFix, Vector3.up);
                Vector3 relativeFix = rotationFix * relativePosition;
                Vector3 relativeMove = relativeFix * distanceRatio;
                Vector3 deadZoneFix = relativeMove + (deadzoneRatio * relativeMove);

                target.position = to.position + deadZoneFix;
                target.position.y = to.position.y;
                target.eulerAngles = to.activeEulerAngles;

                //relative angle
                float angleYDif = Mathf.DeltaAngle(from.activeEulerAngles.y, player.eulerAngles.y);
                target.activeEulerAngles.y = to.activeEulerAngles.y + angleYDif;
                target.activeEulerAngles.x = to.activeEulerAngles.x;

            } else {
                target = to;
            }

            return target;
        }

        /// <summary>
        /// One-shot per load: it removes itself, marks the game as ongoing and fades from black
        /// over 1 s.
        /// </summary>
        private void GameplayLoadingFinished(UIEvent.FullScreenLoadingFinished evt) {
            EventManager.RemoveListener<UIEvent.FullScreenLoadingFinished>(GameplayLoadingFinished);

            _gc.GameState = GameState.ON_GOING;
            CameraFade.Instance.CameraFadeAdd();
            CameraFade.Instance.CameraFadeTo(0f, 1, StartFadeOut, EndFadeOut);
        }

        /// <summary>
        /// Runs at the start of the fade-in of the scene. The bus is unpaused only if its engine is
        /// on, and PORT areas pass true as the second pause flag. Clearing isLoading lets gate hits
        /// through once _startDetectPos is also set. Route, state and restore point are saved for
        /// the new track.
        /// </summary>
        private void StartFadeOut() {
            if (v_machine.engineState == VehicleState.ENGINE_ON) {
                if (GetCurrentAreaType() == AreaType.PORT)
                    v_rigidbodyPause.SetPause(false, true);
                else
                    v_rigidbodyPause.SetPause(false, false);
            }

            isLoading = false;
            v_camera.smoothFollow.dynamicFollowVelocity = true;

            _gc.gameMode.SetRoute(this);

            _gc.gameMode.SetState(this, _gc.playerBus, _gc.todController, _gc.passengerController);

            //gate record
            _gc.gameMode.SetRestorePoint(this, _gc.playerBus, restorePoint);

            _gc.gameMode.SaveRoute();
            _gc.gameMode.SaveState();

            EventManager.TriggerEvent(new GameplayEvent.RouteSceneStartFadeOut());
        }

        /// <summary>
        /// Restores the controls unless the bus is inSPBU, and unpauses audio. SwitchEngine is
        /// called only after the first loading screen. Gate detection is enabled last, after
        /// everything else is visible.
        /// </summary>
        private void EndFadeOut() {

            if (!v_machine.inSPBU) {
                _gc.uiController.controllerRig.SetActive(true);
            }

            StartCoroutine(_gc.uiController.CarInput.WaitHideFloat(_gc.database.adSetting.greedygame.refreshDelay));
            Debug.Log("routescene wait hide float");
            _gc.uiController.dashboardCanvas.SetActive(true);
            AudioListener.pause = false;

            if (loadingListener.FullScreenLoading == firstLoadingScreen && !v_machine.inSPBU) {
                v_machine.SwitchEngine();
            }

            CameraFade.Instance.CameraFadeDestroy();
            this._startDetectPos = true;
            EventManager.TriggerEvent(new GameplayEvent.RouteSceneEndFadeOut());
        }

        /// <summary>
        /// Moves the spawner to the target and zeroes the bus's local position, so the spawner
        /// position becomes the bus position. The spawner's rotation is zeroed so the bus angles
        /// act as world angles. The plain-position branch is used for gates without a portal, the
        /// S-01 gate, or a zero road width.
        /// </summary>
        private void SpawnPlayer(Gate point)
        {
            if ((point.portal == null) || (point.id == "S-01") || (point.roadWidth == 0f)) {
                if (_gc.gameMode == GameMode.MULTIPLAYER_MODE) {
                    if (!isContinue) {
                        // Fresh multiplayer spawns use the player's queue position as a slot. An
                        // out-of-range position falls back to the playing-player count, capped at
                        // the last slot; with 4 slots and 6 players, slot 3 is used.
                        int spawnPos = BOPlayerQueuer.Instance.GetPlayerPosition();
                        if (spawnPos >= 0 && spawnPos < _currentSceneData.multiplayerSpawnPos.Length) {
                            Transform pos = _currentSceneData.multiplayerSpawnPos[spawnPos];
                            _gc.playerSpawner.transform.position = pos.position;
                            _gc.playerSpawner.transform.eulerAngles = Vector3.zero;
                            _playerBus.transform.eulerAngles = pos.eulerAngles;
                        } else {
                            int tmp = BOPlayerQueuer.Instance.playingPlayerIds.Count;
                            if (tmp >= _currentSceneData.multiplayerSpawnPos.Length) {
                                tmp = _currentSceneData.multiplayerSpawnPos.Length - 1;
                            }
                            Transform pos = _currentSceneData.multiplayerSpawnPos[tmp];
                            _gc.playerSpawner.transform.position = pos.position;
                            _gc.playerSpawner.transform.eulerAngles = Vector3.zero;
                            _playerBus.transform.eulerAngles = pos.eulerAngles;
                        }
                    } else {
                        _gc.playerSpawner.transform.position = point.position;
                        _playerBus.transform.localPosition = Vector3.zero;
                        _gc.playerSpawner.transform.eulerAngles = Vector3.zero;
                        _playerBus.transform.eulerAngles = point.activeEulerAngles;
                    }
                } else {
                    _gc.playerSpawner.transform.position = point.position;
                    _playerBus.transform.localPosition = Vector3.zero;
                    _gc.playerSpawner.transform.eulerAngles = Vector3.zero;
                    _playerBus.transform.eulerAngles = point.activeEulerAngles;
                }
            } else {
                // Portal gates spawn the bus 15 units ahead along the portal's forward axis.
                _gc.playerSpawner.transform.position = point.position + (point.portal.transform.forward * 15f);
                _playerBus.transform.localPosition = Vector3.zero;
                _gc.playerSpawner.transform.eulerAngles = Vector3.zero;
                _playerBus.transform.eulerAngles = point.activeEulerAngles;
            }

            string currentCity = GetCurrentCityLabel();
            string prevCity = GetPrevCityLabel();
            string nextCity = GetNextCityLabel();
            string prevToll = GetPrevTollLabel();
            string nextToll = GetNextTollLabel();
            string currentStation = GetCurrentStationLabel();
            string currentTrack = GetCurrentTrackLabel();
            GameplayEvent.PlayerSpawnedOnPortal.SpawnAreaProperties props = new GameplayEvent.PlayerSpawnedOnPortal.SpawnAreaProperties {
                CurrentTrackLabel = currentTrack,
                PrevCityLabel = prevCity,
                NextCityLabel = nextCity,
                CurrentStationLabel = currentStation,
                NextTollLabel = nextToll,
                PrevTollLabel = prevToll,
                CurrentCityLabel = currentCity,
                HasGate = _currentTracks[_activeTrackIndex].HasGate,
            };
            // On continue the target is synthetic with no id, so the portal id comes from the
            // arrival record.
            if (isContinue) {
                Gate lastVisited = _gateVisited.GetLastVisited(true);
                props.PortalId = lastVisited.id;
            } else {
                props.PortalId = point.id;
            }
            EventManager.TriggerEvent(new GameplayEvent.PlayerSpawnedOnPortal(props));

            v_rigidbody.useGravity = true;
            v_camera.ResetCamera();

            // During the first load the restore point is taken from the bus only on track 0 when
            // none is stored, leaving a restored point intact. Later loads always overwrite it
            // with the spawn pose.
            if (isFirstLoading) {
                if (_activeTrackIndex == 0 && restorePoint.Get().position == Vector3.zero) {
                    restorePoint.Set(_playerBus.transform);
                }

                _gc.uiController.CarInput.EnableHUDFloatUnit(true);
            }
            else {
                restorePoint.Set(_playerBus.transform);
            }
        }

        /// <summary>
        /// Loads the minimap asset from Resources on each call. It returns true only if the asset
        /// exists and knows the id.
        /// </summary>
        private bool SetupMinimap(string minimapId) {

            //Get data from resource folder
            MinimapData minimapData = Resources.Load("Minimap/MinimapData") as MinimapData;
            if (minimapData != null) {
                MinimapModel minimap = minimapData.getMinimap(minimapId);
                if (minimap != null) {
                    MinimapCameraUI.Init(minimapData, minimapId, _playerBus.transform);
                    EventManager.TriggerEvent(new UIEvent.MinimapInitialized(MinimapCameraUI));
                    return true;
                }

                return false;
            }

            Debug.LogError("MinimapData wasn't found in resource folder!");
            return false;
        }

        /// <summary>
        /// Moves back one track and unloads the track just left; going from index 4 gives index 3
        /// and unloads 4.
        /// </summary>
        public void LoadPreviousScene() {
            isPrevious = true;
            _activeTrackIndex--;
            LoadActiveScene(false, _activeTrackIndex + 1);
            Debug.Log("go to previous scene");
        }

        /// <summary>
        /// Moves forward one track and unloads the previous one; going from index 4 gives index 5
        /// and unloads 4.
        /// </summary>
        public void LoadNextScene() {
            _activeTrackIndex++;
            LoadActiveScene(false, _activeTrackIndex - 1);
            Debug.Log("go to next scene");
        }

        /// <summary>
        /// Picks the departure map. It uses the city's mapId when a default entry gate exists,
        /// otherwise the departureMapID of the gate found by the same reversed-path search as
        /// IESetupActiveScene.
        /// </summary>
        public void SetDepartureMinimap() {
            Gate departureGate = _currentSceneData.GetEntryGate();
            if (departureGate != null) {
                City city = Database.GetCity(CurrentScene.Name);
                if (city != null) {
                    SetupMinimap(city.mapId);
                }
            } else {
                List<string> shortestPath = _gc.database.worldMap.shortest_path(SourceCity.Name, DestinationCity.Name);
                shortestPath.Reverse();
                string searchString = CurrentScene.Name;
                int searchIndex = shortestPath.FindIndex((string c) => c == searchString) + 1;
                departureGate = (searchIndex < shortestPath.Count) ? _currentSceneData.GetEntryGate(shortestPath[searchIndex]) : null;
                if (departureGate != null) {
                    SetupMinimap(departureGate.departureMapID);
                }
            }
        }

        #region call back from ui event

        public MinimapUI MinimapCameraUI;

        public bool doDrop;

        /// <summary>
        /// A passenger drop switches the minimap back to the departure map.
        /// </summary>
        private void OnPassengerDropped(GameplayEvent.DropArea eve) {
            SetDepartureMinimap();
        }

        #endregion

        /// <summary>
        /// Removing the loading-finished listener also covers a load that was interrupted before
        /// that event arrived.
        /// </summary>
        private void OnDestroy() {
            EventManager.RemoveListener<UIEvent.FullScreenLoadingFinished>(GameplayLoadingFinished);
            EventManager.RemoveListener<GameplayEvent.DropArea>(this.OnPassengerDropped);
            if (BOMultiplayerAuth.Instance != null) {
                BOMultiplayerAuth.Instance.OnPDisconnectedFromPhoton -= this.OnPDisconnectedFromPhoton;
            }

            OnPlayerLoaded -= PlayerLoaded;
        }

        /// <summary>
        /// In-between tracks are not cities, so they yield an empty label.
        /// </summary>
        private string GetCurrentCityLabel() {
            int index = _activeTrackIndex;
            MapMenu.MapTrack track = _currentTracks[index];
            if (!track.IsInBetween) {
                return track.Label;
            }
            return string.Empty;
        }

        private string GetCurrentTrackLabel() {
            int index = _activeTrackIndex;
            MapMenu.MapTrack track = _currentTracks[index];
            return track.Label;
        }

        /// <summary>
        /// Returns the nearest earlier track that is not in-between, or empty if there is none.
        /// </summary>
        private string GetPrevCityLabel() {
            for (int i = _activeTrackIndex - 1; i >= 0; i--) {
                MapMenu.MapTrack track = _currentTracks[i];
                if (!track.IsInBetween) {
                    return track.Label;
                }
            }
            return string.Empty;
        }

        private string GetNextCityLabel() {
            for (int i = _activeTrackIndex + 1; i < _currentTracks.Count; i++) {
                MapMenu.MapTrack track = _currentTracks[i];
                if (!track.IsInBetween) {
                    return track.Label;
                }
            }
            return string.Empty;
        }

        private string GetCurrentCityName() {
            int index = _activeTrackIndex;
            MapMenu.MapTrack track = _currentTracks[index];
            if (!track.IsInBetween) {
                return track.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Used by StartFadeOut to spot PORT areas; in-between tracks always report INBETWEEN.
        /// </summary>
        AreaType GetCurrentAreaType() {
            int index = _activeTrackIndex;
            MapMenu.MapTrack track = _currentTracks[index];
            if (!track.IsInBetween) {
                return track.AreaType;
            }
            return AreaType.INBETWEEN;
        }

        private string GetPrevCityName() {
            for (int i = _activeTrackIndex - 1; i >= 0; i--) {
                MapMenu.MapTrack track = _currentTracks[i];
                if (!track.IsInBetween) {
                    return track.Name;
                }
            }
            return string.Empty;
        }

        private string GetNextCityName() {
            for (int i = _activeTrackIndex + 1; i < _currentTracks.Count; i++) {
                MapMenu.MapTrack track = _currentTracks[i];
                if (!track.IsInBetween) {
                    return track.Name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Distance is counted in tracks: active index 2 with the next city at index 5 gives 3, and
        /// no later city gives 0.
        /// </summary>
        private int GetDistanceToNextCity() {
            for (int i = _activeTrackIndex + 1; i < _currentTracks.Count; i++) {
                MapMenu.MapTrack track = _currentTracks[i];
                if (!track.IsInBetween) {
                    return Mathf.Abs(i - _activeTrackIndex);
                }
            }
            return 0;
        }

        private int GetDistanceToPrevCity() {
            for (int i = _activeTrackIndex - 1; i >= 0; i--) {
                MapMenu.MapTrack track = _currentTracks[i];
                if (!track.IsInBetween) {
                    return Mathf.Abs(_activeTrackIndex - i);
                }
            }
            return 0;
        }

        /// <summary>
        /// Toll searches go by AreaType alone, without the IsInBetween check used for cities.
        /// </summary>
        private string GetPrevTollLabel() {
            for (int i = _activeTrackIndex - 1; i >= 0; i--) {
                MapMenu.MapTrack track = _currentTracks[i];
                if (track.AreaType == AreaType.TOLL) {
                    return track.Label;
                }
            }
            return string.Empty;
        }

        private string GetNextTollLabel() {
            for (int i = _activeTrackIndex + 1; i < _currentTracks.Count; i++) {
                MapMenu.MapTrack track = _currentTracks[i];
                if (track.AreaType == AreaType.TOLL) {
                    return track.Label;
                }
            }
            return string.Empty;
        }

        private string GetCurrentStationLabel() {
            MapMenu.MapTrack currentTrack = _currentTracks[_activeTrackIndex];
            return currentTrack.StationName;
        }

        /// <summary>
        /// Passes the neighbouring city names and track distances to the plate setter after each
        /// scene setup.
        /// </summary>
        private void SetupLicensePlates() {
            string prevCity = GetPrevCityName();
            string nextCity = GetNextCityName();
            string CityName = GetCurrentCityName();
            licensePlateSetter.SetupLicensePlates(prevCity, CityName, nextCity, GetDistanceToPrevCity(), GetDistanceToNextCity());
        }

        #region multiplayer payment
        /// <summary>
        /// Called from Awake only for a fresh multiplayer session. It shows a loading overlay and
        /// raises the fee event for the current multiplayer mode. Both callbacks hide the overlay,
        /// and OutOfMoney first shows a popup whose only action disconnects and exits.
        /// </summary>
        private void PayMultiplayer() {
            if (_gc.gameMode == GameMode.MULTIPLAYER_MODE) {
                if (GameMode.MULTIPLAYER_MODE.mode == MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY) {
                    EventManager.TriggerEvent(new UIEvent.ShowLoading("paying multiplayer convoy fee", LoadingMode.Plain, true));
                    EventManager.TriggerEvent(new GameplayEvent.PlayMultiplayerConvoy((result) => {
                        if (result == TransactionResult.Success) {

                        } else if (result == TransactionResult.OutOfMoney) {
                            UIEvent.ShowPopup popup = new UIEvent.ShowPopup();
                            popup.parameter = new PopupParam();
                            popup.parameter.mode = PopupMode.Notification;
                            popup.parameter.title = _gc.GetLanguage("multiplayer_popup_monyeinsufficient_title");
                            popup.parameter.message = _gc.GetLanguage("multiplayer_popup_gameplay_monyeinsufficient_text");
                            popup.parameter.actions = new List<PopupAction> {
                                new PopupAction("rest_btnexit_multiplayer", () => {
                                    PhotonNetwork.Disconnect();
                                    _gc.uiController.ExitGame();
                                })
                            };
                            EventManager.TriggerEvent(popup);
                        } else if (result == TransactionResult.Error) {

                        }
                        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                    }, () => {
                        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                    }));
                } else if (GameMode.MULTIPLAYER_MODE.mode == MultiplayerMode.MultiplayerGameMode.LODGER_CHASE) {
                    EventManager.TriggerEvent(new UIEvent.ShowLoading("paying multiplayer lodger fee", LoadingMode.Plain, true));
                    EventManager.TriggerEvent(new GameplayEvent.PlayMultiplayerLodger((result) => {
                        if (result == TransactionResult.Success) {

                        } else if (result == TransactionResult.OutOfMoney) {
                            UIEvent.ShowPopup popup = new UIEvent.ShowPopup();
                            popup.parameter = new PopupParam();
                            popup.parameter.mode = PopupMode.Notification;
                            popup.parameter.title = _gc.GetLanguage("multiplayer_popup_monyeinsufficient_title");
                            popup.parameter.message = _gc.GetLanguage("multiplayer_popup_gameplay_monyeinsufficient_text");
                            popup.parameter.actions = new List<PopupAction> {
                                new PopupAction("rest_btnexit_multiplayer", () => {
                                    PhotonNetwork.Disconnect();
                                    _gc.uiController.ExitGame();
                                })
                            };
                            EventManager.TriggerEvent(popup);
                        } else if (result == TransactionResult.Error) {

                        }
                        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                    }, () => {
                        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                    }));
                }
            }
        }
        #endregion

        #region multiplayer disconnect
        /// <summary>
        /// Subscribed in Awake only when the game mode is not multiplayer. It stops any running
        /// scene setup so it cannot keep waiting for players, then ends the game to the Main scene.
        /// </summary>
        private void OnPDisconnectedFromPhoton() {
            //NOTE : disconnected from room
            if (SetupActiveSceneRoutine != null)
                StopCoroutine(SetupActiveSceneRoutine);

            GameController.Instance.EndGame("Main");
        }
        #endregion

        /// <summary>
        /// One optional prefab per entry, loaded in SceneLoadingRoutine for each game mode whose
        /// flag is set. ObjectName is the file name under the track's SceneObjects folder.
        /// </summary>
        [Serializable]
        public class SceneObjectModel
        {
            public string ObjectName;
            public bool FreeMode, CareerMode, MultiplayerMode;
        }
    }
}
