/*
 * Runs the multiplayer lobby screen. Showing it resizes and uploads the player's bus livery, then
 * opens server login, the rejoin menu, the room list or the room menu, or joins a lobby, depending
 * on the Photon connection state and any remembered last room. Init finds the child menus and
 * subscribes to the connection and room callbacks relayed by BOMultiplayerAuth; those callbacks
 * switch the visible child menu and clear the loading indicator. Joining a room loads its custom
 * properties into the route map and spawns the player's bus through BOPlayerQueuer. Game start
 * passes through the title screen event, and non-master clients show a short countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using static BusSimulator.Modules.MultiplayerMode;
using PlayFab;
using BusSimulator.Modules;

namespace BusSimulator.Menu
{
    public class MultiplayerLobby : MenuController
    {
        /// <summary>
        /// Callback type for RouteSelectionOnClickReady, which relays the route selection's ready
        /// click to whoever subscribes on this lobby.
        /// </summary>
        public delegate void _RouteSelectionOnClickReady();
        /// <summary>
        /// Shared route selection menu. This lobby hides and shows its map content, resets its
        /// selection on room changes and forwards its ready clicks.
        /// </summary>
        public RouteSelectionMenuV2 routeSelection;

        /// <summary>
        /// Assigned in the inspector; the code shown here never reads it.
        /// </summary>
        [SerializeField]
        private ScrollRect mapScrollRect;

        /// <summary>
        /// Search field and button for filtering the room list. Init wires the button, and the
        /// handler builds an SQL lobby filter from the text.
        /// </summary>
        [Header("Room search")]
        [SerializeField]
        private InputField SearchTextField;
        [SerializeField]
        private Button SearchButton;

        /// <summary>
        /// Overlay shown to non-master clients while they count down to the game start; Init hides
        /// it and WaitAndStartGame shows it.
        /// </summary>
        [Header("Loading Overlay")]
        [SerializeField]
        private RectTransform StartGameLoadingverlay;
        [SerializeField]
        private TMPro.TextMeshProUGUI CountdownText;

        /// <summary>
        /// Raised from OnClickReadyAction while the lobby is enabled. It is null-checked, so having
        /// no subscriber is allowed.
        /// </summary>
        public _RouteSelectionOnClickReady RouteSelectionOnClickReady;

        /// <summary>
        /// Set when the master server connection reports in; cleared by Hide and by a successful
        /// JoinRoom request.
        /// </summary>
        private bool connectedToMaster;
        /// <summary>
        /// Set in OnPJoinedLobby; cleared by Hide and by a successful JoinRoom request.
        /// </summary>
        private bool joinedLobby;
        /// <summary>
        /// Name of the last room a join was requested for, set only when BOMultiplayerAuth accepts
        /// the request. OnPJoinRoomFailed rejoins this name for the inactive player error.
        /// </summary>
        private string lastTryVisitingRoomName=string.Empty;
        
        /// <summary>
        /// Fetched in Init. ShowMap fades and locks the whole lobby panel through it while the
        /// route map is open.
        /// </summary>
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Obtained in Init; the code shown here never reads it.
        /// </summary>
        private PhotonView photonView;

        /// <summary>
        /// Child menus found in Init, including inactive children. EnterLobby, the PUN callbacks
        /// and the back handler switch between them.
        /// </summary>
        private MultiplayerServerLogin multiplayerServerLogin;
        private MultiplayerRoomMenu multiplayerRoomMenu;
        private MultiplayerCreateRoomMenu multiplayerCreateRoomMenu;
        private MultiplayerRoomListMenu multiplayerRoomListMenu;
        private MultiplayerRejoinRoomMenu multiplayerRejoinRoomMenu;

        /// <summary>
        /// Forwards to the rejoin menu, so it needs Init to have run first; before that the field
        /// is null.
        /// </summary>
        public bool IsTryingRejoin { get { return multiplayerRejoinRoomMenu.IsTryingRejoin; } }
        /// <summary>
        /// Garage source of the currently active bus, whose livery texture Show resizes and uploads
        /// before the lobby opens.
        /// </summary>
        private LoadBusModel _BusGarage;

        /// <summary>
        /// Inspector test toggles. Update acts on each one once and then resets it to false.
        /// </summary>
        public bool TestContinueGame;
        public bool TestClearDontRemind;

        /// <summary>
        /// True while ShowMap(true) is in effect. The back handler closes the map first when it is
        /// open over the create room menu.
        /// </summary>
        bool isMapOpened;

        /// <summary>
        /// Looks up the garage on Awake only when nothing was assigned, so an existing reference is
        /// kept.
        /// </summary>
        private void Awake()
        {
            if (_BusGarage == null)
            {
                _BusGarage = FindObjectOfType<LoadBusModel>();
            }
        }

        /// <summary>
        /// Polls the test toggles every frame. ContinueGame opens the rejoin menu, and clearing the
        /// two keys makes the pay reminders appear again.
        /// </summary>
        private void Update()
        {
            if (TestContinueGame)
            {
                TestContinueGame = false;
                ContinueGame();
            }
            if (TestClearDontRemind)
            {
                TestClearDontRemind = false;
                PlayerPrefs.DeleteKey("MultiplayerConvoyDontRemindPay");
                PlayerPrefs.DeleteKey("MultiplayerLodgerDontRemindPay");
            }
        }

        #region Override Method
        #region Init Deinit
        /// <summary>
        /// Init must run before Show or any callback, because the child menus, canvas group and
        /// button listener are only set up here.
        /// </summary>
        public override void Init()
        {
            this.canvasGroup = GetComponent<CanvasGroup>();
            this.photonView = PhotonView.Get(this);
            this.multiplayerServerLogin = GetComponentInChildren<MultiplayerServerLogin>(true);
            this.multiplayerRoomMenu = GetComponentInChildren<MultiplayerRoomMenu>(true);
            this.multiplayerCreateRoomMenu = GetComponentInChildren<MultiplayerCreateRoomMenu>(true);
            this.multiplayerRoomListMenu = GetComponentInChildren<MultiplayerRoomListMenu>(true);
            this.multiplayerRejoinRoomMenu = GetComponentInChildren<MultiplayerRejoinRoomMenu>(true);

            // Adds a listener on every call, so calling Init more than once would run the search
            // once per call.
            this.SearchButton.onClick.AddListener(SearchButton_OnClick);

            StartGameLoadingverlay.gameObject.SetActive(false);
            // Removes the handler before adding it, which leaves a single OnGamePrepared
            // subscription even if Init runs again.
            BOPlayerQueuer.Instance.OnGamePrepared -= OnGamePrepared;
            BOPlayerQueuer.Instance.OnGamePrepared += OnGamePrepared;

            // Every connection and room callback this lobby reacts to comes through
            // BOMultiplayerAuth. Deinit removes the same handlers.
            BOMultiplayerAuth.Instance.OnPFError += OnPFError;
            BOMultiplayerAuth.Instance.OnPConnectedToPhoton += OnPConnectedToPhoton;
            BOMultiplayerAuth.Instance.OnPLeftRoom += OnPLeftRoom;
            BOMultiplayerAuth.Instance.OnPMasterClientSwitched += OnPMasterClientSwitched;
            BOMultiplayerAuth.Instance.OnPJoinRoomFailed += OnPJoinRoomFailed;
            BOMultiplayerAuth.Instance.OnPCreatedRoom += OnPCreatedRoom;
            BOMultiplayerAuth.Instance.OnPJoinedLobby += OnPJoinedLobby;
            BOMultiplayerAuth.Instance.OnPFailedToConnectToPhoton += OnPFailedToConnectToPhoton;
            BOMultiplayerAuth.Instance.OnPConnectionFail += OnPConnectionFail;
            BOMultiplayerAuth.Instance.OnPDisconnectedFromPhoton += OnPDisconnectedFromPhoton;
            BOMultiplayerAuth.Instance.OnPJoinedRoom += OnPJoinedRoom;
            BOMultiplayerAuth.Instance.OnPPlayerDisconnected += OnPPlayerDisconnected;
            BOMultiplayerAuth.Instance.OnPConnectedToMaster += OnPConnectedToMaster;
            BOMultiplayerAuth.Instance.OnPMaxCccuReached += OnPMaxCccuReached;
        }

        /// <summary>
        /// Each singleton is null-checked before unsubscribing, because Deinit can run when those
        /// objects no longer exist.
        /// </summary>
        public override void Deinit()
        {
            if (BOPlayerQueuer.Instance != null && BOPlayerQueuer.Instance.OnGamePrepared != null)
            {
                BOPlayerQueuer.Instance.OnGamePrepared -= OnGamePrepared;
            }
            if (TitleScreenController.Instance != null)
            {
                TitleScreenController.Instance.OnStartMultiplayerGame -= TitleScreen_OnStartMultiplayerGame;
            }

            if (BOMultiplayerAuth.Instance != null)
            {
                BOMultiplayerAuth.Instance.OnPFError -= OnPFError;
                BOMultiplayerAuth.Instance.OnPConnectedToPhoton -= OnPConnectedToPhoton;
                BOMultiplayerAuth.Instance.OnPLeftRoom -= OnPLeftRoom;
                BOMultiplayerAuth.Instance.OnPMasterClientSwitched -= OnPMasterClientSwitched;
                BOMultiplayerAuth.Instance.OnPJoinRoomFailed -= OnPJoinRoomFailed;
                BOMultiplayerAuth.Instance.OnPCreatedRoom -= OnPCreatedRoom;
                BOMultiplayerAuth.Instance.OnPJoinedLobby -= OnPJoinedLobby;
                BOMultiplayerAuth.Instance.OnPFailedToConnectToPhoton -= OnPFailedToConnectToPhoton;
                BOMultiplayerAuth.Instance.OnPConnectionFail -= OnPConnectionFail;
                BOMultiplayerAuth.Instance.OnPDisconnectedFromPhoton -= OnPDisconnectedFromPhoton;
                BOMultiplayerAuth.Instance.OnPJoinedRoom -= OnPJoinedRoom;
                BOMultiplayerAuth.Instance.OnPPlayerDisconnected -= OnPPlayerDisconnected;
                BOMultiplayerAuth.Instance.OnPConnectedToMaster -= OnPConnectedToMaster;
                BOMultiplayerAuth.Instance.OnPMaxCccuReached -= OnPMaxCccuReached;
            }
        }
        #endregion

        #region Hide Show
        /// <summary>
        /// Hides the garage and the route map while the lobby is visible. Subscribes to the ready
        /// click and the multiplayer start event for as long as the lobby is enabled; OnDisable
        /// undoes each step.
        /// </summary>
        void OnEnable()
        {
            TitleScreenController.Instance.LoadBus.garage.SetActive(false);
            routeSelection.mapMenu.mapContent.SetActive(false);
            routeSelection.OnClickReadyAction += OnClickReadyAction;
            if (TitleScreenController.Instance != null)
            {
                TitleScreenController.Instance.OnStartMultiplayerGame += TitleScreen_OnStartMultiplayerGame;
            }
        }

        /// <summary>
        /// Restores the garage, the map content and the go button that the lobby state may have
        /// changed. The garage chain is checked for null because teardown order is not fixed.
        /// </summary>
        private void OnDisable()
        {
            if (TitleScreenController.Instance != null && TitleScreenController.Instance.LoadBus != null && TitleScreenController.Instance.LoadBus.garage != null)
            {
                TitleScreenController.Instance.LoadBus.garage.SetActive(true);
            }
            routeSelection.mapMenu.mapContent.SetActive(true);
            routeSelection.OnClickReadyAction -= OnClickReadyAction;
            if(TitleScreenController.Instance!=null)
            {
                TitleScreenController.Instance.OnStartMultiplayerGame -= TitleScreen_OnStartMultiplayerGame;
            }
            routeSelection.goButton.interactable = true;
        }

        /// <summary>
        /// The object is deactivated before Photon disconnects. As a result,
        /// OnPDisconnectedFromPhoton sees the lobby inactive and shows no error popup for this
        /// deliberate disconnect.
        /// </summary>
        public override void Hide()
        {
            TitleScreenController.Instance.LoadBus.garage.SetActive(true);
            gameObject.SetActive(false);
            // The route selection is closed only in multiplayer mode.
            if(GameController.Instance.gameMode==GameMode.MULTIPLAYER_MODE)
            {
                routeSelection.Hide();
            }
            joinedLobby = false;
            connectedToMaster = false;
            if (PhotonNetwork.connected)
            {
                // Leaves the room with false, then leaves the lobby, then disconnects, and only
                // when a connection exists.
                PhotonNetwork.LeaveRoom(false);
                PhotonNetwork.LeaveLobby();
                PhotonNetwork.Disconnect();
            }
        }

        /// <summary>
        /// Opening sequence: activate, reset the child menus when fully offline, close the map,
        /// then resize the livery texture. Only after the resize callback does the livery upload
        /// start, followed by EnterLobby.
        /// </summary>
        public override void Show()
        {
            Debug.Log("Is this object null?" + (gameObject == null));
            gameObject.SetActive(true);
            // The child menus are reset only when there is no connection and no room. A player who
            // is still connected keeps the current menu until EnterLobby picks one.
            if (!PhotonNetwork.connected && !PhotonNetwork.inRoom)
            {
                multiplayerCreateRoomMenu.Hide();
                multiplayerRoomMenu.Hide();
                multiplayerRoomListMenu.Hide();
                multiplayerRejoinRoomMenu.Hide();
                multiplayerServerLogin.Hide();
            }
            ShowMap(false);
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading("Preparing Livery", LoadingMode.Text));
            // Assumes the garage has an active bus with a BusTexture child whose livery is a
            // Texture2D; the cast fails otherwise.
            var playerBus = _BusGarage.CurrentActiveBus.GetComponentInChildren<BusTexture>();
            var oldLiverTex = (Texture2D)playerBus.GetLiveryTexture();
            Debug.Log("MY TEXTURE FORMAT:" + oldLiverTex.format);
            BOImageHolder.Instance.PrepareResizeImage(oldLiverTex, () =>
            {
                // The retry counter is reset for each Show so every opening gets a fresh set of
                // upload retries.
                liveryAPIRetryCounter = 0;
                PrepareLiveryAndEnterLobby();
            });
        }

        /// <summary>
        /// Counts failed livery uploads within one Show. It is compared with maxLiveryRetryCount
        /// before each retry.
        /// </summary>
        int liveryAPIRetryCounter = 0;
        private readonly int maxLiveryRetryCount = 3;
        /// <summary>
        /// Uploads the resized livery. Success enters the lobby. A failure retries while the
        /// counter is below 3; once that limit is reached the lobby is entered anyway, so an upload
        /// failure never keeps the player out.
        /// </summary>
        private void PrepareLiveryAndEnterLobby()
        {
            BussidAPI.Instance.SendLiveryFromBOImageHolder(() =>
            {
                EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
                EnterLobby();
            }, () =>
            {
                if (liveryAPIRetryCounter < maxLiveryRetryCount)
                {
                    Debug.Log("Retry call API for livery setup, count:" + liveryAPIRetryCounter);
                    PrepareLiveryAndEnterLobby();
                    liveryAPIRetryCounter++;
                }
                else
                {
                    EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
                    EnterLobby();
                }
            });
        }

        /// <summary>
        /// Picks the first screen from the connection state. Offline opens server login. Connected
        /// with a remembered room opens the rejoin menu. Otherwise it opens the room menu when in a
        /// room, the room list when in a lobby, or joins the lobby.
        /// </summary>
        private void EnterLobby()
        {
            if (!PhotonNetwork.connected)
            {
                multiplayerServerLogin.Show();
            }
            else
            {
                multiplayerServerLogin.Hide();
                // Both null and empty count as no remembered room; LeaveRoom clears this value.
                string lastJoinedRoomName = BOContinue.GetLastJoinedRoom();
                if (lastJoinedRoomName != null && lastJoinedRoomName != string.Empty)
                {
                    Debug.LogError("CONTINUE GAME");
                    ContinueGame();
                }
                else
                {
                    multiplayerRejoinRoomMenu.Hide();
                    if (PhotonNetwork.inRoom)
                    {
                        multiplayerRoomMenu.Show();
                    }
                    else if (PhotonNetwork.insideLobby)
                    {
                        multiplayerRoomListMenu.Show();
                    }
                    else
                    {
                        JoinLobby();
                    }
                }
            }
            // Installs the custom back handler whichever branch was taken.
            SetupBackButton();
        }
        #endregion Hide Show
        #endregion Override Method
        /// <summary>
        /// Shows either the route map or the lobby panel, never both. The alpha, interactable and
        /// raycast flags are all switched so a hidden panel cannot catch taps through the map. The
        /// selection is reset in both directions.
        /// </summary>
        public void ShowMap(bool value)
        {
            routeSelection.ResetSelection();
            if (value)
            {
                isMapOpened = true;
                canvasGroup.alpha = 0;
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
                routeSelection.mapMenu.mapContent.SetActive(true);
            }
            else
            {
                isMapOpened = false;
                canvasGroup.alpha = 1f;
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
                routeSelection.mapMenu.mapContent.SetActive(false);
            }
        }

        /// <summary>
        /// The back handler does nothing while a connection or an auth request is in progress.
        /// Otherwise it undoes one level: it leaves the room, closes the map or the create room
        /// menu, or disconnects and navigates back.
        /// </summary>
        private void SetupBackButton()
        {
            Holder.SetupNavigator(MenusHolder.NavigatorType.Custom, () =>
            {
                Debug.Log("Connecting:" + PhotonNetwork.connecting);
                if (PhotonNetwork.connecting || BOMultiplayerAuth.Instance.isLoading)
                {
                    return;
                }
                if (PhotonNetwork.connected)
                {
                    if (PhotonNetwork.inRoom)
                    {
                        LeaveRoom();
                    }
                    else if (PhotonNetwork.insideLobby)
                    {
                        // In the lobby with the create room menu open, back first closes the map
                        // if it is open, and on the next press returns to the room list instead of
                        // disconnecting.
                        if (multiplayerCreateRoomMenu.isShow)
                        {
                            if (isMapOpened)
                            {
                                ShowMap(false);
                            }
                            else
                            {
                                multiplayerCreateRoomMenu.Hide();
                                multiplayerRoomListMenu.Show();
                            }
                        }
                        else
                        {
                            // Leaving the lobby from the room list drops the Photon connection
                            // too, so the next Show starts again at server login.
                            PhotonNetwork.LeaveLobby();
                            PhotonNetwork.Disconnect();
                            Holder.Goback();
                            Debug.LogError("Disconnect");
                        }
                    }
                    else
                    {
                        PhotonNetwork.Disconnect();
                        Holder.Goback();
                    }
                }
                else
                {
                    Holder.Goback();
                }
            });
        }

        #region PUN Callback
        /// <summary>
        /// On connecting, a remembered room sends the player to the rejoin menu; with no remembered
        /// room nothing happens here, and the master connection callback joins the lobby.
        /// </summary>
        public void OnPConnectedToPhoton()
        {
            string lastJoinedRoomName = BOContinue.GetLastJoinedRoom();
            if (lastJoinedRoomName != null && lastJoinedRoomName != string.Empty)
            {
                ContinueGame();
            }
        }

        /// <summary>
        /// Clears the route choice and closes the room menu after leaving a room. The lobby
        /// callback that follows reopens the room list.
        /// </summary>
        public void OnPLeftRoom()
        {
            routeSelection.ResetSelection();
            multiplayerRoomMenu.Hide();
        }

        /// <summary>
        /// A master switch invalidates the current route choice, so it is reset for every client.
        /// </summary>
        public void OnPMasterClientSwitched(PhotonPlayer newMasterClient)
        {
            routeSelection.ResetSelection();
        }

        /// <summary>
        /// The first element of codeAndMsg is read as a short error code; the payload is assumed to
        /// follow that layout. Code 32749 rejoins the last requested room. Code 32750 closes
        /// loading and navigates back. Any other code only closes loading and logs the payload.
        /// </summary>
        public void OnPJoinRoomFailed(object[] codeAndMsg)
        {
            short errorCode = (short)codeAndMsg[0];
            if (errorCode == 32749) // handle inactive player exception
            {
                Debug.LogWarning("Found inactive joiner. Trying to rejoining room " + lastTryVisitingRoomName);
                ReJoinRoom(lastTryVisitingRoomName);
            }
            else if (errorCode == 32750)
            {
                EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
                Holder.Goback();
            }
            else
            {
                EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
                Debug.Log(codeAndMsg);
            }
        }

        public void ReJoinRoom(string roomName)
        {
            StartCoroutine(IEReJoinRoom(roomName));
        }

        /// <summary>
        /// Waits until the client is inside a lobby before rejoining, because a rejoin issued
        /// earlier would be sent before the lobby state is ready. If the lobby is never reached,
        /// the coroutine keeps waiting.
        /// </summary>
        IEnumerator IEReJoinRoom(string roomName)
        {
            yield return new WaitWhile(() => { return !PhotonNetwork.insideLobby; });
            PhotonNetwork.ReJoinRoom(roomName);
        }

        /// <summary>
        /// Only clears the loading indicator; the room menus are driven by OnPJoinedRoom.
        /// </summary>
        public void OnPCreatedRoom()
        {
            Debug.LogWarning("Room created");
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
        }

        /// <summary>
        /// Entering the lobby always lands on the room list, with the room and create menus hidden.
        /// The Back navigator is set first, and SetupBackButton then installs the custom handler.
        /// </summary>
        public void OnPJoinedLobby()
        {
            joinedLobby = true;
            multiplayerRoomListMenu.Show();
            multiplayerRoomMenu.Hide();
            multiplayerCreateRoomMenu.Hide();

            Holder.SetupNavigator(MenusHolder.NavigatorType.Back);
            SetupBackButton();
        }

        /// <summary>
        /// Connection failures only remove the loading indicator, leaving the current menu in
        /// place.
        /// </summary>
        public void OnPFailedToConnectToPhoton(DisconnectCause cause)
        {
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
        }

        public void OnPConnectionFail(DisconnectCause cause)
        {
            Debug.LogError("Disconnect:" + cause);
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
        }

        /// <summary>
        /// Shows the no service popup only while the lobby is active in the hierarchy. Its OK
        /// action finishes the route selection screen and navigates back.
        /// </summary>
        public void OnPDisconnectedFromPhoton()
        {
            if (gameObject.activeInHierarchy)
            {
                EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
                EventManager.TriggerEvent<UIEvent.ShowPopup>(new UIEvent.ShowPopup(new PopupParam()
                {
                    mode = PopupMode.Notification,
                    title = "multiplayer_popup_error_title",
                    message = "multiplayer_popup_noservice_text",
                    actions = new List<PopupAction>
                        {
                            new PopupAction("popup_ok", () => { Holder.Finish("RouteSelection"); Holder.Goback();})
                        }
                }));
            }
        }

        /// <summary>
        /// Turns on the history updates in BOPlayerQueuer; TitleScreen_OnStartMultiplayerGame turns
        /// them off. If the room's custom properties are incomplete, the player stays on the room
        /// list and nothing is spawned.
        /// </summary>
        public void OnPJoinedRoom()
        {
            Debug.Log("Joined room");
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
            BOPlayerQueuer.Instance.isUpdatingHistory = true;//turn-on
            if (LoadRoomCustomProperties())
            {
                SetupBackButton();
                SpawnPlayerView();
            }
            else
            {
                multiplayerRoomListMenu.Show();
            }
        }

        public void OnPPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            Debug.LogError("Player disconnected:" + otherPlayer.NickName);
        }

        /// <summary>
        /// The lobby is joined automatically once the master server connection is up.
        /// </summary>
        public void OnPConnectedToMaster()
        {
            connectedToMaster = true;
            JoinLobby();
        }

        /// <summary>
        /// Tells the player the server is full. Only the close button navigates back; the OK button
        /// carries no action.
        /// </summary>
        public void OnPMaxCccuReached()
        {
            EventManager.TriggerEvent<UIEvent.ShowPopup>(new UIEvent.ShowPopup(new PopupParam()
            {
                mode = PopupMode.Notification,
                title = "multiplayer_full_title",
                message = "multiplayer_full_notice",
                actions = new List<PopupAction>
                {
                    new PopupAction("multiplayer_btn_ok")
                },
                showCloseButton = true,
                closeAction = () => { Holder.Goback(); }
            }));
        }
        #endregion PUN Callback

        #region Local Game Method
        /// <summary>
        /// Returns false without touching the map unless BOMultiplayerAuth reports the properties
        /// complete, which guards the casts below. Keys C1 and C2 hold city codes, and an empty or
        /// missing code leaves that end unset. The route is drawn and the map data prepared in
        /// either case.
        /// </summary>
        private bool LoadRoomCustomProperties()
        {
            if (!BOMultiplayerAuth.Instance.IsCurrentRoomCustomPropertiesComplete())
            {
                return false;
            }
            ExitGames.Client.Photon.Hashtable customProp = PhotonNetwork.room.CustomProperties;
            string CPCode = (string)customProp["C0"];
            string sourceCityCode = (string)customProp["C1"];
            string destinationCityCode = (string)customProp["C2"];
            MultiplayerGameMode gameMode = (MultiplayerGameMode)customProp["C3"];
            BOMultiplayerAuth.RoomType roomType = (BOMultiplayerAuth.RoomType)customProp["C4"];
            if (sourceCityCode != null && sourceCityCode != string.Empty)
            {
                routeSelection.mapMenu.SetSourceCity(sourceCityCode);
            }
            if (destinationCityCode != null && destinationCityCode != string.Empty)
            {
                routeSelection.mapMenu.SetDestinationCity(destinationCityCode);
            }
            routeSelection.mapMenu.DrawRoute();
            routeSelection.PrepareMapData();
            return true;
        }

        /// <summary>
        /// Forwards the route selection's ready click to RouteSelectionOnClickReady, if anyone has
        /// subscribed.
        /// </summary>
        private void OnClickReadyAction()
        {
            if (RouteSelectionOnClickReady != null) RouteSelectionOnClickReady();
        }

        /// <summary>
        /// Queries the SQL lobby for rooms whose C0 property contains the search text. Single
        /// quotes are doubled so the text stays inside the quoted pattern, so Joe's becomes C0 LIKE
        /// '%Joe''s%'. A null field searches with an empty pattern, %%.
        /// </summary>
        private void SearchButton_OnClick()
        {
            TypedLobby sqlLobby = new TypedLobby();
            sqlLobby.Name = "MainLobby";
            sqlLobby.Type = LobbyType.SqlLobby;
            string searchText = SearchTextField.text == null ? string.Empty : SearchTextField.text.Replace("'", "''");
            string sqlLobbyFilter = "C0 LIKE '%" + searchText + "%'";
            if (PhotonNetwork.GetCustomRoomList(sqlLobby, sqlLobbyFilter))
            {
                Debug.Log("Searching " + sqlLobbyFilter);
            }
        }

        /// <summary>
        /// Subscribed only while the lobby is enabled. The master client starts preparation, and
        /// every client stops the history updates that OnPJoinedRoom started.
        /// </summary>
        void TitleScreen_OnStartMultiplayerGame()
        {
            if (PhotonNetwork.isMasterClient)
            {
                BOPlayerQueuer.Instance.PrepareGame();
            }
            BOPlayerQueuer.Instance.isUpdatingHistory = false;//for turn-off
        }

        /// <summary>
        /// When preparation is reported, only non-master clients run the countdown here.
        /// </summary>
        void OnGamePrepared()
        {
            if (!PhotonNetwork.isMasterClient)
            {
                StartCoroutine(WaitAndStartGame());
            }
        }

        /// <summary>
        /// Counts 5, 4, 3, 2, 1 with 0.45 seconds each, so about 2.25 seconds pass before
        /// StartMultiplayerGame is called. The label is looked up again on each step.
        /// </summary>
        IEnumerator WaitAndStartGame()
        {
            StartGameLoadingverlay.gameObject.SetActive(true);
            int countdown = 5;
            CountdownText.text = string.Empty;
            for (int i = countdown; i > 0; i--)
            {
                string enteringRoomStr = GameController.Instance.GetLanguage("multiplayer_startgame_countdown");
                CountdownText.text = enteringRoomStr + " " + i + "...";
                yield return new WaitForSeconds(0.45f);
            }
            TitleScreenController.Instance.StartMultiplayerGame();
        }

        /// <summary>
        /// Reads the model, color, text and strobe accessories stored for the selected bus. With no
        /// accessory data, SpawnPlayer gets a null PlayerAccessory.
        /// </summary>
        private void SpawnPlayerView()
        {
            string selectedBusId = GameController.Instance.player.selectedBusID;

            BusAccessoryData accdata = null;
            BusAccessoryModel selectedModelAccessory = null;
            BusAccessoryColor selectedColorAccessory = null;
            BusAccessoryText selectedTextAccessory = null;
            BusStrobeColor selectedStrobeColor = null;
            BOPlayerQueuer.PlayerAccessory playerAccessory = null;
            if (GameController.Instance.player.busAccessory != null)
            {
                accdata = GameController.Instance.player.busAccessory;
                if (accdata != null)
                {
                    selectedModelAccessory = accdata.GetBusAccessoryModel(selectedBusId);
                    selectedColorAccessory = accdata.GetBusAccessoryColor(selectedBusId);
                    selectedTextAccessory = accdata.GetBusAccessoryText(selectedBusId);
                    selectedStrobeColor = accdata.GetBusStrobeColor(selectedBusId);
                    playerAccessory = new BOPlayerQueuer.PlayerAccessory(selectedModelAccessory, selectedColorAccessory, selectedTextAccessory, selectedStrobeColor);
                }
            }

            BOPlayerQueuer.Instance.SpawnPlayer(selectedBusId, playerAccessory);
        }
        #endregion

        #region Local Util Function
        /// <summary>
        /// Every lobby join uses the same SQL typed lobby name as the room search, so the search
        /// filters the lobby the player is in.
        /// </summary>
        void JoinLobby()
        {
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading("Joining lobby", LoadingMode.Text));
            PhotonNetwork.JoinLobby(new TypedLobby()
            {
                Name = "MainLobby",
                Type = LobbyType.SqlLobby
            });
        }

        /// <summary>
        /// State changes only when BOMultiplayerAuth accepts the join request. The room name is
        /// then stored for a possible rejoin, and both connection flags are cleared.
        /// </summary>
        public void JoinRoom(string roomName, bool checkInRoomList = true)
        {
            if (BOMultiplayerAuth.Instance.JoinRoom(roomName, checkInRoomList))
            {
                EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(true));
                lastTryVisitingRoomName = roomName;
                joinedLobby = false;
                connectedToMaster = false;
            }
        }

        public void JoinRandomRoom()
        {
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading("Joining random room", LoadingMode.Text));
            BOMultiplayerAuth.Instance.JoinRandomRoom();
        }

        /// <summary>
        /// Continuing a game means opening the rejoin menu, which takes over the rejoin attempt.
        /// </summary>
        private void ContinueGame()
        {
            Holder.Goto("MultiplayerRejoinRoomMenu");
        }

        public void CloseLobby()
        {
            Holder.Goback();
        }

        public void ShowSideJobMenu()
        {
            Holder.Goto("SideJobMenu");
        }

        /// <summary>
        /// Maps the current Photon cloud region to a display label. A region missing from the
        /// switch returns an empty string.
        /// </summary>
        public string GetCurrentRegionName()
        {
            CloudRegionCode regionCode = PhotonNetwork.CloudRegion;
            string regionName = string.Empty;
            switch (regionCode)
            {
                case CloudRegionCode.asia: regionName = "Asia, Singapore"; break;
                case CloudRegionCode.au: regionName = "Australia, Melbourne"; break;
                case CloudRegionCode.cae: regionName = "Canada East"; break;
                case CloudRegionCode.eu: regionName = "Europe, Amsterdam"; break;
                case CloudRegionCode.@in: regionName = "India, Chennai"; break;
                case CloudRegionCode.jp: regionName = "Japan, Tokyo"; break;
                case CloudRegionCode.kr: regionName = "South Korea, Seoul"; break;
                case CloudRegionCode.none: regionName = "No region"; break;
                case CloudRegionCode.ru: regionName = "Russia"; break;
                case CloudRegionCode.rue: regionName = "Russia East"; break;
                case CloudRegionCode.sa: regionName = "South America, Sao Paulo"; break;
                case CloudRegionCode.us: regionName = "US, East Coast"; break;
                case CloudRegionCode.usw: regionName = "USA West, San José"; break;
            }
            return regionName;
        }

        /// <summary>
        /// Reports a PlayFab error. MaxActionExecutionTimeExceeded shows the localized no service
        /// popup; any other error shows its raw message with translation turned off. Both popups
        /// navigate back on OK.
        /// </summary>
        void OnPFError(PlayFabError error)
        {
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading(false));
            Debug.LogError(error.Error);
            if (error.Error == PlayFabErrorCode.MaxActionExecutionTimeExceeded)
            {
                EventManager.TriggerEvent<UIEvent.ShowPopup>(new UIEvent.ShowPopup(new PopupParam()
                {
                    mode = PopupMode.Notification,
                    title = "multiplayer_popup_error_title",
                    message = "  multiplayer_popup_noservice_text",
                    actions = new List<PopupAction>
                        {
                            new PopupAction("popup_ok", () => { Holder.Goback(); })
                        }
                }));
            }
            else
            {
                EventManager.TriggerEvent<UIEvent.ShowPopup>(new UIEvent.ShowPopup(new PopupParam()
                {
                    mode = PopupMode.Notification,
                    title = "Error",
                    message = "Error:" + error.ErrorMessage,
                    translateLanguage = false,
                    actions = new List<PopupAction>
                        {
                            new PopupAction("popup_ok", () => { Holder.Goback(); })
                        }
                }));
            }
        }

        /// <summary>
        /// Clears the remembered room after asking Photon to leave. This stops EnterLobby and
        /// OnPConnectedToPhoton from sending the player back to the rejoin menu for this room.
        /// </summary>
        public void LeaveRoom()
        {
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading("Leaving room", LoadingMode.Text));
            PhotonNetwork.LeaveRoom(false);
            BOContinue.ClearLastJoinedRoom();
        }
        #endregion Local Util Function
    }
}
