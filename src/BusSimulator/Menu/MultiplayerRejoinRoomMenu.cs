/*
 * Drives the automatic attempt to get back into the last multiplayer room whenever the menu is
 * shown. Show reads the stored room name and asks the lobby to rejoin it. Photon callbacks
 * subscribed in Init then steer the outcome. When a non-master client joins, a coroutine
 * repeatedly asks the master for acknowledgement, and the queuer's OnRejoined reply either
 * restores the saved route, state, position and bus and starts the multiplayer game, or shows a
 * failure popup. Failed joins, master-client joins and timeouts all end in Finish, usually after a
 * short WaitAndFinish delay that also hides the loading indicator. The boolean fields are the
 * state these callbacks share, and Show resets them on every visit.
 */
namespace BusSimulator.Menu
{
    using System.Collections;

    using UnityEngine;
    using TMPro;
    using BusSimulator.Modules;

    public class MultiplayerRejoinRoomMenu : MenuController
    {

        [SerializeField] private MultiplayerLobby multiplayerLobby;
        [SerializeField] private TextMeshProUGUI infoText;

        private CanvasGroup canvasGroup;

        /// <summary>
        /// Set when a join fails because the server has no rejoiner for this player;
        /// OnPConnectedToMaster then tries a plain join of the same room instead of clearing it.
        /// </summary>
        private bool isRejoinerNotFound;
        /// <summary>
        /// True from the rejoin request until OnRejoined answers or the menu is hidden;
        /// OnPJoinedRoom ignores room joins that happen while it is false.
        /// </summary>
        private bool isTryingReJoin;
        /// <summary>
        /// Set when the rejoin cannot succeed; OnPJoinedLobby uses it to finish the menu once the
        /// client is back in the lobby after leaving the room.
        /// </summary>
        private bool wasFailedRejoining;
        /// <summary>
        /// Written by OnRejoined on any reply from the master, and polled each frame by
        /// IEWaitMasterAcknowledgement to stop waiting.
        /// </summary>
        private bool isAcknowledgedByMaster;

        /// <summary>
        /// Seconds waited on the current acknowledgement attempt; reset at the start of each retry
        /// and compared with MASTER_ACK_TIMEOUT after the loop.
        /// </summary>
        private float timeElapsedWaitingMasterAck;
        /// <summary>
        /// Together with MASTER_ACK_RETRY this bounds the wait: 5 attempts of 5 seconds each, so
        /// about 25 seconds without a reply before the timeout popup appears.
        /// </summary>
        private const float MASTER_ACK_TIMEOUT = 5f;
        private const int MASTER_ACK_RETRY = 5;

        private string lastJoinedRoom;

        public bool IsTryingRejoin
        {
            get { return isTryingReJoin; }
        }

        private void OnDisable()
        {
            Debug.Log("Disabled");
        }

        /// <summary>
        /// Every handler added here is removed in Deinit; keep the two lists matched when adding
        /// events.
        /// </summary>
        public override void Init()
        {
            canvasGroup = GetComponent<CanvasGroup>();

            BOMultiplayerAuth.Instance.OnPJoinedRoom += OnPJoinedRoom;
            BOMultiplayerAuth.Instance.OnPJoinRoomFailed += OnPJoinedRoomFailed;
            BOMultiplayerAuth.Instance.OnPConnectedToMaster += OnPConnectedToMaster;
            BOMultiplayerAuth.Instance.OnPJoinedLobby += OnPJoinedLobby;
            BOPlayerQueuer.Instance.OnRejoined += OnRejoined;
        }

        public override void Deinit()
        {
            // Each singleton is null-checked because it may no longer exist when Deinit runs.
            if (BOMultiplayerAuth.Instance != null)
            {
                BOMultiplayerAuth.Instance.OnPJoinedRoom -= OnPJoinedRoom;
                BOMultiplayerAuth.Instance.OnPJoinRoomFailed -= OnPJoinedRoomFailed;
                BOMultiplayerAuth.Instance.OnPConnectedToMaster -= OnPConnectedToMaster;
                BOMultiplayerAuth.Instance.OnPJoinedLobby -= OnPJoinedLobby;
            }

            if (BOPlayerQueuer.Instance != null)
            {
                BOPlayerQueuer.Instance.OnRejoined -= OnRejoined;
            }
        }

        public override void Hide()
        {
            isShow = false;

            isTryingReJoin = false;
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            gameObject.SetActive(false);

            isRejoinerNotFound = false;
        }

