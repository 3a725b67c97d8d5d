/*
 * Lists open multiplayer rooms for the selected game mode, shows details of the room the player
 * picks, and joins it. Each Photon room list update rebuilds a filtered list and a
 * name-to-RoomInfo dictionary. The recycling scroll view displays the names and calls back through
 * OnDataSet and OnButtonClicked to fill row labels and select a room. Update redraws the detail
 * panel every frame from the dictionary, so a selected room that drops out of the list clears the
 * panel. Filter buttons and the search screen request a new server-side list through SQL lobby
 * filters, and a join shows a loading overlay that is cleared when the room or the lobby is
 * joined.
 */
namespace BusSimulator.Menu
{
    using BusSimulator.Modules;
    using static BusSimulator.Modules.MultiplayerMode;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class MultiplayerRoomListMenu : MenuController
    {
        [SerializeField] private MultiplayerLobby multiplayerLobby;
        [SerializeField] private Button CreateRoomButton;
        [SerializeField] private Button SearchRoomButton;
        [SerializeField] private Button JoinRandomRoomButton;
        [SerializeField] private Button JoinRoomButton;
        [SerializeField] private Button EnterRoomNameButton;
        [SerializeField] private Button RejoinPrevRoomButton;

        [Header("Room List")]
        public RecyclingListController RoomScrollRect;
        [SerializeField]
        private TextMeshProUGUI RommCountText;

        /// <summary>
        /// Rebuilt together with recyclingRoomModelDict in ShowRoomList; both are keyed by room
        /// name, which also serves as each model's Id.
        /// </summary>
        private List<RecyclingModel> recyclingRoomModelList = new List<RecyclingModel>();
        /// <summary>
        /// Maps room name to the latest RoomInfo. Lookups by the scroll view and the detail panel
        /// go through it, so only rooms that passed the filters can be selected or shown.
        /// </summary>
        private Dictionary<string, RoomInfo> recyclingRoomModelDict = new Dictionary<string, RoomInfo>();
        private GameObject RoomButtonPrefab;

        /// <summary>
        /// Holds the clicked room; only its Name is used afterwards, as the key for fresh data and
        /// as the room to join.
        /// </summary>
        private RoomInfo selectedRoomInfo;
        private CanvasGroup canvasGroup;

        [Header("Server detail")]
        [SerializeField]
        private TextMeshProUGUI RegionName;

        [Header("Room Detail")]
        [SerializeField]
        private TextMeshProUGUI NameText;
        [SerializeField]
        private TextMeshProUGUI OwnerText;
        [SerializeField]
        private TextMeshProUGUI ModeText;
        [SerializeField]
        private TextMeshProUGUI PlayerText;
        [SerializeField]
        private TextMeshProUGUI PingText;
        [SerializeField]
        private TextMeshProUGUI StatusText;

        [Header("Room Secret Code")]
        [SerializeField]
        private RectTransform PasswordRect;
        [SerializeField]
        private InputField PasswordField;

        [Header("Search Screen")]
        [SerializeField]
        private RectTransform SearchScreen;
        [SerializeField]
        private TMP_InputField SearchTextField;
        [SerializeField]
        private Button SearchActionButton;
        [SerializeField]
        private Button ExitSearchButton;
        [SerializeField]
        private Button ResetFilterButton;

        [Header("Filter Button")]
        public Color SelectedColorFilterButton;
        public FilterButtonModel[] FilterButtons;

        /// <summary>
        /// Set by SetActiveFilterButton; ShowRoomList and ApplySearchFilter match rooms against
        /// this mode.
        /// </summary>
        private MultiplayerGameMode currentSelectedGameModeFilter;
        /// <summary>
        /// Null until a search runs; an empty string matches every name in ShowRoomList, because
        /// Contains with an empty string is always true.
        /// </summary>
        private string currentRoomNameFilter;
        private int roomCount;
        /// <summary>
        /// Password hash taken from the last room shown in the detail panel that had a pass
        /// property; JoinRoomButton_OnClick checks the entered text against it.
        /// </summary>
        private string currentPassHash;
        private bool isDontRemindSelected;

        /// <summary>
        /// joinedLobby and isTryingToJoinRoom coordinate a retry: a join clears joinedLobby, and
        /// WaitAndJoinRoom waits for OnPJoinedLobby to set it before joining toBeJoinedRoomName
        /// again.
        /// </summary>
        private bool joinedLobby = false;
        private bool isTryingToJoinRoom = false;
        private string toBeJoinedRoomName;

        private void Awake()
        {
            RoomScrollRect.Reset();
        }

        /// <summary>
        /// Button listeners are wired here once. CreateRoomButton's handler is removed before it is
        /// added, both here and in Init, so it never holds two copies of the handler.
        /// </summary>
        private void Start()
        {
            CreateRoomButton.onClick.RemoveListener(CreateRoomButton_OnClick);
            CreateRoomButton.onClick.AddListener(CreateRoomButton_OnClick);
            JoinRandomRoomButton.onClick.AddListener(JoinRandommRoomButton_OnClick);
            JoinRoomButton.onClick.AddListener(JoinRoomButton_OnClick);
            EnterRoomNameButton.onClick.AddListener(EnterRoomNameButton_OnClick);

            SearchRoomButton.onClick.AddListener(SearchRoomButton_OnClick);
            RejoinPrevRoomButton.onClick.AddListener(RejoinPrevRoomButton_OnClick);

            SearchActionButton.onClick.AddListener(SearchActionButton_OnClick);
            ExitSearchButton.onClick.AddListener(ExitSearchButton_OnClick);
            ResetFilterButton.onClick.AddListener(ResetFilterButton_OnClick);

            SetupFilterButton();

            RoomScrollRect.OnButtonClicked += RoomScrollRect_OnButtonClicked;
            RoomScrollRect.OnDataSet += RoomScrollRect_OnDataSet;
        }

        /// <summary>
        /// Runs every frame so the detail panel follows player counts and removals from each list
        /// update without an explicit refresh.
        /// </summary>
        private void Update()
        {
            UpdateSelectedRoom();
        }

        public override void Init()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            // Resources.Load returns null when no asset exists at the path, and the as-cast yields
            // null for an asset that is not a GameObject.
            RoomButtonPrefab = Resources.Load("GUI/RoomLobbyItem") as GameObject;

            CreateRoomButton.onClick.RemoveListener(CreateRoomButton_OnClick);
            CreateRoomButton.onClick.AddListener(CreateRoomButton_OnClick);

            BOMultiplayerAuth.Instance.OnPJoinedRoom += OnPJoinedRoom;
            BOMultiplayerAuth.Instance.OnPJoinRoomFailed += OnPhotonJoinRoomFailed;
            BOMultiplayerAuth.Instance.OnPJoinedLobby += OnPJoinedLobby;
            BOMultiplayerAuth.Instance.OnPReceivedRoomListUpdate += OnPReceivedRoomListUpdate;
            // The model list is cleared and the scroll view reset so rows from an earlier session
            // are dropped before new data arrives.
            recyclingRoomModelList.Clear();
            RoomScrollRect.Reset();
        }

