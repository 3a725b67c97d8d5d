/*
 * Keeps one handler alive across scene loads that turns players queued by playerQueuer into
 * NetworkCar containers, loads a remote bus model under each one, and tears them down while any
 * scene named in DestroyedInScene is loaded. Unity scene callbacks keep loadedScenes current, and
 * isInDestroyingScene reads it to choose between loading and unloading cars and the time-of-day
 * controller. Queue events from playerQueuer and the gameplay SceneLoaded event both drain the
 * queue through SpawnAllPlayerContainers, which calls spawnPlayerContainer, then LoadCar, then
 * SetPlayerStatsUI for the floating name widget. It also relays toll payments to other clients by
 * RPC and hands the shared time-of-day view to a new master client.
 */
using System.Collections.Generic;
using BusSimulator.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BusSimulator;
using BusSimulator.Vehicle;
using BusSimulator.CustomEVP;

public class BOGameObjectHandler : Photon.PunBehaviour {

    /// <summary>
    /// Signature of OnAllPlayerContainersSpawned, which is raised after each pass that drains the
    /// player queue, even when the queue was empty.
    /// </summary>
    public delegate void _OnAllPlayersSpawned ();

    static public BOGameObjectHandler _Instance;
    /// <summary>
    /// Looked up lazily with FindObjectOfType on first access and cached; it returns null if no
    /// handler exists in the loaded scenes.
    /// </summary>
    static public BOGameObjectHandler Instance {
        get {
            if (_Instance == null) {
                _Instance = FindObjectOfType<BOGameObjectHandler> ();
            }
            return _Instance;
        }
    }

    /// <summary>
    /// Scene names are added on sceneLoaded and removed on sceneUnloaded; Remove drops only the
    /// first match, so a name loaded twice stays listed until it has been unloaded twice.
    /// </summary>
    public List<string> loadedScenes = new List<string> ();
    private List<NetworkCar> networkCarList = new List<NetworkCar> ();
    /// <summary>
    /// Reading this property prunes containers of players no longer in the room, destroying their
    /// objects before the list is returned.
    /// </summary>
    public List<NetworkCar> NetworkCarList{
        get {
            UpdatePlayerList ();
            return networkCarList;
        }
    }
    public List<string> reportedLiveryPhotonUserIds = new List<string>();
    /// <summary>
    /// Keyed by user id; spawnPlayerContainer uses it to reject a second container for the same
    /// player, and Unload and OnDisconnected clear it.
    /// </summary>
    public Dictionary<string, NetworkCar> NetworkCarDictionary = new Dictionary<string, NetworkCar> ();
    /// <summary>
    /// Holds at most one stats widget per remote user id; a widget removes its own entry through
    /// PlayerStats_OnDestroyed.
    /// </summary>
    private Dictionary<string, PlayerStats> playerStatDictionary = new Dictionary<string, PlayerStats> ();
    private List<GameObject> instantiatedPlayers = new List<GameObject>();

    public BOPlayerQueuer playerQueuer;
    [HideInInspector]
    public RouteSceneData routeData;
    public string[] DestroyedInScene;
    
    public NetworkCar playerNetworkCar;

    private Canvas canvas;
    private CanvasScaler canvasScaler;

    /// <summary>
    /// Set true after a multiplayer gameplay scene has spawned the containers, and reset to false
    /// whenever a destroying scene is loaded.
    /// </summary>
    private bool isFirstGameSceneLoaded;
    public bool IsFirstSceneLoaded{
        get{
            return isFirstGameSceneLoaded;
        }
    }

    public _OnAllPlayersSpawned OnAllPlayerContainersSpawned;

