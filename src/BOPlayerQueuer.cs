/*
 * Tracks the players of a Photon room. Each client spawns its bus through a buffered RPC, and
 * every peer records that bus by user id along with ready and playing state. The class also keeps
 * an ordered history of joined user ids. The master client publishes that history as a
 * comma-separated room property, and clients read it to find their own index. Photon callbacks for
 * join, leave, disconnect, activity and master switches prune or clear these collections and drive
 * a reconnect path: a disconnect sets wasDisconnected, ReconnectAndJoin calls Reconnect, and
 * OnConnectedToMaster rejoins lastRoomName while the flag is still set. A rejoining client can ask
 * the master for its history entry, and the master's reply is broadcast but only acted on by the
 * matching user.
 */
using System;
using System.Collections.Generic;
using BusSimulator.Modules;
using BusSimulator.Multiplayer;
using ExitGames.Client.Photon;
using Photon;
using UnityEngine;

public class BOPlayerQueuer : PunBehaviour {
    /// <summary>
    /// Set by the first instance to run Awake, or found lazily by the Instance getter.
    /// </summary>
    public static BOPlayerQueuer _Instance;

    #region Variables

    /// <summary>
    /// One entry per Photon user id in playerViewDictionary, filled or overwritten by
    /// SpawnOnNetwork from the spawn RPC arguments.
    /// </summary>
    [Serializable]
    public class PlayerInfo {
        public int viewId;
        public string busId;
        public Vector3 pos;
        public Quaternion rot;
        public PhotonPlayer np;
        public PlayerAccessory playerAccessory;
    }

    /// <summary>
    /// Serializable so JsonUtility can turn it into the JSON string carried by the spawn RPC and
    /// parse it back on each peer. The field initializers mean an instance built with the empty
    /// constructor never holds null parts.
    /// </summary>
    [Serializable]
    public class PlayerAccessory {
        public BusAccessoryModel busAccessoryModel = new BusAccessoryModel ();
        public BusAccessoryColor busAccessoryColor = new BusAccessoryColor();
        public BusAccessoryText busAccessoryText = new BusAccessoryText ();
        public BusStrobeColor busStrobeColor = new BusStrobeColor ();
        public PlayerAccessory() {}
        public PlayerAccessory (BusAccessoryModel model, BusAccessoryColor color, BusAccessoryText text, BusStrobeColor strobeColor){
            busAccessoryModel = model;
            busAccessoryColor = color;
            busAccessoryText = text;
            busStrobeColor = strobeColor;
        }
    }

    /// <summary>
    /// Entries are added in arrival order, and only when SpawnOnNetwork sees a user id that is not
    /// yet in playerViewDictionary.
    /// </summary>
    public List<PlayerInfo> playerQueue = new List<PlayerInfo>();
    /// <summary>
    /// Keyed by PhotonPlayer.UserId. Entries are removed when a player disconnects or goes
    /// inactive, and the whole table is cleared on leaving the room or losing the connection.
    /// </summary>
    public Dictionary<string, PlayerInfo> playerViewDictionary = new Dictionary<string, PlayerInfo>();
    public Action OnSpawnOnNetwork;

    /// <summary>
    /// Ordered list of user ids in the room. Its order is what the master publishes, so it decides
    /// each client's result from GetPlayerPosition.
    /// </summary>
    public List<PlayerPosModel> joinedPlayerHistory = new List<PlayerPosModel>();

    public Action OnPlayerJoinedRoom;
    public Action OnPlayerLeftRoom;
    public Action OnDisconnected;
    public Action OnGamePrepared;

    /// <summary>
    /// Set in OnDisconnectedFromPhoton and read by OnConnectedToMaster, OnJoinedRoom and
    /// OnPhotonJoinRoomFailed to tell a reconnect apart from a first join.
    /// </summary>
    public bool wasDisconnected;
    /// <summary>
    /// Polled in Update: setting it true causes exactly one ReconnectAndJoin call on the next
    /// frame, because the flag is cleared before the call.
    /// </summary>
    public bool DoReconnect;