        public override void Deinit()
        {
            if (BOMultiplayerAuth.Instance != null)
            {
                BOMultiplayerAuth.Instance.OnPJoinedRoom -= OnPJoinedRoom;
                BOMultiplayerAuth.Instance.OnPJoinRoomFailed -= OnPhotonJoinRoomFailed;
                BOMultiplayerAuth.Instance.OnPJoinedLobby -= OnPJoinedLobby;
                BOMultiplayerAuth.Instance.OnPReceivedRoomListUpdate -= OnPReceivedRoomListUpdate;
            }
        }

        public override void Hide()
        {
            isShow = false;
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Selecting the first filter button sets the current mode filter, so FilterButtons needs
        /// at least one entry. The selection is cleared and the search screen closed every time the
        /// menu opens.
        /// </summary>
        public override void Show()
        {
            isShow = true;
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;

            gameObject.SetActive(true);

            ResetSelectedRoomView();
            SearchScreen.gameObject.SetActive(false);
            SetActiveFilterButton(FilterButtons[0]);
            RegionName.text = multiplayerLobby.GetCurrentRegionName();
        }

        /// <summary>
        /// Rebuilds the list from Photon's cached room list. A room is kept only if it has all
        /// required custom properties, matches the mode and name filters, has at least one player
        /// and is open. For example, of three rooms where one is closed and one has another mode,
        /// one row is added and the count text shows 1.
        /// </summary>
        private void ShowRoomList()
        {
            recyclingRoomModelList.Clear();
            recyclingRoomModelDict.Clear();
            roomCount = 0;

            foreach (RoomInfo room in PhotonNetwork.GetRoomList())
            {
                // The completeness check comes first because the cast on the next line needs the
                // property to be present.
                if (!BOMultiplayerAuth.Instance.IsCustomPropertiesComplete(room)) continue;
                if ((int)room.CustomProperties["C3"] != (int)currentSelectedGameModeFilter) continue;
                if (currentRoomNameFilter != null && !room.Name.Contains(currentRoomNameFilter)) continue;
                if (room.PlayerCount <= 0) continue;
                if (!room.IsOpen) continue;

                recyclingRoomModelList.Add(new RecyclingModel()
                {
                    Label = room.Name,
                    Id = room.Name,
                });

                // Room names are the dictionary keys, so two rooms with the same name in one
                // update would make Add throw.
                recyclingRoomModelDict.Add(room.Name, room);

                roomCount++;
            }

            RoomScrollRect.SetLabelData(recyclingRoomModelList);
            RommCountText.text = roomCount.ToString();
        }

        /// <summary>
        /// Hides the join button and the password box and clears selectedRoomInfo; Update calls
        /// this every frame while nothing is selected.
        /// </summary>
        private void ResetSelectedRoomView()
        {
            JoinRoomButton.gameObject.SetActive(false);
            selectedRoomInfo = null;
            NameText.text = string.Empty;
            OwnerText.text = string.Empty;
            ModeText.text = string.Empty;
            PlayerText.text = string.Empty;
            PingText.text = string.Empty;
            StatusText.text = string.Empty;
            PasswordRect.gameObject.SetActive(false);
        }

        private void CreateRoomButton_OnClick()
        {
            Holder.Goto("MultiplayerCreateRoomMenu");
            Finish();
        }

        private void EnterRoomNameButton_OnClick()
        {
            Holder.Goto("MultiplayerRejoinRoomMenu");
            Finish();
        }

        private void JoinRandommRoomButton_OnClick()
        {
            multiplayerLobby.JoinRandomRoom();
        }

        /// <summary>
        /// A password is required only when a non-empty hash is known. On a match, or when no
        /// password is needed, the field is cleared, the retry state is primed and a join is
        /// requested; the loading overlay stays up until OnPJoinedRoom or OnPJoinedLobby hides it.
        /// Otherwise a popup with localized texts is shown and nothing is joined.
        /// </summary>
        private void JoinRoomButton_OnClick()
        {
            bool isNeedPassword = (currentPassHash != null && currentPassHash != string.Empty);
            bool isPassCorrect = MD5Hasher.VerifyMd5Hash(PasswordField.text, currentPassHash);

            if ((isNeedPassword && isPassCorrect) || !isNeedPassword)
            {
                EventManager.TriggerEvent(new UIEvent.ShowLoading(true));
                PasswordField.text = string.Empty;

                isTryingToJoinRoom = true;
                // joinedLobby is cleared so a later WaitAndJoinRoom waits for a fresh lobby join
                // rather than relying on an earlier one.
                joinedLobby = false;
                toBeJoinedRoomName = selectedRoomInfo.Name;
                multiplayerLobby.JoinRoom(selectedRoomInfo.Name, true);
            }
            else
            {
                var showMessageEvent = new UIEvent.ShowPopup();
                showMessageEvent.parameter = new PopupParam();
                showMessageEvent.parameter.mode = PopupMode.Notification;
                showMessageEvent.parameter.title = GameController.Instance.GetLanguage("multiplayer_popup_passwordwrong_title");
                showMessageEvent.parameter.message = GameController.Instance.GetLanguage("multiplayer_popup_passwordwrong_text");
                showMessageEvent.parameter.actions = new List<PopupAction>()
                {
                    new PopupAction("popup_ok")
                };

                EventManager.TriggerEvent(showMessageEvent);
            }
        }

        private void SearchRoomButton_OnClick()
        {
            SearchScreen.gameObject.SetActive(true);
        }

        /// <summary>
        /// Unlike EnterRoomNameButton_OnClick, this opens the rejoin menu without finishing this
        /// one.
        /// </summary>
        private void RejoinPrevRoomButton_OnClick()
        {
            Holder.Goto("MultiplayerRejoinRoomMenu");
        }

        private void SearchActionButton_OnClick()
        {
            ApplySearchFilter(SearchTextField.text);
        }

        private void ExitSearchButton_OnClick()
        {
            SearchScreen.gameObject.SetActive(false);
        }

        private void ResetFilterButton_OnClick()
        {
            SearchTextField.text = string.Empty;
            ApplySearchFilter(string.Empty);
        }

        private void ConvoyRoomFilterButton_OnClick()
        {
            ApplySearchFilterGameMode(MultiplayerGameMode.HAPPY_CONVOY);
        }

        private void LodgerRoomFilterButton_OnClick()
        {
            ApplySearchFilterGameMode(MultiplayerGameMode.LODGER_CHASE);
        }

        /// <summary>
        /// Any room join hides the loading overlay and hands control over to the room menu.
        /// </summary>
        private void OnPJoinedRoom()
        {
            isTryingToJoinRoom = false;
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            Finish();
            Holder.Goto("MultiplayerRoomMenu");
        }

        private void OnPReceivedRoomListUpdate()
        {
            ShowRoomList();
        }

        /// <summary>
        /// Only a rejoiner-not-found failure with a room selected is handled: it schedules
        /// WaitAndJoinRoom, which joins again once the client is back in the lobby. All other error
        /// codes are ignored here.
        /// </summary>
        private void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            if (!gameObject.activeInHierarchy) return;

            short retcode = (short)codeAndMsg[0];
            if (retcode == ErrorCode.JoinFailedWithRejoinerNotFound)
            {
                Debug.LogError("Let's join");
                if (selectedRoomInfo != null)
                {
                    StartCoroutine(WaitAndJoinRoom());
                }
            }
        }