        /// <summary>
        /// All rejoin flags are reset before starting because they persist from the previous visit,
        /// and a stale wasFailedRejoining or isRejoinerNotFound would redirect the callbacks.
        /// </summary>
        public override void Show()
        {
            infoText.text = string.Empty;

            isShow = true;
            isTryingReJoin = false;
            isRejoinerNotFound = false;
            wasFailedRejoining = false;
            isAcknowledgedByMaster = false;

            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;

            gameObject.SetActive(true);

            // The stored name is kept in lastJoinedRoom so OnPConnectedToMaster can fall back to a
            // normal join of the same room.
            lastJoinedRoom = BOContinue.GetLastJoinedRoom();

            RejoinRoom(lastJoinedRoom);
        }

        /// <summary>
        /// A null or empty name means there is nothing to rejoin, so the menu finishes at once
        /// without any network request.
        /// </summary>
        public void RejoinRoom(string roomName)
        {
            if (roomName == null || roomName == string.Empty)
            {
                Debug.Log("Finish Rejoin room");
                this.Finish();
            }
            else
            {
                Debug.Log("last joined room name:" + roomName);
                isTryingReJoin = true;
                multiplayerLobby.ReJoinRoom(roomName);
            }
        }

        private void OnPJoinedRoom()
        {
            // Only a join started by RejoinRoom is handled here; joins from other flows pass
            // through untouched.
            if (isTryingReJoin)
            {
                // When this client ends up as master, the rejoin is treated as failed: the stored
                // room is cleared so it is not tried again, the room is left, and
                // wasFailedRejoining lets OnPJoinedLobby also finish once back in the lobby.
                if (PhotonNetwork.isMasterClient)
                {
                    Debug.LogError("Master can't rejoin to room");
                    BOContinue.ClearLastJoinedRoom();
                    PhotonNetwork.LeaveRoom(false);
                    wasFailedRejoining = true;
                    StartCoroutine(WaitAndFinish(1f));
                }
                else
                {
                    StartCoroutine(IEWaitMasterAcknowledgement());
                }
            }
        }