    private BOMultiplayerAuth multiplayerAuth;

    /// <summary>
    /// Holds user ids. Within this class ids are only removed or cleared, and its size is compared
    /// against playerViewDictionary each frame.
    /// </summary>
    public HashSet<string> playerReadyHash = new HashSet<string>();
    /// <summary>
    /// Recomputed every frame by UpdatePlayerCount.
    /// </summary>
    public bool allPlayerReady;
    public List<string> playingPlayerIds = new List<string>();

    public string lastRoomName = string.Empty;

    /// <summary>
    /// View id allocated by the latest SpawnPlayer call and sent with the spawn RPC.
    /// </summary>
    private int _CurrentPlayerViewId;
    public int CurrentPlayerViewId {
        get {
            return _CurrentPlayerViewId;
        }
    }

    private PhotonPlayer prevMasterClient;
    /// <summary>
    /// Room custom-property key under which the master stores the comma-separated history ids.
    /// </summary>
    private const string masterPlayerIdsKey ="masterPlayerIds";

    /// <summary>
    /// When false, UpdatePlayerHistory returns at once, so the history and the published room
    /// property stay as they are.
    /// </summary>
    public bool isUpdatingHistory = true;
    /// <summary>
    /// When false, the master answers no rejoin requests, so the asking client never gets
    /// OnRejoined.
    /// </summary>
    public bool isGiveJoinAck = true;
    public enum RejoinMessage{
        RejoinSuccess,
        RejoinFailedPlayerNotFoundInHistory,
        RejoinFailedMasterNotReady,
    }
    public delegate void _OnRejoined(RejoinMessage rejoinMessage,PlayerPosModel playerPosModel);
    public _OnRejoined OnRejoined;

    #endregion

    #region singleton
    /// <summary>
    /// Falls back to a scene search when _Instance is null; it can still return null if no such
    /// component exists.
    /// </summary>
    public static BOPlayerQueuer Instance{
        get{
            if(_Instance == null){
                _Instance = FindObjectOfType<BOPlayerQueuer>();
            }
            return _Instance;
        }
    }
    #endregion

    #region unity or override method
    /// <summary>
    /// Only the first instance claims _Instance. The view id is fixed at 2 so that RPCs sent
    /// through this photonView reach the matching component on every client without runtime
    /// allocation.
    /// </summary>
    void Awake(){
        if (_Instance == null)
        {
            _Instance = this;
        }
        photonView.viewID = 2;
    }

    void Start () {
        multiplayerAuth = this.GetComponent<BOMultiplayerAuth>();

        // Keeps the object alive across scene loads, so the collections, lastRoomName and
        // reconnect flags survive scene changes.
        DontDestroyOnLoad (this.gameObject);
    }
	
	// Update is called once per frame
	void Update () {
        if (DoReconnect) {
            DoReconnect = false;
            ReconnectAndJoin();
        }

        UpdatePlayerCount();
	}

    public void UpdatePlayerCount() {
        // One entry in the dictionary is not expected to be ready. For example, 4 spawned players
        // with 3 ready ids gives 3 >= 3, so the result is true; an empty dictionary gives 0 >= -1,
        // which is also true.
        if (playerReadyHash.Count >= playerViewDictionary.Count - 1) {
            allPlayerReady = true;
        } else {
            allPlayerReady = false;
        }
    }

    void OnDestroy(){
        
    }
    #endregion

    #region public method

    #region spawning
    /// <summary>
    /// Spawns at the origin with no rotation.
    /// </summary>
    public void SpawnPlayer(string busId, PlayerAccessory playerAccessory){
        SpawnPlayer(busId, Vector3.zero, Quaternion.identity, playerAccessory);
    }

