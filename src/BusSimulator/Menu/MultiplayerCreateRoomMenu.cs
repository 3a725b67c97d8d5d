/*
 * A Unity menu panel that gathers settings for a new multiplayer room (name, password, route,
 * player count and game mode) and sends them as a room creation request. Init subscribes to the
 * lobby's route-ready event and the auth singleton's joined-room event. The map button opens the
 * lobby map; when a route is confirmed, the button label shows the route's city names. Create
 * reads the city list held by the lobby's route selection panel and waits for the joined-room
 * event to move on to the room menu. The chosen mode is also written to the shared static
 * GameMode.MULTIPLAYER_MODE.mode.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Core;
using BusSimulator.Modules;

namespace BusSimulator.Menu
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MultiplayerCreateRoomMenu : MenuController
    {
        [SerializeField] private MultiplayerLobby multiplayerLobby = null;

        [Header("Room name")]
        [SerializeField] private InputField roomNameInputField = null;
        [SerializeField] private InputField passwordInputField = null;

        [Header("Travel route")]
        [SerializeField] private Button openMapButton = null;
        [SerializeField] private TextMeshProUGUI openMapButtonText = null;

        [Header("Player")]
        [SerializeField] private TextMeshProUGUI playerNumText = null; //shows current player

        /// <summary>
        /// The setter ignores values outside minPlayer..maxPlayer, so the +/- buttons stop at the
        /// bounds; e.g. with min 2 and max 4, pressing increase at 4 tries 5, which is rejected, so
        /// the value and label stay at 4.
        /// </summary>
        private ObscuredInt CurrentPlayerNum
        {
            get => currentPlayerNum;
            set
            {
                if(value >= GameController.Instance.database.gameConfig.multiplayer.minPlayer && value <= GameController.Instance.database.gameConfig.multiplayer.maxPlayer)
                {
                    currentPlayerNum = value;
                    playerNumText.text = currentPlayerNum.ToString();
                }
            }
        }

        [SerializeField] private Button increasePlayerButton = null;
        [SerializeField] private Button decreasePlayerButton = null;

        
        [Header("Game Mode")]
        [SerializeField] private Toggle lodgerChaseGameModeToggle = null;
        [SerializeField] private Toggle happyConvoyGameModeToggle = null;

        [Header("Confirmation")]
        [SerializeField] private Button cancelButton = null;
        [SerializeField] private Button createButton = null;

        #region private vars
        private CanvasGroup canvasGroup = null;
        /// <summary>
        /// Starts at 0 and is set to minPlayer by Reset, which Init and Show both call.
        /// </summary>
        private ObscuredInt currentPlayerNum = 0;
        /// <summary>
        /// Set only by the toggle handlers when a toggle turns on; this is the value sent in the
        /// create request.
        /// </summary>
        private Modules.MultiplayerMode.MultiplayerGameMode gameMode;
        #endregion

        private void Awake()
        {
            openMapButton.onClick.AddListener(OpenMapButton_OnClick);
            cancelButton.onClick.AddListener(CancelButton_OnClick);
            createButton.onClick.AddListener(CreateButton_OnClick);
            increasePlayerButton.onClick.AddListener(IncreasePlayerButton_OnClick);
            decreasePlayerButton.onClick.AddListener(DecreasePlayerButton_OnClick);
            lodgerChaseGameModeToggle.onValueChanged.AddListener(LodgerChaseGameModeToggle_OnValueChanged);
            happyConvoyGameModeToggle.onValueChanged.AddListener(HappyConvoyGameModeToggle_OnValueChanged);
        }

        private void Start()
        {

        }

        private void Update()
        {

        }

        public override void Init()
        {
            // Reset touches only the input fields and the player count, so it does not need
            // canvasGroup to be fetched first.
            Reset();

            canvasGroup = GetComponent<CanvasGroup>();

            // These subscriptions are added each time Init runs.
            multiplayerLobby.RouteSelectionOnClickReady += RouteSelectionOnClickReady;
            BOMultiplayerAuth.Instance.OnPJoinedRoom += OnPJoinedRoom;
        }

        public override void Deinit()
        {
            // The null check covers the case where the auth singleton no longer exists when this
            // menu is torn down.
            if (BOMultiplayerAuth.Instance != null)
            {
                BOMultiplayerAuth.Instance.OnPJoinedRoom -= OnPJoinedRoom;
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

        public override void Show()
        {
            Reset();

            isShow = true;
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;

            gameObject.SetActive(true);

            openMapButtonText.text = GameController.Instance.GetLanguage("multiplayer_openmap_btn");

            // The mode is forced to happy convoy here, so the branch below always takes its first
            // case.
            GameMode.MULTIPLAYER_MODE.mode = Modules.MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY;
            // Both toggles are cleared first because Unity's Toggle raises onValueChanged only
            // when its value changes; switching happy convoy back on then always runs its handler,
            // which resyncs the gameMode field.
            happyConvoyGameModeToggle.isOn = false;
            lodgerChaseGameModeToggle.isOn = false;
            if (GameMode.MULTIPLAYER_MODE.mode == Modules.MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY)
            {
                happyConvoyGameModeToggle.isOn = true;
                lodgerChaseGameModeToggle.isOn = false;
            }
            else if (GameMode.MULTIPLAYER_MODE.mode == Modules.MultiplayerMode.MultiplayerGameMode.LODGER_CHASE)
            {
                happyConvoyGameModeToggle.isOn = false;
                lodgerChaseGameModeToggle.isOn = true;
            }
            
            // Clearing the line and the city list means Create rejects the request until a new
            // route is picked on the map.
            multiplayerLobby.routeSelection.mapMenu.ClearLine();
            multiplayerLobby.routeSelection.detailPanel.CityList = null;

        }

        #region button listeners
        private void CancelButton_OnClick()
        {
            Finish();
            Holder.Goto("MultiplayerRoomListMenu");
        }

        private void CreateButton_OnClick()
        {
            // A room needs loaded player tracks and a route with at least one city; otherwise an
            // error popup is shown and nothing is sent.
            if(GameController.Instance.playerTracks == null || multiplayerLobby.routeSelection.detailPanel.CityList == null || multiplayerLobby.routeSelection.detailPanel.CityList.Count <= 0)
            {
                Debug.LogError("Map wasn't prepared");
                EventManager.TriggerEvent<UIEvent.ShowPopup>(new UIEvent.ShowPopup(new PopupParam
                {
                    mode = PopupMode.Error,
                    title = "multiplayer_popup_title_nomap",
                    message = "multiplayer_popup_message_nomap",
                    actions = new List<PopupAction>
                        {
                            new PopupAction("OK",null)
                        }
                }));
                return;
            }


            // The loading overlay stays up while the request runs; OnPJoinedRoom then leaves this
            // menu.
            EventManager.TriggerEvent<UIEvent.ShowLoading>(new UIEvent.ShowLoading("Creating room", LoadingMode.Text));

            Debug.Log("room text:" + roomNameInputField.text);

            string _roomName = roomNameInputField.text;
            string _password = passwordInputField.text;
            // Only the route's endpoints are sent; e.g. [A, B, C] gives source A and destination
            // C, and a single-city route gives the same city for both.
            string _sourceCity = multiplayerLobby.routeSelection.detailPanel.CityList[0];
            string _destinationCity = multiplayerLobby.routeSelection.detailPanel.CityList[multiplayerLobby.routeSelection.detailPanel.CityList.Count - 1];
            // The room owner's identity comes from the local Photon player.
            string _ownerUID = PhotonNetwork.player.UserId;
            string _ownerNickname = PhotonNetwork.player.NickName;
            Modules.MultiplayerMode.MultiplayerGameMode _gameMode = gameMode;

            BOMultiplayerAuth.CreateRoomRequest param = new BOMultiplayerAuth.CreateRoomRequest();
            param.roomName = _roomName;
            param.password = _password;
            param.maxPlayerInRoom = CurrentPlayerNum;
            param.roomOwnerUserId = _ownerUID;
            param.roomOwnerNickName = _ownerNickname;
            param.sourceCity = _sourceCity;
            param.destinationCity = _destinationCity;
            param.gameMode = _gameMode;
            BOMultiplayerAuth.Instance.CreateRoom(param);
        }

        private void OpenMapButton_OnClick()
        {
            multiplayerLobby.ShowMap(true);
        }

        private void IncreasePlayerButton_OnClick()
        {
            // Goes through the range-checked setter, so out-of-range steps are dropped.
            CurrentPlayerNum += 1;
        }

        private void DecreasePlayerButton_OnClick()
        {
            CurrentPlayerNum -= 1;
        }

        /// <summary>
        /// A false value is ignored, so a toggle being switched off never changes the mode; the
        /// mode is set by whichever toggle last turned on.
        /// </summary>
        private void LodgerChaseGameModeToggle_OnValueChanged(bool value)
        {
            if (value)
            {
                gameMode = Modules.MultiplayerMode.MultiplayerGameMode.LODGER_CHASE;
                GameMode.MULTIPLAYER_MODE.mode = gameMode;
                Debug.Log("Multiplayer game mode: lodger chase");
            }
        }

        private void HappyConvoyGameModeToggle_OnValueChanged(bool value)
        {
            if (value)
            {
                gameMode = Modules.MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY;
                GameMode.MULTIPLAYER_MODE.mode = gameMode;
                Debug.Log("Multiplayer game mode: happy convoy");
            }
        }
        #endregion

        #region room events
        /// <summary>
        /// Raised by the auth singleton after a room is joined, which is what a successful Create
        /// leads to.
        /// </summary>
        private void OnPJoinedRoom()
        {
            Finish();
            Holder.Goto("MultiplayerRoomMenu");
        }
        #endregion

        private void RouteSelectionOnClickReady()
        {
            // Builds the label by joining the display names of the selected cities with ">", e.g.
            // ids for three cities give "Name1>Name2>Name3"; an empty list gives an empty label.
            string result = string.Empty;
            List<string> cityList = multiplayerLobby.routeSelection.detailPanel.CityList;
            for(int i = 0; i < cityList.Count; i++)
            {
                City city = Database.GetCity(cityList[i]);
                result += city.name;
                // The separator goes only between cities, not after the last one.
                if (i < cityList.Count - 1)
                {
                    result += ">";
                }
            }
            openMapButtonText.text = result;

            // The map closes once the route is confirmed, which returns the user to this form.
            multiplayerLobby.ShowMap(false);
        }

        private void Reset()
        {
            // Reset clears only the text fields and the player count; Show handles the game mode
            // and the route separately.
            roomNameInputField.text = string.Empty;
            passwordInputField.text = string.Empty;

            CurrentPlayerNum = GameController.Instance.database.gameConfig.multiplayer.minPlayer;
        }
    }
}
