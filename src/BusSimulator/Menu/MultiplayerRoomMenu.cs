/*
 * Runs the waiting room of a multiplayer match: it keeps one lobby row per active player in the
 * room, mirrors each player's ready flag, and decides when the game can start. Init wires the
 * buttons and network events. Show resets the ready state and waits for the chosen route before
 * filling the route text. Update then polls every frame to toggle the start and ready buttons, run
 * the countdown and sync readiness. Rows live in a dictionary keyed by user id plus an ordered
 * list of the same ids, and every add or remove touches both. Once the game is started or
 * prepared, the per-frame updates stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BusSimulator.Core;
using ExitGames.Client.Photon;
using PlayfabPhotonChat;
using UnityEngine;
using UnityEngine.UI;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

namespace BusSimulator.Menu
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MultiplayerRoomMenu : MenuController
    {
        [SerializeField]
        private MultiplayerLobby multiplayerLobby;
        [SerializeField]
        private PlayfabPhotonChat.ChatSpawner chatSpawner;

        [SerializeField]
        private ScrollRect playerList;
        [SerializeField]
        private Button startGameButton;
        [SerializeField]
        private Button leaveRoomButton;

        [SerializeField]
        private TMPro.TextMeshProUGUI roomInfo;

        [Header("Readiness Button")]
        [SerializeField]
        private RectTransform readyButtonsContainer;
        [SerializeField]
        private Button readyButton;
        [SerializeField]
        private Button unreadyButton;

        [Header("Master Countdown")]
        [SerializeField]
        private RectTransform playerCountdownRect;
        [SerializeField]
        private TMPro.TextMeshProUGUI masterTimeCountdownText;

        [SerializeField]
        private TMPro.TextMeshProUGUI playerCountText;
        [SerializeField]
        private BOPlayerPreviewer playerPreviewer;

        [Header("Sound")]
        [SerializeField]
        private AudioSource allPlayerReadySound;
        [SerializeField]
        private AudioSource playerReadySound;

        /// <summary>
        /// Lookup of lobby rows by user id; kept in step with currentPlayerLobbyItemList, which
        /// gives the iteration order over the same ids.
        /// </summary>
        public Dictionary<string, PlayerLobbyItem> currentPlayerLobbyItemDict = new Dictionary<string, PlayerLobbyItem>();

        private List<string> currentPlayerLobbyItemList = new List<string>();
        /// <summary>
        /// Scratch list rebuilt on each list-view refresh with the ids of active players, used
        /// afterwards to find rows that must be removed.
        /// </summary>
        private List<string> tmpUserIdList = new List<string>();

        private GameObject PlayerLobbyItemPrefab;
        private CanvasGroup canvasGroup;

        private ChatController chatController;
        private int currentMasterCountdownTime;
        private int currentMasterSecondsLeft;
        /// <summary>
        /// Moment the current countdown began; the time left is the configured wait minus the whole
        /// seconds elapsed since this moment.
        /// </summary>
        public DateTime startCountdown;
        private int prevMinuteLeft;
        private int prevSecondLeft;

        /// <summary>
        /// Besides everyone being ready, the countdown and start button need at least this many
        /// entries in the queuer's player view dictionary.
        /// </summary>
        private int minimumPlayers = 2;
        private bool isClickedReady = false;
        private bool isCountingDown = false;
        /// <summary>
        /// Set by the start button or the game-prepared event; from then on the play button,
        /// countdown and readiness updates return at once.
        /// </summary>
        private bool isGameStarted = false;
        /// <summary>
        /// Public flag consumed on the next frame: Update clears it first, then starts the
        /// multiplayer game once.
        /// </summary>
        public bool doStart = false;

        private Coroutine setupRouteRoutine;

        private void Start()
        {

        }
        /// <summary>
        /// Order each frame: a pending start request, then button and countdown state, then the
        /// countdown text, then the readiness rows.
        /// </summary>
        private void Update()
        {
            if (doStart)
            {
                doStart = false;
                TitleScreenController.Instance.StartMultiplayerGame();
            }
            UpdatePlayButton();
            UpdateMasterCountdown();
            UpdatePlayerReady();
        }
        private void OnDisable()
        {
            if (BOGameObjectHandler.Instance != null)
            {
                BOGameObjectHandler.Instance.OnAllPlayerContainersSpawned -= OnAllPlayerContainersSpawned;
            }
        }
        /// <summary>
        /// Must run before Show or Hide, which use the cached canvas group. It also loads the row
        /// prefab from Resources and spawns the chat controller that is disconnected when the room
        /// is left.
        /// </summary>
        public override void Init()
        {
            this.canvasGroup = GetComponent<CanvasGroup>();
            this.PlayerLobbyItemPrefab = Resources.Load("GUI/PlayerLobbyItem") as GameObject;
            this.chatController = this.chatSpawner.Spawn();

            this.startGameButton.onClick.AddListener(StartGameButton_OnClick);
            this.readyButton.onClick.AddListener(ReadyButton_OnClick);
            this.unreadyButton.onClick.AddListener(UnreadyButton_OnClick);
            this.leaveRoomButton.onClick.AddListener(LeaveRoomButton_OnClick);

            BOMultiplayerAuth.Instance.OnPLeftRoom += OnPLeftRoom;
            BOMultiplayerAuth.Instance.OnPLeftLobby += OnPLeftLobby;

            BOMultiplayerAuth.Instance.OnPPlayerConnected += OnPPlayerConnected;
            BOMultiplayerAuth.Instance.OnPJoinedRoom += OnPJoinedRoom;
            BOMultiplayerAuth.Instance.OnPPlayerConnected += OnPPlayerConnected;
            BOMultiplayerAuth.Instance.OnPPlayerDisconnected += OnPPlayerDisconnected;
            BOMultiplayerAuth.Instance.OnPPlayerPropertiesChanged += OnPPlayerPropertiesChanged;
            BOMultiplayerAuth.Instance.OnPMasterClientSwitched += OnPMasterClientSwitched;
            BOMultiplayerAuth.Instance.OnPPlayerActivityChanged += OnPPlayerActivityChanged;

            BOPlayerQueuer.Instance.OnGamePrepared+=OnGamePrepared;
        }
        /// <summary>
        /// Undoes the Init subscriptions, checking each singleton for null because it may already
        /// be gone at teardown.
        /// </summary>
        public override void Deinit()
        {
            if (BOGameObjectHandler.Instance != null)
            {
                BOGameObjectHandler.Instance.OnAllPlayerContainersSpawned -= OnAllPlayerContainersSpawned;
            }
            if (BOMultiplayerAuth.Instance != null)
            {
                BOMultiplayerAuth.Instance.OnPLeftRoom -= OnPLeftRoom;
                BOMultiplayerAuth.Instance.OnPLeftLobby -= OnPLeftLobby;

                BOMultiplayerAuth.Instance.OnPPlayerConnected -= OnPPlayerConnected;
                BOMultiplayerAuth.Instance.OnPJoinedRoom -= OnPJoinedRoom;
                BOMultiplayerAuth.Instance.OnPPlayerConnected -= OnPPlayerConnected;
                BOMultiplayerAuth.Instance.OnPPlayerDisconnected -= OnPPlayerDisconnected;
                BOMultiplayerAuth.Instance.OnPPlayerPropertiesChanged -= OnPPlayerPropertiesChanged;
                BOMultiplayerAuth.Instance.OnPMasterClientSwitched -= OnPMasterClientSwitched;
                BOMultiplayerAuth.Instance.OnPPlayerActivityChanged -= OnPPlayerActivityChanged;
            }
            if(BOPlayerQueuer.Instance!=null)
            {
                BOPlayerQueuer.Instance.OnGamePrepared-=OnGamePrepared;
            }
        }
        public override void Hide()
        {
            isShow = false;
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            gameObject.SetActive(false);
            // Show subscribes to this event each time it runs, so Hide removes it to keep one
            // subscription per visible period.
            BOGameObjectHandler.Instance.OnAllPlayerContainersSpawned -= OnAllPlayerContainersSpawned;
        }
        /// <summary>
        /// Resets local readiness, stamps a fresh countdown start and hides the countdown panel so
        /// a new room starts clean, then begins waiting for the route.
        /// </summary>
        public override void Show()
        {
            isShow = true;
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            gameObject.SetActive(true);
            this.chatSpawner.ConnectChat();
            BOGameObjectHandler.Instance.OnAllPlayerContainersSpawned += OnAllPlayerContainersSpawned;
            isClickedReady = false;
            readyButton.interactable = true;
            isCountingDown = false;
            this.startCountdown = System.DateTime.Now;
            this.playerCountdownRect.gameObject.SetActive(false);
            StartSetupRouteRoutine();
        }
        /// <summary>
        /// Stopping the earlier coroutine keeps only one route poll running when Show is called
        /// again before the route is ready.
        /// </summary>
        private void StartSetupRouteRoutine()
        {
            if (this.setupRouteRoutine != null)
            {
                // stop the previous room setup
                StopCoroutine(this.setupRouteRoutine);
            }
            this.setupRouteRoutine = StartCoroutine(IESetupRoom());
        }
        /// <summary>
        /// Polls once per frame until the route selection's shortest path holds at least one city,
        /// then writes the route text; it keeps waiting as long as the path stays empty.
        /// </summary>
        IEnumerator IESetupRoom()
        {
            // Need to wait for route select ot be finished
            while(this.multiplayerLobby.routeSelection.mapMenu.ShortestPath.Count <= 0)
            {
                  yield return null;
            }
            // Setup layout
            SetupRoomInfo();
        }
        /// <summary>
        /// Does nothing outside a room. It adds a row for each active player not yet shown, marking
        /// the row ready when the queuer already holds that id. It then walks the id list
        /// backwards, so RemoveAt skips no entry, and drops rows for ids no longer active. The
        /// count text shows active players only: three active players in a four-seat room give
        /// "3/4".
        /// </summary>
        private void UpdatePlayerListView()
        {
            if (!PhotonNetwork.inRoom)
            { return; }
            this.tmpUserIdList.Clear();
            int numPlayer = 0;
            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                PhotonPlayer photonPlayer = PhotonNetwork.playerList[i];
                string userId = photonPlayer.UserId;
                // Inactive players get no row and are not counted, so a player who turns inactive
                // has their row removed in the loop below.
                if (photonPlayer.IsInactive)
                {
                    continue;
                }
                tmpUserIdList.Add(userId);
                if (!currentPlayerLobbyItemDict.ContainsKey(userId))
                {
                    GameObject newPlayerItem = Instantiate(PlayerLobbyItemPrefab, playerList.content);
                    PlayerLobbyItem lobbyitem = newPlayerItem.GetComponent<PlayerLobbyItem>();
                    lobbyitem.SetData(photonPlayer);
                    currentPlayerLobbyItemDict.Add(userId, lobbyitem);
                    currentPlayerLobbyItemList.Add(userId);
                    if(BOPlayerQueuer.Instance.playerReadyHash.Contains(userId))
                    {
                        lobbyitem.SetReady(true);
                    }
                }
                numPlayer++;
            }
            for (int i = currentPlayerLobbyItemList.Count - 1; i >= 0; i--)
            {
                string key = currentPlayerLobbyItemList[i];
                if (!tmpUserIdList.Contains(key))
                {
                    Destroy(currentPlayerLobbyItemDict[key].gameObject);
                    currentPlayerLobbyItemDict.Remove(key);
                    currentPlayerLobbyItemList.RemoveAt(i);
                }
            }
            playerCountText.text = numPlayer + "/" + PhotonNetwork.room.MaxPlayers.ToString();
        }
        private void PrepareMasterClient()
        {
            if (PhotonNetwork.isMasterClient)
            {
                this.startGameButton.gameObject.SetActive(true);
            }
            else
            {
                this.startGameButton.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Refreshes every row's data, and also its master marker when a new master client is
        /// passed in.
        /// </summary>
        private void UpdatePlayerListData(PhotonPlayer newMasterClient = null)
        {
            for (int i = 0; i < currentPlayerLobbyItemList.Count; i++)
            {
                PlayerLobbyItem playerItem = currentPlayerLobbyItemDict[currentPlayerLobbyItemList[i]];
                playerItem.RefreshData();
                if (newMasterClient != null)
                {
                    playerItem.RefreshMaster(newMasterClient);
                }
            }
        }
        /// <summary>
        /// Destroys each row object before emptying both collections, so no rows are left under the
        /// scroll content.
        /// </summary>
        private void ClearPlayerList()
        {
            for (int i = currentPlayerLobbyItemList.Count - 1; i >= 0; i--)
            {
                string key = currentPlayerLobbyItemList[i];
                if (currentPlayerLobbyItemDict.ContainsKey(key))
                {
                    Destroy(currentPlayerLobbyItemDict[key].gameObject);
                    currentPlayerLobbyItemDict.Remove(key);
                }
            }
            currentPlayerLobbyItemList.Clear();
            currentPlayerLobbyItemDict.Clear();
        }
        // ===============
        // Button listener
        // ===============
        /// <summary>
        /// Call by ready button.
        /// Marks the local player as ready and swaps the ready buttons.
        /// </summary>
        private void ReadyButton_OnClick()
        {
            BOPlayerQueuer.Instance.SetReady(true);
            this.readyButton.gameObject.SetActive(false);
            this.unreadyButton.gameObject.SetActive(true); 
        }
        private void UnreadyButton_OnClick()
        {
            BOPlayerQueuer.Instance.SetReady(false);
            this.readyButton.gameObject.SetActive(true);
            this.unreadyButton.gameObject.SetActive(false);
        }
        private void LeaveRoomButton_OnClick()
        {
            this.multiplayerLobby.LeaveRoom();
        }
        /// <summary>
        /// Marks the game as started so the per-frame updates stop. The master also stores the
        /// number of players in the queuer's join history as the "maxplyrcount" room property
        /// before the game starts.
        /// </summary>
        private void StartGameButton_OnClick()
        {
            isGameStarted = true;
            if (PhotonNetwork.isMasterClient)
            {
                PhotonHashtable properties = new PhotonHashtable
                {
                    { "maxplyrcount", BOPlayerQueuer.Instance.joinedPlayerHistory.Count }
                };
                PhotonNetwork.room.SetCustomProperties(properties);
            }
            TitleScreenController.Instance.StartMultiplayerGame();
        }
        // ===============
        // Handlers
        // ===============
        /// <summary>
        /// Called when leaving the room
        /// </summary>
        private void OnPLeftRoom()
        {
            // Clears local readiness, drops the chat connection and all rows, and brings back the
            // ready button so the next room starts unready.
            BOPlayerQueuer.Instance.SetReady(false);
            chatController.Disconnect();
            ClearPlayerList();
            this.readyButton.gameObject.SetActive(true);
            this.unreadyButton.gameObject.SetActive(false);
        }
        /// <summary>
        /// Same reset as leaving a room, except that the chat connection is left as it is.
        /// </summary>
        private void OnPLeftLobby()
        {
            BOPlayerQueuer.Instance.SetReady(false);
            ClearPlayerList();
            this.readyButton.gameObject.SetActive(true);
            this.unreadyButton.gameObject.SetActive(false);
        }
        private void OnPJoinedRoom()
        {
            // A room missing required custom properties is left without becoming inactive, and the
            // last-joined room record is cleared; the refresh below still runs after the leave
            // request.
            if (!BOMultiplayerAuth.Instance.IsCurrentRoomCustomPropertiesComplete())
            {
                Debug.LogError("Custom properties of this room is not complete");
                PhotonNetwork.LeaveRoom(becomeInactive: false);
                BOContinue.ClearLastJoinedRoom();
            }
            PrepareMasterClient();
            UpdatePlayerListView();
            UpdatePlayerListData();
        }
        /// <summary>
        /// Connections, disconnections and activity changes all take the same three steps: master
        /// buttons, then rows, then row data.
        /// </summary>
        private void OnPPlayerConnected(PhotonPlayer player)
        {
            PrepareMasterClient();
            UpdatePlayerListView();
            UpdatePlayerListData();
        }
        private void OnPPlayerDisconnected(PhotonPlayer player)
        {
            PrepareMasterClient();
            UpdatePlayerListView();
            UpdatePlayerListData();
        }
        /// <summary>
        /// Scans the event arguments for a hashtable holding both "suid" and "ping", and sets the
        /// ping on the row whose user id matches "suid". Any other property change only triggers
        /// the readiness sync.
        /// </summary>
        private void OnPPlayerPropertiesChanged(object[] playerAndUpdatedProps)
        {
            for (int i = 0; i < playerAndUpdatedProps.Length; i++)
            {
                if (playerAndUpdatedProps[i] is PhotonHashtable)
                {
                    PhotonHashtable cp = (PhotonHashtable)playerAndUpdatedProps[i];
                    if (cp.ContainsKey("suid") && cp.ContainsKey("ping"))
                    {
                        string suid = (string)cp["suid"];
                        int ping = (int)cp["ping"];
                        if (currentPlayerLobbyItemDict.ContainsKey(suid))
                        {
                            currentPlayerLobbyItemDict[suid].SetPing(ping);
                        }
                    }
                }
            }
            UpdatePlayerReady();
        }
        /// <summary>
        /// A running countdown restarts from now, so after a master switch the full configured wait
        /// runs again before the master leaves.
        /// </summary>
        private void OnPMasterClientSwitched(PhotonPlayer newMasterClient)
        {
            if (this.isCountingDown)
            {
                this.startCountdown = DateTime.Now;
            }
            PrepareMasterClient();
            UpdatePlayerListData(newMasterClient);
        }
        /// <summary>
        /// Raised by the game object handler; Show subscribes, while Hide, OnDisable and Deinit
        /// unsubscribe.
        /// </summary>
        private void OnAllPlayerContainersSpawned()
        {
            playerPreviewer.LoadPreviewBuses();
        }
        private void OnPPlayerActivityChanged(PhotonPlayer otherPlayer)
        {
            PrepareMasterClient();
            UpdatePlayerListView();
            UpdatePlayerListData();
        }
        void OnGamePrepared()
        {
            isGameStarted = true;
        }

        /// <summary>
        /// Skipped once the game has started. The master is never counted as ready, sees the start
        /// button instead of the ready buttons, and can press start only when everyone is ready and
        /// there are at least minimumPlayers. Other clients follow the same countdown rule but see
        /// the ready buttons. In both cases the countdown starts on the first frame the condition
        /// holds. When it fails, the sound stops, counting resets and the panel hides.
        /// </summary>
        private void UpdatePlayButton()
        {
            if (isGameStarted)
            {
                return;
            }
            BOPlayerQueuer.Instance.UpdatePlayerCount();
            if (PhotonNetwork.isMasterClient)
            {
                // Always set player ready to false if he is player master
                BOPlayerQueuer.Instance.SetReady(false);
                this.startGameButton.gameObject.SetActive(true);
                this.readyButtonsContainer.gameObject.SetActive(false);
                if (BOPlayerQueuer.Instance.allPlayerReady && BOPlayerQueuer.Instance.playerViewDictionary.Count >= minimumPlayers)
                {
                    this.startGameButton.interactable = true;
                    if (!isCountingDown)
                    {
                        // Stamped only on the switch to counting, so later frames keep the same
                        // start time.
                        isCountingDown = true;
                        this.startCountdown = DateTime.Now;
                        this.playerCountdownRect.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if(this.allPlayerReadySound.isPlaying)
                    {
                        this.allPlayerReadySound.Stop();
                    }
                    this.startGameButton.interactable = false;
                    isCountingDown = false;
                    this.playerCountdownRect.gameObject.SetActive(false);
                }
            }
            else
            {
                this.startGameButton.gameObject.SetActive(false);
                this.readyButtonsContainer.gameObject.SetActive(true);
                if (BOPlayerQueuer.Instance.allPlayerReady && BOPlayerQueuer.Instance.playerViewDictionary.Count >= minimumPlayers)
                {
                    if (!isCountingDown)
                    {
                        isCountingDown = true;
                        this.startCountdown = DateTime.Now;
                        this.playerCountdownRect.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if(this.allPlayerReadySound.isPlaying)
                    {
                        this.allPlayerReadySound.Stop();
                    }
                    isCountingDown = false;
                    this.playerCountdownRect.gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Skipped once the game has started. While counting, it turns elapsed whole seconds into
        /// time left and shows it as mm:ss. With a 90 second wait and 25 seconds elapsed, 65 are
        /// left, m is 1 and s is 5, so the text reads "01:05".
        /// </summary>
        private void UpdateMasterCountdown()
        {
            if (isGameStarted)
            {
                return;
            }
            if (isCountingDown)
            {
                this.currentMasterCountdownTime = (int)(DateTime.Now - this.startCountdown).TotalSeconds;
                this.currentMasterSecondsLeft = GameController.Instance.database.gameConfig.multiplayer.playerReadyWait - currentMasterCountdownTime;
                int m = Mathf.FloorToInt(this.currentMasterSecondsLeft / 60);
                int s = this.currentMasterSecondsLeft % 60;
                // The beep plays whenever the shown seconds value changes, about once per second
                // while counting.
                if(this.prevSecondLeft!=s)
                {
                    this.prevSecondLeft= s;
                    PlayBeep();
                }
                string mStr = (m < 10) ? "0" + m.ToString() : m.ToString();
                string sStr = (s < 10) ? "0" + s.ToString() : s.ToString();
                this.masterTimeCountdownText.text = mStr + ":" + sStr;
                // The master leaves the room when the countdown runs out
                if (this.currentMasterSecondsLeft <= 0 && PhotonNetwork.isMasterClient)
                {
                    // Only the master leaves here, without becoming inactive, and it also clears
                    // the last-joined room record.
                    PhotonNetwork.LeaveRoom(becomeInactive: false);
                    BOContinue.ClearLastJoinedRoom();
                }
            }
        }
        /// <summary>
        /// Calling Stop before Play restarts the clip from its start, even while the last beep is
        /// still playing.
        /// </summary>
        private void PlayBeep()
        {
            this.allPlayerReadySound.Stop();
            this.allPlayerReadySound.Play();
        }
        private void SetupRoomInfo()
        {
            roomInfo.text = GetCurrentRoute().ToString();
        }
        /// <summary>
        /// Maps each city id in the shortest path to its name through Database.GetCity and joins
        /// the names with "&gt;", so a three-city path gives "A&gt;B&gt;C" and an empty path gives
        /// an empty string.
        /// </summary>
        private string GetCurrentRoute()
        {
            string routeString = string.Empty;
            List<string> shortestPath = multiplayerLobby.routeSelection.mapMenu.ShortestPath;
            Debug.Log("Shortestpath count:" + shortestPath.Count);
            for (int i = 0; i < shortestPath.Count; i++)
            {
                City city = Database.GetCity(shortestPath[i]);
                routeString += city.name;
                Debug.Log(city.name);
                if (i < shortestPath.Count - 1)
                {
                    routeString += ">";
                }

            }
            Debug.Log("city routes:" + routeString);
            return routeString;
        }
        /// <summary>
        /// Skipped once the game has started. For each row it reads the player's "rdy" custom
        /// property, with a missing key meaning not ready. It then adds or removes the user id in
        /// the queuer's ready set and plays the ready sound only when an id is newly added. Rows
        /// without a player or user id are left unchanged.
        /// </summary>
        private void UpdatePlayerReady()
        {
            if (isGameStarted)
            {
                return;
            }
            for (int i = 0; i < currentPlayerLobbyItemList.Count; i++)
            {
                PlayerLobbyItem playerItem = currentPlayerLobbyItemDict[currentPlayerLobbyItemList[i]];
                if (playerItem == null || playerItem.Player == null || playerItem.Player.UserId == null)
                {
                    continue;
                }
                bool isReady = false;
                if (playerItem.Player.CustomProperties.ContainsKey("rdy"))
                {
                    isReady = (bool)playerItem.Player.CustomProperties["rdy"];
                }
                if (isReady)
                {
                    if (!BOPlayerQueuer.Instance.playerReadyHash.Contains(playerItem.Player.UserId))
                    {
                        BOPlayerQueuer.Instance.playerReadyHash.Add(playerItem.Player.UserId);
                        playerReadySound.Play();
                    }
                }
                else
                {
                    if (BOPlayerQueuer.Instance.playerReadyHash.Contains(playerItem.Player.UserId))
                    {
                        BOPlayerQueuer.Instance.playerReadyHash.Remove(playerItem.Player.UserId);
                    }
                }
                playerItem.SetReady(isReady);
            }
        }
    }
}