    public void SpawnPlayer(string busId, Vector3 position, Quaternion rotation, PlayerAccessory playerAccessory){
        string playerAccessoryJson = JsonUtility.ToJson (playerAccessory);

        // Allocates a fresh view id on every call, so respawning sends a new id that replaces the
        // old one in the peers' PlayerInfo.
        _CurrentPlayerViewId = PhotonNetwork.AllocateViewID ();
        
        // AllBufferedViaServer makes the server order and buffer the call, so every peer runs it,
        // including the sender, and clients that join later receive it too. The local PhotonPlayer
        // travels along as the owner key.
        photonView.RPC("SpawnOnNetwork", PhotonTargets.AllBufferedViaServer, busId, position, rotation, _CurrentPlayerViewId, playerAccessoryJson, PhotonNetwork.player);
    }

    [PunRPC]
    void SpawnOnNetwork(string busId, Vector3 pos, Quaternion rot, int viewId, string busAccessoryDataJson, PhotonPlayer np){

        // A null player has no UserId to key on, so the call is dropped.
        if(np == null){
            return;
        }

        PlayerAccessory newBusAccessory = JsonUtility.FromJson<PlayerAccessory> (busAccessoryDataJson);

        PlayerInfo playerInfo = null;

        // A known user id is updated in place, so a respawn replaces the data without adding to
        // playerQueue or firing OnSpawnOnNetwork.
        if(playerViewDictionary.TryGetValue(np.UserId, out playerInfo)){
            
            // Update Player Info
            playerInfo.busId = busId;
            playerInfo.pos = pos;
            playerInfo.rot = rot;
            playerInfo.viewId = viewId;
            playerInfo.np = np;
            playerInfo.playerAccessory = newBusAccessory;
        }else{
            PlayerInfo tempPlayerInfo = new PlayerInfo();
            tempPlayerInfo.busId = busId;
            tempPlayerInfo.pos = pos;
            tempPlayerInfo.rot = rot;
            tempPlayerInfo.viewId = viewId;
            tempPlayerInfo.np = np;
            tempPlayerInfo.playerAccessory = newBusAccessory;


            // The queue entry is added and OnSpawnOnNetwork fires before the dictionary insert, so
            // handlers see the new queue entry while the dictionary does not hold it yet.
            playerQueue.Add(tempPlayerInfo);
            if(OnSpawnOnNetwork != null){
                OnSpawnOnNetwork();
            }

            playerViewDictionary.Add(np.UserId, tempPlayerInfo);
        }
    }

    public void SetReady(bool value){
        
        // Skips the update when "rdy" already holds the requested value, which avoids sending an
        // unchanged property to the server.
        if (PhotonNetwork.player.CustomProperties.ContainsKey("rdy")){
            bool rdyValue = (bool)PhotonNetwork.player.CustomProperties["rdy"];
            
            if (rdyValue == value){
                 return;
            }  
        }

        Hashtable props = new Hashtable
        {
            {"rdy", value}
        };

        // Player custom properties are synchronised by Photon to the other clients in the room.
        PhotonNetwork.player.SetCustomProperties(props);
    }
    
    public void KickPlayer(PhotonPlayer kickedUser)
    {
        // Only the master client sends a kick. The RPC goes encrypted to all clients and names
        // both the kicked user and the sender as kicker.
        if (PhotonNetwork.player.IsMasterClient)
        {
            photonView.RpcSecure("KickPlayerRPC", PhotonTargets.All, true, kickedUser.UserId, PhotonNetwork.player.UserId);
        }
    }

    [PunRPC]
    private void KickPlayerRPC(string kickedUserId, string kickerUserId, PhotonMessageInfo info)
    {
        // The kicker must be the player who actually sent the RPC
        if (info.sender == null || info.sender.UserId != kickerUserId)
        {
            return;
        }

        KickPlayerRPC(kickedUserId, kickerUserId);
    }

