/*
 * Runs a ChatController that carries messages as Photon RPCs inside the current room instead of
 * through a chat service. Publishing sends the message as JSON in a buffered RPC to all players.
 * Every receiver, the sender included, passes it to OnGetMessages under the room name.
 */
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using static GameplayEvent;
using BusSimulator.BackendController;

namespace PlayfabPhotonChat
{
    public class ChatControllerRPC : ChatController
    {
        private PhotonView photonView;

        public ChatControllerRPC() : base()
        {

        }

        public override void Awake()
        {
            base.Awake();

            photonView = GetComponent<PhotonView>();
        }

        /// <summary>
        /// Start is overridden without calling base: there is nothing to connect, so loading is
        /// hidden at once and the name comes from the joined room.
        /// </summary>
        public override void Start()
        {
            HideLoading();
            defaultRoomName = PhotonNetwork.room.Name;
            playFabUsername = AccountController.Instance.PlayerName;
            RoomName.text = defaultRoomName;
        }

        public override void Update()
        {
            TouchScreenKeyboard.hideInput = true;
        }

        public override void HandleMessagePublishing(string channel, Message message)
        {
            string json = JsonUtility.ToJson(message);
            // AllBuffered also delivers earlier messages to players who join the room later.
            photonView.RPC("PublishMessageRPC", PhotonTargets.AllBuffered, json);
        }

        [PunRPC]
        private void PublishMessageRPC(string jsonMessage)
        {
            // The JSON string is passed as a one-element payload, with null as the second
            // argument.
            OnGetMessages(PhotonNetwork.room.Name, null, new object[] { jsonMessage });
        }

        public override void OnRejoinedRoom(MultiplayerRejoinedRoom eve)
        {
        }


    }
}