        private void OnPJoinedLobby()
        {
            joinedLobby = true;
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
        }

        /// <summary>
        /// WaitWhile rechecks the condition each frame until OnPJoinedLobby sets joinedLobby, then
        /// joins the stored name again with the same flag. Without a pending join, the coroutine
        /// ends after one frame.
        /// </summary>
        private IEnumerator WaitAndJoinRoom()
        {
            if (isTryingToJoinRoom)
            {
                yield return new WaitWhile(() => !joinedLobby);
                multiplayerLobby.JoinRoom(toBeJoinedRoomName, true);
            }
            else
            {
                yield return null;
            }
        }

        /// <summary>
        /// Rows without a BUSSIDOLRoomButton are ignored, and a row whose Id is no longer in the
        /// dictionary leaves the previous selection unchanged.
        /// </summary>
        private void RoomScrollRect_OnButtonClicked(RecyclingButton recyclingButton)
        {
            BUSSIDOLRoomButton buttonRoom = recyclingButton.GetComponent<BUSSIDOLRoomButton>();
            if (buttonRoom == null) return;

            RoomInfo roomInfo = null;
            if (recyclingRoomModelDict.TryGetValue(recyclingButton.Model.Id, out roomInfo))
            {
                selectedRoomInfo = roomInfo;
            }
        }