    /// <summary>
    /// playerQueuer must be assigned before Awake runs, or the first subscription throws. The stats
    /// canvas is built here in code rather than loaded from a prefab.
    /// </summary>
    void Awake (){
        SceneManager.sceneLoaded += SceneManager_OnSceneLoaded;
        SceneManager.sceneUnloaded += SceneManager_OnSceneUnloaded;
        playerQueuer.OnDisconnected += OnDisconnected;
        playerQueuer.OnSpawnOnNetwork += OnSpawnOnNetwork;
        playerQueuer.OnPlayerLeftRoom += OnPlayerLeftRoom;
        playerQueuer.OnPlayerJoinedRoom += OnSpawnOnNetwork;
        
        EventManager.AddListener<GameplayEvent.SceneLoaded> (OnSceneLoaded);
        EventManager.AddListener<GameplayEvent.TollPaid> (OnTollPaid);
        EventManager.AddListener<UIEvent.MinimapInitialized> (OnMinimapInitialized);

        GameObject tempcanvas = new GameObject ();
        tempcanvas.name = "PlayerStatsCanvas";
        canvas = tempcanvas.AddComponent<Canvas> ();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A sorting order of -2 draws this overlay beneath overlay canvases left at the default
        // order of 0.
        canvas.sortingOrder = -2;
        CanvasScaler scale = tempcanvas.AddComponent<CanvasScaler> ();
        scale.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Parenting the canvas to this object lets it survive scene loads together with the
        // handler, which Start marks DontDestroyOnLoad.
        tempcanvas.transform.SetParent (this.transform);
        
    }

    void Start () {
        DontDestroyOnLoad (this.gameObject);
    }

    /// <summary>
    /// Removes every subscription made in Awake, so the static SceneManager and EventManager do not
    /// call into a destroyed handler.
    /// </summary>
    void OnDestroy () {
        playerQueuer.OnSpawnOnNetwork -= OnSpawnOnNetwork;
        playerQueuer.OnPlayerLeftRoom -= OnPlayerLeftRoom;
        playerQueuer.OnPlayerJoinedRoom -= OnSpawnOnNetwork;
        playerQueuer.OnDisconnected -= OnDisconnected;

        EventManager.RemoveListener<GameplayEvent.SceneLoaded> (OnSceneLoaded);
        EventManager.RemoveListener<GameplayEvent.TollPaid> (OnTollPaid);
        EventManager.RemoveListener<UIEvent.MinimapInitialized> (OnMinimapInitialized);
        SceneManager.sceneLoaded -= this.SceneManager_OnSceneLoaded;
        SceneManager.sceneUnloaded -= this.SceneManager_OnSceneUnloaded;

    }

    /// <summary>
    /// The scene name is recorded first so that isInDestroyingScene, called by the two setup steps,
    /// already sees the scene that has just loaded.
    /// </summary>
    private void SceneManager_OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        loadedScenes.Add (scene.name);
        SetupFriendVehicles ();
        SetupTimeOfDay();