    public void KickPlayerRPC(string kickedUserId, string kickerUserId)
    {
        // Check if kicked player is valid
        if( PhotonNetwork.room.CustomProperties.ContainsKey("ownr"))
        {
            string ownerId = (string)PhotonNetwork.room.CustomProperties["ownr"];

            if (kickerUserId == ownerId && PhotonNetwork.player.UserId == kickedUserId)
            {
                PhotonNetwork.LeaveRoom(false);
                EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
                    mode = PopupMode.Error,
                    title = "multiplayer_popup_kicked_title",
                    message = "multiplayer_popup_kicked_text",
                    actions = new List<PopupAction>() {
                        new PopupAction("popup_ok", null, false, false, null, null, true)
                    }
                }));
            }
        }
    }
    #endregion

    #region callbacks
    /// <summary>
    /// Records the current master for OnMasterClientSwitched, publishes this player's suid and
    /// ping, rebuilds the history from the current player list, and stores the room name for a
    /// later ReJoinRoom.
    /// </summary>
    public override void OnJoinedRoom()
    {
        Debug.Log("Joined room");
        prevMasterClient = PhotonNetwork.masterClient;

        SetCustomProperties(PhotonNetwork.player);

        joinedPlayerHistory.Clear();

        UpdatePlayerHistory();

        lastRoomName = PhotonNetwork.room.Name;

        if(OnPlayerJoinedRoom != null){
            OnPlayerJoinedRoom();
        }

        // Reached after a reconnect: hides loading and the notification, raises the rejoin
        // gameplay event and respawns the time-of-day controller.
        if (wasDisconnected) {
            // Game was disconencted, stay calm.
            wasDisconnected = false;

            Debug.LogError("REJOINED ROOM");
            
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
            EventManager.TriggerEvent<UIEvent.HideNotification>(new UIEvent.HideNotification());
            EventManager.TriggerEvent (new GameplayEvent.MultiplayerRejoinedRoom ());
            BOGameObjectHandler.Instance.SpawnTimeOfDayController();
        }
    }

    public override void OnLeftRoom()
    {
        if(OnPlayerLeftRoom != null){
            OnPlayerLeftRoom();
        }

        playerViewDictionary.Clear();
        playerReadyHash.Clear();
        joinedPlayerHistory.Clear();
        playingPlayerIds.Clear();
    }

    public override void OnDisconnectedFromPhoton()
    {
        Debug.LogError("DISCONNECTED!");

        wasDisconnected = true;

        if (GameController.Instance.GameState == GameState.ON_GOING && 
            GameController.Instance.gameMode == BusSimulator.Modules.GameMode.MULTIPLAYER_MODE) {
            // Show reconnect message	
            Debug.LogWarning("Disconnected while playing");

            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
            
            // The reconnect button runs ReconnectAndJoin; the main-menu button disconnects fully
            // before ending the game.
            EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
                mode = PopupMode.Notification,
                title = GameController.Instance.GetLanguage("popuptitle_multiplayer_reconnect"),
                message = GameController.Instance.GetLanguage("popup_multiplayer_reconnect"),
                actions = new List<PopupAction>() {
                    new PopupAction("popup_multiplayer_reconnectbtn", ReconnectAndJoin, false, false, null, null, true),
                    new PopupAction("popup_multiplayer_mainmenubtn", ()=> {
                                
                                PhotonNetwork.Disconnect();
                                GameController.Instance.EndGame("main");
                            }, false, false, null, null, true)
                }
            }));
        }else if(!BOGameObjectHandler.Instance.isInDestroyingScene() && 
            GameController.Instance.GameState != GameState.ON_GOING && 
            GameController.Instance.gameMode == BusSimulator.Modules.GameMode.MULTIPLAYER_MODE)
        {
            Debug.LogWarning("Disconnected when game isn't playing");
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
            
            EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
                mode = PopupMode.Notification,
                title = GameController.Instance.GetLanguage("multiplayer_popup_error_title"),
                message = GameController.Instance.GetLanguage("multiplayer_popup_disconnectbeforeplay"),
                actions = new List<PopupAction>() {
                    new PopupAction("popup_multiplayer_mainmenubtn", ()=> {
                                
                                GameController.Instance.EndGame("main");
                            }, false, false, null, null, true)
                }
            }));
        }

        playerViewDictionary.Clear();
        playerReadyHash.Clear();

        if (OnDisconnected != null) {
            OnDisconnected();
        }
    }

    

    public override void OnConnectedToPhoton()
    {
        wasDisconnected = false;
    }

    public override void OnConnectedToMaster() {
        // This function makes the player rejoin the room right away.
        if (wasDisconnected) {
            PhotonNetwork.ReJoinRoom(lastRoomName);
        }
    }

    public override void OnConnectionFail(DisconnectCause cause){
        Debug.LogError(cause.ToString());
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg){
        // The first element of codeAndMsg is the Photon error code as a short. Three codes get a
        // popup, each only during a reconnect attempt; all other codes are ignored here.
        short errorCode = (short)codeAndMsg[0];

        if (errorCode == ErrorCode.JoinFailedWithRejoinerNotFound) {
            Debug.Log("disconnected");
            if (wasDisconnected) {
                EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));

                // This popup and the two below differ only in their message key, and each ends the
                // session on a menu return.
                EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
                    mode = PopupMode.Notification,
                    title = GameController.Instance.GetLanguage("popuptitle_multiplayerdisconnected"),
                    message = GameController.Instance.GetLanguage("popup_multiplayerdisconnected"),
                    actions = new List<PopupAction>() {
                        new PopupAction("popup_multiplayer_mainmenubtn", ()=> {
                                    PhotonNetwork.Disconnect();
                                    GameController.Instance.EndGame("main");
                                }, false, false, null, null, true)
                    }
                }));
            }

            
        }else if(errorCode == ErrorCode.AuthenticationTicketExpired){
            // authentication expired
            Debug.Log("disconnected");
            if (wasDisconnected) {
                EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));

                EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
                    mode = PopupMode.Notification,
                    title = GameController.Instance.GetLanguage("popuptitle_multiplayerdisconnected"),
                    message = GameController.Instance.GetLanguage("popuptitle_multiplayer_authexpired"),
                    actions = new List<PopupAction>() {
                        new PopupAction("popup_multiplayer_mainmenubtn", ()=> {
                                    PhotonNetwork.Disconnect();
                                    GameController.Instance.EndGame("main");
                                }, false, false, null, null, true)
                    }
                }));
            }
        }else if(errorCode == ErrorCode.GameDoesNotExist){
            Debug.Log("disconnected");
            if (wasDisconnected) {
                EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));

                EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
                    mode = PopupMode.Notification,
                    title = GameController.Instance.GetLanguage("popuptitle_multiplayerdisconnected"),
                    message = GameController.Instance.GetLanguage("popup_multiplayer_roomdoesnotexit"),
                    actions = new List<PopupAction>() {
                        new PopupAction("popup_multiplayer_mainmenubtn", ()=> {
                                    PhotonNetwork.Disconnect();
                                    GameController.Instance.EndGame("main");
                                }, false, false, null, null, true)
                    }
                }));
            }
        }
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        UpdatePlayerHistory();

        playerViewDictionary.Remove(otherPlayer.UserId);
        playerReadyHash.Remove(otherPlayer.UserId);
        RemovePlayer(otherPlayer);
        playingPlayerIds.Remove(otherPlayer.UserId);
        EventManager.TriggerEvent(new MultiplayerEvents.PhotonPlayerDisconnected(otherPlayer.UserId, otherPlayer.NickName));
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        UpdatePlayerHistory();

        // Guard keeps each user id at most once in playingPlayerIds.
        if (!playingPlayerIds.Contains(newPlayer.UserId))
        {
            playingPlayerIds.Add(newPlayer.UserId);
        }
    }

    /// <summary>
    /// Makes the history mirror PhotonNetwork.playerList while keeping existing order. For history
    /// [A,B,C] and players [A,C,D], B is removed and D appended, giving [A,C,D], so A and C keep
    /// their relative order.
    /// </summary>
    private void UpdatePlayerHistory() {

        if(!isUpdatingHistory){
            return;
        }
        // Remove all offline player in the history
        PhotonPlayer[] activePlayerList = PhotonNetwork.playerList;
        // Iterates backwards so RemoveAt does not shift entries that have not been visited yet.
        for (int i = (joinedPlayerHistory.Count - 1); i >= 0; i--) {
            PlayerPosModel player = joinedPlayerHistory[i];
            int ii = 0;
            bool found = false;
            while(!found && ii < activePlayerList.Length) {
                if (activePlayerList[ii].UserId == player.UserId) {
                    found = true;
                } else {
                    ii++;
                }
            }

            if (!found) {
                // Object isn't found. Remove it.
                joinedPlayerHistory.RemoveAt(i);
            }
        }

        // Add all newly online player
        PhotonPlayer pp = null;
        // New ids are appended at the end, never inserted, so positions of earlier players only
        // move when someone before them leaves.
        for (int i = 0; i < activePlayerList.Length; i++) {
            pp = activePlayerList[i];
            bool found = false;
            for (int ii = 0; ii < joinedPlayerHistory.Count; ii++) {
                if (joinedPlayerHistory[ii].UserId == pp.UserId) {
                    found = true;
                    break;
                }
            }

            if (!found) {
                PlayerPosModel newPlayer = new PlayerPosModel ();
                newPlayer.UserId = pp.UserId;
                joinedPlayerHistory.Add (newPlayer);
            }
        }
        // Publishes the result; only the master client actually writes it.
        SendMasterPlayerList();
    }

    /// <summary>
    /// Uses the master recorded on join or at the previous switch, drops that player from
    /// playingPlayerIds and removes the new master from the ready set.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient){
        RemovePlayer(prevMasterClient);
        playerReadyHash.Remove(newMasterClient.UserId);
        prevMasterClient = newMasterClient;
    }

    public override void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer){
        // Inactive players leave the dictionary and ready set, but stay in playingPlayerIds and
        // the history.
        if (otherPlayer.IsInactive) {
            // Player inactive. Remove from dictionary
            playerViewDictionary.Remove(otherPlayer.UserId);
            playerReadyHash.Remove(otherPlayer.UserId);
        }
    }

    #endregion

    #region RPCs

    /// <summary>
    /// Shows loading, then reconnects; if wasDisconnected is still set when OnConnectedToMaster
    /// fires, that callback rejoins lastRoomName.
    /// </summary>
    private void ReconnectAndJoin() {
        EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(true));
        PhotonNetwork.Reconnect();
    }

    public void PrepareGame(){
        // Sent to Others, so the caller does not fire OnGamePrepared itself. The room is then
        // hidden from lobby listings.
        photonView.RPC("PrepareGameRPC", PhotonTargets.Others);
        PhotonNetwork.room.IsVisible = false;
    }

    [PunRPC]
    private void PrepareGameRPC(){
        if(OnGamePrepared != null){
            OnGamePrepared();
        }
    }

    #endregion

    #region Join and rejoin

    public void AskMasterRejoin(){
        Debug.LogError("Call AskMasterRejoin");
        string userId = PhotonNetwork.player.UserId;
        // Every client receives the request, but only the master client answers it in
        // AskMasterRejoinRPC.
        photonView.RPC("AskMasterRejoinRPC", PhotonTargets.AllBufferedViaServer, userId);
    }

    [PunRPC]
    private void AskMasterRejoinRPC(string userId){

        // Return if not master
        if (!PhotonNetwork.isMasterClient) {
            return;
        }

        // Return if NetworkCar is null
        if (BOGameObjectHandler.Instance.playerNetworkCar == null) {
            
            // Null. Fail
            AcknowledgePlayerRejoined(userId, RejoinMessage.RejoinFailedMasterNotReady, null);

        }else{
            // Return if NetworkCar is not ready
            if (!BOGameObjectHandler.Instance.playerNetworkCar.isReady) {
            
                // Not ready, fail
                AcknowledgePlayerRejoined(userId, RejoinMessage.RejoinFailedMasterNotReady, null);

            }else{

                PlayerPosModel getPlayerPosModel = null;
                bool playerFound = false;
                // Linear search of the history for the requesting user id.
                for (int i = 0; i < joinedPlayerHistory.Count; i++)
                {
                    if(joinedPlayerHistory[i].UserId == userId){
                        playerFound = true;
                        getPlayerPosModel = joinedPlayerHistory[i];
                        break;
                    }
                }

                if (playerFound) {
                    // On success the matching history entry is sent as JSON; both failure cases
                    // send null instead.
                    AcknowledgePlayerRejoined (userId, RejoinMessage.RejoinSuccess, JsonUtility.ToJson (getPlayerPosModel));
                } else {
                    // User not found in history. Disconnected
                    AcknowledgePlayerRejoined(userId,RejoinMessage.RejoinFailedPlayerNotFoundInHistory, null);
                }
            }
        }
    }

    private void AcknowledgePlayerRejoined(string userId, RejoinMessage rejoinMessage, string playerPosModelJson) {
        if (isGiveJoinAck){
            // Broadcast to all clients because the reply is addressed by user id; each receiver
            // filters on that id.
            photonView.RPC("PlayerAcknowledgedRPC", PhotonTargets.All, userId, rejoinMessage, playerPosModelJson);
        }
    }

    [PunRPC]
    private void PlayerAcknowledgedRPC(string userId,RejoinMessage rejoinMessage, string playerPosModelJson) {

        // Only the client whose id matches reacts and parses the JSON into a PlayerPosModel for
        // OnRejoined.
        if (PhotonNetwork.player.UserId == userId) {
            if (OnRejoined != null) {
                OnRejoined(rejoinMessage, JsonUtility.FromJson<PlayerPosModel> (playerPosModelJson));
            }
        }
    }

    #endregion

    #endregion

    #region Private method

    /// <summary>
    /// Used both for departed players and for the former master on a switch.
    /// </summary>
    private void RemovePlayer(PhotonPlayer otherPlayer)
    {
        playingPlayerIds.Remove(otherPlayer.UserId);
    }

    private void SetCustomProperties(PhotonPlayer player)
    {
        // Publishes the player's own user id under "suid" and the current ping under "ping".
        Hashtable props = new Hashtable
        {
            {"suid", player.UserId},
            {"ping", PhotonNetwork.GetPing()},
        };

        player.SetCustomProperties(props);
    }

    private void SendMasterPlayerList() {
        // Joins the history ids with commas and no trailing comma, for example "A,C,D"; an empty
        // history gives an empty string.
        if (PhotonNetwork.isMasterClient) {
            string listString = string.Empty;
            for (int i = 0; i < joinedPlayerHistory.Count; i++) {
                listString += joinedPlayerHistory[i].UserId;
                if (i < (joinedPlayerHistory.Count - 1)) {
                    listString += ",";
                }
            }
            BroadcastMasterPlayerList (listString);
        }
    }

    private void BroadcastMasterPlayerList(string sentIds) {
        // Stored as a room property so all current and later clients can read it in
        // GetPlayerPosition.
        Hashtable props = new Hashtable();
        props.Add (masterPlayerIdsKey, sentIds);
        PhotonNetwork.room.SetCustomProperties (props);
    }

    /// <summary>
    /// Returns the local user's zero-based index in the master's published list, for example 1 for
    /// "C" in "A,C,D". It returns -1 when the property is absent or the id is not listed.
    /// </summary>
    public int GetPlayerPosition() {
        Debug.LogError("Player ids custom properties:" + PhotonNetwork.room.CustomProperties [masterPlayerIdsKey]);

        if( PhotonNetwork.room.CustomProperties.ContainsKey(masterPlayerIdsKey))
        {
            string recvIds = (string)PhotonNetwork.room.CustomProperties[masterPlayerIdsKey];
            Debug.LogError("PLAYER IDS:" + recvIds);
            string[] recvIdArray = recvIds.Split(',');

            for (int i = 0; i < recvIdArray.Length; i++) {
                if (PhotonNetwork.player.UserId == recvIdArray[i]) {
                    return i;
                }
            }
        }

        return -1;
    }

    #endregion

}