        /// <summary>
        /// The panel is filled from the dictionary entry rather than from selectedRoomInfo, so it
        /// shows the latest data. A room missing from the latest list resets the panel and drops
        /// the selection, so the room does not come back into view if it reappears.
        /// </summary>
        private void UpdateSelectedRoom()
        {
            if (selectedRoomInfo == null)
            {
                ResetSelectedRoomView();
                return;
            }

            RoomInfo roomInfo = null;
            if (!recyclingRoomModelDict.TryGetValue(selectedRoomInfo.Name, out roomInfo))
            {
                ResetSelectedRoomView();
                return;
            }

            string status = string.Empty;

            // For example, 3 of 4 players shows WAITING with the join button visible, while 4 of 4
            // shows FULL and hides the button.
            if (roomInfo.PlayerCount < roomInfo.MaxPlayers)
            {
                status = "WAITING";
                JoinRoomButton.gameObject.SetActive(true);
            }
            else
            {
                status = "FULL";
                JoinRoomButton.gameObject.SetActive(false);
            }

            string gameMode = string.Empty;
            // Modes other than the two listed leave the mode text empty.
            switch ((MultiplayerGameMode)roomInfo.CustomProperties["C3"])
            {
                case MultiplayerGameMode.HAPPY_CONVOY:
                    gameMode = "Happy Convoy";
                    break;
                case MultiplayerGameMode.LODGER_CHASE:
                    gameMode = "Lodger Chase";
                    break;
            }

            NameText.text = roomInfo.Name;
            OwnerText.text = roomInfo.CustomProperties["ownk"].ToString();
            ModeText.text = gameMode;
            PlayerText.text = roomInfo.PlayerCount + "/" + roomInfo.MaxPlayers;
            PingText.text = ((int)roomInfo.CustomProperties["mpng"]).ToString();
            StatusText.text = status;

            if (roomInfo.CustomProperties["pass"] != null)
            {
                currentPassHash = roomInfo.CustomProperties["pass"].ToString();
                if (currentPassHash != null && currentPassHash != string.Empty)
                {
                    PasswordRect.gameObject.SetActive(true);
                }
                else
                {
                    PasswordRect.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Fills a recycled row's labels from the dictionary entry whose name matches the row's
        /// model Id; rows with no entry are left as they were.
        /// </summary>
        private void RoomScrollRect_OnDataSet(RecyclingButton recyclingButton)
        {
            BUSSIDOLRoomButton buttonRoom = recyclingButton.GetComponent<BUSSIDOLRoomButton>();
            if (buttonRoom == null) return;

            RoomInfo roomInfo = null;
            if (recyclingRoomModelDict.TryGetValue(recyclingButton.Model.Id, out roomInfo))
            {
                buttonRoom.SetButtonLabels(roomInfo);
            }
        }

        /// <summary>
        /// Stores the name filter for ShowRoomList and asks the server for a filtered list of the
        /// SQL lobby "MainLobby"; the result arrives later through OnPReceivedRoomListUpdate. The
        /// search screen closes only when the request was sent.
        /// </summary>
        private void ApplySearchFilter(string searchString)
        {
            currentRoomNameFilter = searchString;

            var lobby = new TypedLobby();
            lobby.Name = "MainLobby";
            lobby.Type = LobbyType.SqlLobby;

            // Single quotes are doubled so the text stays inside the quoted LIKE pattern. For
            // example, bus's becomes C0 LIKE '%bus''s%' AND C3 == followed by the current mode's
            // integer value.
            string escapedRoomNameFilter = currentRoomNameFilter == null ? string.Empty : currentRoomNameFilter.Replace("'", "''");
            string sqlLobbyFilter = "C0 LIKE '%" + escapedRoomNameFilter + "%' AND C3 == " + (int)currentSelectedGameModeFilter;

            if (PhotonNetwork.GetCustomRoomList(lobby, sqlLobbyFilter))
            {
                SearchScreen.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Filters by mode only on the server. currentRoomNameFilter is left as it is, so
        /// ShowRoomList still applies the name filter locally.
        /// </summary>
        private void ApplySearchFilterGameMode(MultiplayerGameMode gameMode)
        {
            var lobby = new TypedLobby();
            lobby.Name = "MainLobby";
            lobby.Type = LobbyType.SqlLobby;

            string sqlLobbyFilter = "C3 == " + (int)gameMode;

            if (PhotonNetwork.GetCustomRoomList(lobby, sqlLobbyFilter))
            {
                SearchScreen.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Each lambda captures its own model variable, declared inside the loop body, so every
        /// button applies its own mode.
        /// </summary>
        private void SetupFilterButton()
        {
            for (int i = 0; i < FilterButtons.Length; i++)
            {
                var model = FilterButtons[i];
                model.Button.onClick.AddListener(() =>
                {
                    ApplySearchFilterGameMode(model.Mode);
                    SetActiveFilterButton(model);
                    ResetSelectedRoomView();
                });
            }
        }

        /// <summary>
        /// One ColorBlock is reused, with its colours reassigned for each button; because
        /// ColorBlock is a struct, each button receives its own copy. The matching button gets
        /// SelectedColorFilterButton and becomes the current mode filter, and all the others are
        /// set to white.
        /// </summary>
        private void SetActiveFilterButton(FilterButtonModel activeModel)
        {
            ColorBlock colors = new ColorBlock();
            colors.pressedColor = Color.white;
            colors.disabledColor = Color.grey;
            colors.colorMultiplier = 1;

            for (int i = 0; i < FilterButtons.Length; i++)
            {
                var model = FilterButtons[i];
                // FilterButtonModel is a class, so == compares references and activeModel must be
                // an element of FilterButtons itself.
                if (model == activeModel)
                {
                    currentSelectedGameModeFilter = model.Mode;

                    colors.normalColor = SelectedColorFilterButton;
                    colors.highlightedColor = SelectedColorFilterButton;

                    model.Button.colors = colors;
                }
                else
                {
                    colors.normalColor = Color.white;
                    colors.highlightedColor = Color.white;

                    model.Button.colors = colors;
                }
            }
        }

        private void CloseLobby()
        {
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            multiplayerLobby.CloseLobby();
        }

        /// <summary>
        /// Pairs a filter button with the game mode it selects; instances are serialized so they
        /// can be filled in the inspector.
        /// </summary>
        [Serializable]
        public class FilterButtonModel
        {
            public Button Button;
            public MultiplayerGameMode Mode;
        }
    }
}