        /// <summary>
        /// Sends AskMasterRejoin up to MASTER_ACK_RETRY times and waits up to MASTER_ACK_TIMEOUT
        /// seconds after each request; OnRejoined ends the wait by setting isAcknowledgedByMaster.
        /// With no reply at all, it sends 5 requests about 5 seconds apart, then leaves the room
        /// and shows the timeout popup.
        /// </summary>
        private IEnumerator IEWaitMasterAcknowledgement()
        {
            var itAckRetry = 0;
            isAcknowledgedByMaster = false;

            while (itAckRetry < MASTER_ACK_RETRY && !isAcknowledgedByMaster)
            {
                timeElapsedWaitingMasterAck = 0f;

                BOPlayerQueuer.Instance.AskMasterRejoin();

                while (!isAcknowledgedByMaster && timeElapsedWaitingMasterAck < MASTER_ACK_TIMEOUT)
                {
                    // Time.deltaTime is scaled frame time, so the timeout follows game time and
                    // does not advance while the time scale is zero.
                    timeElapsedWaitingMasterAck += Time.deltaTime;
                    yield return null; // wait for next frame 
                }

                itAckRetry++;
            }

            // If the check failed, leave and show popup
            if (timeElapsedWaitingMasterAck >= MASTER_ACK_TIMEOUT
                && !isAcknowledgedByMaster
                && itAckRetry >= MASTER_ACK_RETRY)
            {
                // Reached only when every attempt ran to its full timeout with no reply; finishing
                // is deferred until the player dismisses the popup.
                PhotonNetwork.LeaveRoom(false);
                EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
                {
                    mode = PopupMode.Notification,
                    title = "multiplayer_playeronline",
                    message = "multiplayer_popup_masteracktimeout",
                    actions = new System.Collections.Generic.List<PopupAction>
                {
                    new PopupAction("popup_ok", () => {
                        StartCoroutine(WaitAndFinish(1f));
                    })
                }
                }));
            }
        }

        /// <summary>
        /// Failures are ignored while this menu is inactive, because the room list menu listens to
        /// the same event. The first element of codeAndMsg is the Photon error code, unboxed as a
        /// short.
        /// </summary>
        private void OnPJoinedRoomFailed(object[] codeAndMsg)
        {
            if (!gameObject.activeInHierarchy) return;

            short retcode = (short)codeAndMsg[0];
            Debug.LogError("Join room failed:" + retcode);

            // A missing rejoiner only sets a flag, and the retry happens in OnPConnectedToMaster
            // once the client is back on the master server. An inactive-joiner result clears the
            // flag, a missing or full room ends the menu after one second, and any other code
            // changes nothing.
            if (retcode == ErrorCode.JoinFailedWithRejoinerNotFound)
            {
                isRejoinerNotFound = true;
            }
            else if (retcode == ErrorCode.JoinFailedFoundInactiveJoiner)
            {
                isRejoinerNotFound = false;
            }
            else if (retcode == ErrorCode.GameDoesNotExist)
            {
                StartCoroutine(WaitAndFinish(1f));
            }
            else if (retcode == ErrorCode.GameFull)
            {
                StartCoroutine(WaitAndFinish(1f));
            }
        }

        /// <summary>
        /// Runs whenever the client reaches the master server. After a rejoiner-not-found failure
        /// it tries a normal join of the stored room, or finishes if none is stored; in every other
        /// case it clears the stored room so later visits do not retry it.
        /// </summary>
        private void OnPConnectedToMaster()
        {
            if (isRejoinerNotFound)
            {
                if (lastJoinedRoom == null || lastJoinedRoom == string.Empty)
                {
                    Debug.Log("Finish connected to master");
                    EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                    BOContinue.ClearLastJoinedRoom();
                    StartCoroutine(WaitAndFinish(1f));
                }
                else
                {
                    multiplayerLobby.JoinRoom(lastJoinedRoom, false);
                }
            }
            else
            {
                BOContinue.ClearLastJoinedRoom();
            }
        }

        /// <summary>
        /// The object is reactivated first because Unity cannot start a coroutine on an inactive
        /// GameObject.
        /// </summary>
        private void OnPJoinedLobby()
        {
            if (wasFailedRejoining)
            {
                if (!gameObject.activeInHierarchy)
                {
                    gameObject.SetActive(true);
                }
                Debug.Log("Finish on joined lobby");
                StartCoroutine(WaitAndFinish(2f));
            }
        }

        /// <summary>
        /// Hides the loading indicator and finishes after waitSec seconds of scaled time; callers
        /// pass 1 second, or 2 seconds after returning to the lobby.
        /// </summary>
        private IEnumerator WaitAndFinish(float waitSec)
        {
            Debug.Log("wait and finish");
            yield return new WaitForSeconds(waitSec);
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            Finish();
        }

        /// <summary>
        /// Handles the master's answer to AskMasterRejoin. Any answer counts as acknowledgement and
        /// stops IEWaitMasterAcknowledgement, and isTryingReJoin is cleared at the end for every
        /// message.
        /// </summary>
        private void OnRejoined(BOPlayerQueuer.RejoinMessage rejoinMessage, PlayerPosModel playerPosModel)
        {
            Debug.LogError("Rejoin message:" + rejoinMessage);
            isAcknowledgedByMaster = true;
            if (rejoinMessage == BOPlayerQueuer.RejoinMessage.RejoinSuccess)
            {
                // The saved route and state are assigned first; the state's rotation and position
                // are then overwritten with those from playerPosModel.
                GameController.Instance.gameMode.LastRoute = playerPosModel.gameplayRoute;
                GameController.Instance.gameMode.LastState = playerPosModel.gameplayState;

                GameController.Instance.gameMode.LastState.worldEulerAngles = playerPosModel.rotation;
                GameController.Instance.gameMode.LastState.worldPosition = playerPosModel.position;

                // An empty bus id keeps the player's current bus selection.
                if (playerPosModel.BusId != null && playerPosModel.BusId != string.Empty)
                {
                    GameController.Instance.player.selectedBusID = playerPosModel.BusId;
                }

                // IsContinue is set before the game starts, so it is already in place when
                // StartMultiplayerGame runs.
                GameMode.MULTIPLAYER_MODE.IsContinue = true;
                TitleScreenController.Instance.StartMultiplayerGame();
            }
            else if (rejoinMessage == BOPlayerQueuer.RejoinMessage.RejoinFailedPlayerNotFoundInHistory)
            {
                infoText.text = "Rejoin failed. Player not found in history";
                Debug.LogError("Rejoin failed. Player not found in history");
                // The popup action leaves the room and finishes; wasFailedRejoining also makes
                // OnPJoinedLobby run WaitAndFinish when the lobby is reached.
                wasFailedRejoining = true;
                EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
                {
                    mode = PopupMode.Notification,
                    title = "multiplayer_popup_historynotfound_title",
                    message = "multiplayer_popup_historynotfound_text",
                    actions = new System.Collections.Generic.List<PopupAction>
                {
                    new PopupAction("popup_ok", () => {
                        PhotonNetwork.LeaveRoom(false);
                        Finish();
                    })
                }
                }));
            }
            else if (rejoinMessage == BOPlayerQueuer.RejoinMessage.RejoinFailedMasterNotReady)
            {
                StartCoroutine(WaitAndFinish(1f));
            }

            isTryingReJoin = false;
        }
    }
}