        if (isInDestroyingScene ()) {
            isFirstGameSceneLoaded = false;
        }
    }

    void OnSceneLoaded (GameplayEvent.SceneLoaded eve) {
        //LOAD THIS IF NOT IN DESTROYING SCENE ONLY
        Debug.Log ("LOADED:" + eve.SceneName);
        // Containers are spawned only in multiplayer mode and only outside destroying scenes;
        // otherwise the queue is left as it is.
        if (!isInDestroyingScene () && GameController.Instance.gameMode == GameMode.MULTIPLAYER_MODE) {
            SpawnAllPlayerContainers ();
            SetPlayerStatsUI (GameController.Instance.playerBus.transform, PhotonNetwork.player.NickName, PhotonNetwork.player.UserId);

            isFirstGameSceneLoaded = true;
            // Clearing the cached view lets SpawnTimeOfDayController create a controller for the
            // new scene, as long as no view with ID 5 is registered.
            TimeOfDayPhotonView = null;
        }
    }

    /// <summary>
    /// Returns true if any name in DestroyedInScene is currently loaded and false for an empty
    /// array; for example, {"A"} against loaded {"A","B"} gives true.
    /// </summary>
    public bool isInDestroyingScene () {
        bool res = false;
        for (int i = 0; i < DestroyedInScene.Length; i++) {
            if (loadedScenes.Contains (DestroyedInScene[i])) {
                res = true;
                break;
            }
        }
        return res;
    }

    private void SceneManager_OnSceneUnloaded(Scene scene) {
        loadedScenes.Remove (scene.name);
    }

    private void SetupFriendVehicles () {
        if (isInDestroyingScene ()) {
            Unload ();
        } else {
            LoadFriendCars ();
        }
    }

    /// <summary>
    /// Walks backwards and loads a model only for remote players whose container has no carObject
    /// yet.
    /// </summary>
    private void LoadFriendCars () {
        for (int i = networkCarList.Count - 1; i >= 0; i--) {
            NetworkCar networkCar = networkCarList[i];
            if (networkCar.player.np.UserId != PhotonNetwork.player.UserId && networkCar.carObject == null) {
                LoadCar (networkCar);
            }
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the container objects still exist for the
    /// rest of this frame even though the collections are already empty.
    /// </summary>
    public void Unload () {
        for (int i=networkCarList.Count-1; i>=0; i--) {
            Destroy (networkCarList[i].gameObject);
        }
        networkCarList.Clear ();
        NetworkCarDictionary.Clear ();
        reportedLiveryPhotonUserIds.Clear();

        if (TimeOfDayGameObject != null) {
            Destroy (TimeOfDayGameObject);
        }
    }

    /// <summary>
    /// A duplicate user id only logs an error. SerialNumber is the list count before the add, so
    /// containers are numbered 0, 1, 2 in spawn order.
    /// </summary>
    private void spawnPlayerContainer (BOPlayerQueuer.PlayerInfo player) {
        if (!NetworkCarDictionary.ContainsKey (player.np.UserId)) {
            GameObject go = Instantiate (Resources.Load ("MultiplayerModules/OnlinePlayerContainer")) as GameObject;
            go.transform.SetParent (this.transform);

            instantiatedPlayers.Add (go);

            NetworkCar networkCar = go.GetComponent<NetworkCar> ();
            networkCar.carObjectPath = player.busId;
            networkCar.player = player;
            networkCar.SerialNumber = networkCarList.Count;

            //Get accessory data
            if (player.playerAccessory != null) {
                if (player.playerAccessory.busAccessoryModel != null) {
                    networkCar.busAccessoryModel = player.playerAccessory.busAccessoryModel;
                }
                if (player.playerAccessory.busAccessoryColor != null) {
                    networkCar.busAccessoryColor = player.playerAccessory.busAccessoryColor;
                }
                if (player.playerAccessory.busAccessoryText != null) {
                    networkCar.busAccessoryText = player.playerAccessory.busAccessoryText;
                }
                if (player.playerAccessory.busStrobeColor != null) {
                    networkCar.busStrobeColor = player.playerAccessory.busStrobeColor;
                }
            }


            BOLiveryManager.Instance.Download (networkCar);
            networkCarList.Add (networkCar);

            PhotonView photonView = go.GetComponent<PhotonView> ();
            // The view ID comes from the queued player info; it is assigned before LoadCar because
            // LoadCar branches on photonView.isMine.
            photonView.viewID = player.viewId;

            if (!isInDestroyingScene ()) {
                //Spawn car model if current scene is not destroyed
                LoadCar (networkCar);
            }

            NetworkCarDictionary.Add (player.np.UserId, networkCar);

            // The container that belongs to the local player is kept in playerNetworkCar.
            if (player.np.UserId == PhotonNetwork.player.UserId) {
                playerNetworkCar = networkCar;
            }
        } else {
            Debug.LogError (player.np.UserId + " already in dictionary");
        }

    }

    /// <summary>
    /// Builds a set of the user ids currently in the room and destroys every container whose user
    /// is missing; the loop runs backwards so RemoveAt does not skip entries.
    /// </summary>
    private void UpdatePlayerList(){
        HashSet<string> playerSet = new HashSet<string>();
        for(int a=0; a<PhotonNetwork.playerList.Length; a++){
            playerSet.Add(PhotonNetwork.playerList[a].UserId);
        }

        //Deletes disconnected car
        for(int a=networkCarList.Count-1; a>=0; a--){
            if(!playerSet.Contains(networkCarList[a].player.np.UserId)){
                Destroy(networkCarList[a].gameObject);
                networkCarList.RemoveAt(a);
            }
        }
    }

    /// <summary>
    /// For a remote player, this loads the prefab at "Bus/" plus busId and puts it under the
    /// container; for the local player, it binds the container to the bus that already exists.
    /// </summary>
    private void LoadCar (NetworkCar networkCar) {
        if(!networkCar.photonView.isMine){
                
                string busPath = "Bus/" + networkCar.player.busId;
                GameObject car = Instantiate (Resources.Load (busPath)) as GameObject;

                Rigidbody car_rb = car.GetComponent<Rigidbody> ();
                if (car.tag == "Player") {
                    car.tag = "OtherPlayer";
                }

                // GetComponentsInChildren also returns the root, and every Player tag in the
                // hierarchy becomes OtherPlayer, so lookups by the Player tag do not find remote
                // buses.
                Transform[] childTransforms = car.GetComponentsInChildren<Transform> ();
                for (int i = 0; i < childTransforms.Length; i++) {
                    if (childTransforms[i].tag == "Player") {

                        childTransforms[i].tag = "OtherPlayer";
                    }
                }

                car.transform.SetParent (networkCar.transform);
                car.transform.position = networkCar.player.pos;

                networkCar.SetComponents (car);

                BUSSIDVehicleStandardInput vehicleInput = car.GetComponent<BUSSIDVehicleStandardInput> ();
                // The remote bus gets no local input and its rigidbody is paused, with its engine
                // set to on.
                vehicleInput.IsControllable = false;
                MachineController controller = car.GetComponent<MachineController> ();
                controller.SetEngineState(VehicleState.ENGINE_ON, false);
                                
                BUSSIDRigidbodyPause rigidbodyPause = car.GetComponent<BUSSIDRigidbodyPause> ();
                rigidbodyPause.pause = true;

                //Create player stats above player's head

                SetPlayerStatsUI (car.transform, networkCar.player.np.NickName, networkCar.player.np.UserId);

                // If the minimap is not ready yet, OnMinimapInitialized adds the remote buses once
                // it is.
                if (GameController.Instance.sceneController != null && GameController.Instance.sceneController.MinimapCameraUI != null) {
                    GameController.Instance.sceneController.MinimapCameraUI.AddOtherPlayer (car.transform);
                }
        }
        else{
            networkCar.SetComponents( GameController.Instance.playerBus);
        }

    }

    /// <summary>
    /// Drains the queue from last to first, so queue [A, B, C] spawns C, then B, then A. Each entry
    /// is removed even when spawnPlayerContainer rejected it as a duplicate.
    /// </summary>
    private void SpawnAllPlayerContainers () {
        int playerQueueCount = playerQueuer.playerQueue.Count;
        for(int a=playerQueueCount-1; a>=0; a--){
            BOPlayerQueuer.PlayerInfo player = playerQueuer.playerQueue[a];
            Debug.Log("Spawn player:" + player.np.NickName);
            spawnPlayerContainer(player);
            playerQueuer.playerQueue.RemoveAt(a);
        }

        if(OnAllPlayerContainersSpawned!=null){
            OnAllPlayerContainersSpawned.Invoke();
        }
    }

    #region "Player UI"
    /// <summary>
    /// Creates a widget only for a remote user that has none yet; calls for the local user id or
    /// for a known id do nothing.
    /// </summary>
    public void SetPlayerStatsUI (Transform target, string nickname, string userId) {
        if (!playerStatDictionary.ContainsKey (userId) && userId != PhotonNetwork.player.UserId) {
            GameObject go = Instantiate (Resources.Load ("Multiplayer/PlayerStats") as GameObject, canvas.transform);
            PlayerStats stats = go.GetComponent<PlayerStats> ();
            stats.SetTarget (canvas, target, nickname, userId);
            stats.OnDestroyed = PlayerStats_OnDestroyed;
            playerStatDictionary.Add (userId, stats);
        }
    }

    private void PlayerStats_OnDestroyed (PlayerStats playerStats) {
        playerStatDictionary.Remove (playerStats.UserId);
    }
    #endregion

    #region PhotonNetwork
    /// <summary>
    /// Spawns the queued players first, then prunes containers whose players have left the room.
    /// </summary>
    void OnSpawnOnNetwork () {
        SpawnAllPlayerContainers ();
        UpdatePlayerList();
    }

    void OnPlayerJoinedRoom () {
        SpawnAllPlayerContainers ();
        UpdatePlayerList();
    }

    /// <summary>
    /// Unload destroys every container, not just the one of the player who left.
    /// </summary>
    void OnPlayerLeftRoom () {
        Debug.Log("player left room");
        Unload ();
        UpdatePlayerList();
    }

    /// <summary>
    /// Only the dictionary is cleared here; the container objects stay until UpdatePlayerList
    /// prunes them against the current room player list.
    /// </summary>
    void OnDisconnected () {
        NetworkCarDictionary.Clear ();
        UpdatePlayerList();
    }

    void OnTollPaid (GameplayEvent.TollPaid eve) {
        if (PhotonNetwork.connectedAndReady) {
            //Everyone must know the toll gate recently opened
            photonView.RPC("TollPaidRPC", PhotonTargets.Others, eve.TotalPaid, eve.TollGateId, eve.UserId);
        }
    }

    /// <summary>
    /// Ignores a payment made by the local user id and raises OpenTollGate for anyone else.
    /// </summary>
    [PunRPC]
    void TollPaidRPC(int totalPaid, string tollGateid, string userId) {
        if(userId != PhotonNetwork.player.UserId){
            EventManager.TriggerEvent<GameplayEvent.OpenTollGate> (new GameplayEvent.OpenTollGate (tollGateid, userId));
        }
    }

    #endregion

    /// <summary>
    /// Returns null when the user id has no container.
    /// </summary>
    public NetworkCar GetNetworkCar (string userId) {
        NetworkCar res = null;
        if (NetworkCarDictionary.TryGetValue (userId, out res)) {
            return res;
        }
        return null;
    }

    PhotonView TimeOfDayPhotonView;
    GameObject TimeOfDayGameObject;
    public void SpawnTimeOfDayController () {

        // A controller is created only when none is cached and no view with ID 5 is registered, so
        // a client never holds two. Init runs before the view ID is set.
        if (TimeOfDayPhotonView == null) {
            if (PhotonNetwork.networkingPeer.GetPhotonView (5) == null) {
                TimeOfDayGameObject = Instantiate (Resources.Load ("MultiplayerModules/TimeOfDayController_Multiplayer") as GameObject);
                BODayNightController tod = TimeOfDayGameObject.GetComponent<BODayNightController> ();
                tod.Init ();
                TimeOfDayGameObject.name = "TimeOfDayController_Multiplayer";

                TimeOfDayPhotonView = TimeOfDayGameObject.GetComponent<PhotonView> ();
                TimeOfDayPhotonView.viewID = 5;
            }
        }
    }

    /// <summary>
    /// In a destroying scene the controller object is destroyed; in any other scene nothing
    /// happens.
    /// </summary>
    void SetupTimeOfDay () {
        if (isInDestroyingScene ()) {
            if (TimeOfDayPhotonView != null) {
                Destroy (TimeOfDayPhotonView.gameObject);
            }
        }
    }

    /// <summary>
    /// Gives ownership of the time-of-day view to the new master client, if this client holds one.
    /// </summary>
    public override void OnMasterClientSwitched (PhotonPlayer newMasterClient) {
        if (TimeOfDayPhotonView != null) {
            TimeOfDayPhotonView.TransferOwnership (newMasterClient);
        }
    }

    /// <summary>
    /// Adds every remote bus to the minimap once the minimap exists; this reads carObject for each
    /// remote container.
    /// </summary>
    void OnMinimapInitialized (UIEvent.MinimapInitialized eve) {
        for (int i = 0; i < networkCarList.Count; i++) {
            NetworkCar networkCar = networkCarList[i];
            if (GameController.Instance.sceneController != null && GameController.Instance.sceneController.MinimapCameraUI != null && !networkCar.photonView.isMine) {
                GameController.Instance.sceneController.MinimapCameraUI.AddOtherPlayer (networkCar.carObject.transform);
            }
        }
    }

    /// <summary>
    /// Returns false at the first non-null container that is not ready; null entries are skipped,
    /// and an empty list gives true.
    /// </summary>
    public bool IsAllPlayerReady{
        get{
            bool unreadyBroken = false;
            for(int a=0; a<networkCarList.Count && !unreadyBroken; a++){
                NetworkCar networkCar = networkCarList[a];
                if(networkCar != null && !networkCar.isReady){
                    unreadyBroken = true;
                    return false;
                }
            }
            
            return true;
        }
    }

    /// <summary>
    /// Returns false if any non-null container still has no carObject; an empty list gives true.
    /// </summary>
    public bool IsAllPlayerInstantiated{
        get{
            bool unreadyBroken = false;
            for(int a=0; a<networkCarList.Count && !unreadyBroken; a++){
                NetworkCar networkCar = networkCarList[a];
                if(networkCar != null && networkCar.carObject == null){
                    unreadyBroken = true;
                    return false;
                }
            }
            
            return true;
        }
    }
}
