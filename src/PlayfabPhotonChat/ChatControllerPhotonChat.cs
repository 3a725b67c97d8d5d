/*
 * Runs a ChatController backed by Photon Chat that authenticates through PlayFab and joins one
 * channel named after a room. There are two entry paths. Connect reuses the Photon custom
 * authentication token already held by BOMultiplayerAuth. AuthenticateWithPlayfabDevice chains
 * PlayFab calls for device login, account info and a Photon token, and each success callback
 * starts the next step. Photon Chat callbacks such as OnConnected and OnSubscribed are only
 * delivered while Update keeps calling Service on the client. The credentials stored along either
 * path let Reconnect repeat it.
 */
using ExitGames.Client.Photon.Chat;
using PlayFab;
using PlayFab.ClientModels;
using System;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using static GameplayEvent;

namespace PlayfabPhotonChat
{
    public class ChatControllerPhotonChat : ChatController , IChatClientListener
    {
        /// <summary>
        /// This is null until ConnectChatServer creates it, and Update, OnDestroy and
        /// OnApplicationQuit each check for null first.
        /// </summary>
        public ChatClient chatClient;

        public ChatControllerPhotonChat() : base()
        {

        }

        public override void Awake()
        {
            base.Awake();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            if(chatClient != null)
            {
                chatClient.Disconnect();
            }
        }

        public override void OnApplicationQuit()
        {
            base.OnApplicationQuit();

            if(chatClient != null)
            {
                chatClient.Disconnect();
            }
        }

        public override void Update()
        {
            base.Update();

            if(chatClient != null)
            {
                chatClient.Service();
            }
        }

        public override void Connect()
        {
            // All four values come from an existing session, so this needs PhotonNetwork.room to
            // be set and an account already logged in.
            string roomName = PhotonNetwork.room.Name;
            string token = BOMultiplayerAuth.Instance.PhotonCustomAuthenticationToken;
            string username = GameController.Instance.userAccountInfo.PlayFabId;
            string displayName = PhotonNetwork.playerName;

            AuthenticateWithPhotonToken(roomName, token, username,displayName);
        }

        /// <summary>
        /// The values are stored in base-class fields for Reconnect, and then chat connects
        /// directly with no PlayFab call; displayName is kept as playFabUsername.
        /// </summary>
        public void AuthenticateWithPhotonToken(string roomName, string customAuthenticationToken, string playfabId,string displayName)
        {
            this.customAuthenticationToken = customAuthenticationToken;
            this.playFabId = playfabId;
            this.defaultRoomName = roomName;
            this.playFabUsername = displayName;

            ConnectChatServer(customAuthenticationToken);
        }

        public void AuthenticateWithPlayfabDevice(string roomName, string deviceId)
        {
            Debug.Log("Authenticate chat with playfab device:" + roomName + "," + deviceId);

            this.defaultRoomName = roomName;
            this.deviceId = deviceId;

            ShowLoading("authenticating user to chat server");
            Debug.Log("Authenticating using PlayFab device id:" + deviceId);
            
            LoginWithAndroidDeviceIDRequest request = new LoginWithAndroidDeviceIDRequest()
            {
                AndroidDeviceId = deviceId,
                CreateAccount = true
            };

            // Any failure in this chain goes to HandlePlayFabError, which stops the chain and
            // shows the error as the loading text.
            PlayFabClientAPI.LoginWithAndroidDeviceID(request, GetAccountInfo, HandlePlayFabError);
        }

        private void GetAccountInfo(LoginResult obj)
        {
            ShowLoading("getting user info from chat server");
            Debug.Log("PlayFab device authenticated");

            playFabId = obj.PlayFabId;
            GetAccountInfoRequest accountInfoRequest = new GetAccountInfoRequest
            {
                PlayFabId = playFabId
            };

            PlayFabClientAPI.GetAccountInfo(accountInfoRequest, RequestPhotonToken, HandlePlayFabError);
        }

        private void RequestPhotonToken(GetAccountInfoResult obj)
        {
            ShowLoading("requesting communication to chat server");

            Debug.Log("PlayFab account info fetched");
            // Without a title display name, a random name such as "user4821" is used. The int
            // Range excludes its upper bound, so the number runs from 1000 to 9998.
            if(obj.AccountInfo != null && obj.AccountInfo.TitleInfo!= null && obj.AccountInfo.TitleInfo.DisplayName!=null)
            {
                playFabUsername = obj.AccountInfo.TitleInfo.DisplayName;
            }
            else
            {
                string rand = "user" + UnityEngine.Random.Range(1000, 9999);
                playFabUsername = rand;
            }

            GetPhotonAuthenticationTokenRequest request = new GetPhotonAuthenticationTokenRequest()
            {
                PhotonApplicationId = PhotonNetwork.PhotonServerSettings.AppID
            };

            PlayFabClientAPI.GetPhotonAuthenticationToken(request, AuthenticateChatWithPhoton, HandlePlayFabError);
        }

        private void AuthenticateChatWithPhoton(GetPhotonAuthenticationTokenResult obj)
        {
            Debug.Log("Photon authentication token fetched");

            customAuthenticationToken = obj.PhotonCustomAuthenticationToken;
            AuthenticationValues pcat = new AuthenticationValues();
            pcat.AuthType = CustomAuthenticationType.Custom;
            pcat.AddAuthParameter("username", playFabId);    // expected by PlayFab custom auth service
            pcat.AddAuthParameter("token", customAuthenticationToken);  // expected by PlayFab custom auth service
            PhotonNetwork.AuthValues = pcat;
            PhotonNetwork.playerName = playFabUsername;

            // The device path also connects PhotonNetwork to the Asia region, using the app
            // version as the game version.
            PhotonNetwork.ConnectToRegion(CloudRegionCode.asia, Application.version);

            ConnectChatServer(obj.PhotonCustomAuthenticationToken);
        }

        public void ConnectChatServer(string authenticationToken)
        {
            ShowLoading("Connecting to chat server");

            // Each call replaces chatClient with a new UDP client.
            chatClient = new ChatClient(this, ConnectionProtocol.Udp);

            ExitGames.Client.Photon.Chat.AuthenticationValues authValue = new ExitGames.Client.Photon.Chat.AuthenticationValues();
            authValue.AuthType = ExitGames.Client.Photon.Chat.CustomAuthenticationType.Custom;
            authValue.AddAuthParameter("username", playFabId);  // expected by PlayFab custom auth service
            authValue.AddAuthParameter("token", authenticationToken);   // expected by PlayFab custom auth service
            // The chat UserId matches the username auth parameter.
            authValue.UserId = playFabId;
            chatClient.AuthValues = authValue;

            chatClient.UseBackgroundWorkerForSending = true;
            chatClient.ChatRegion = "ASIA";
            // The result arrives later through OnConnected or OnDisconnected, which are driven by
            // Service in Update.
            chatClient.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, "1.0", authValue);
            // The room label stays empty until OnConnected fills it.
            RoomName.text = string.Empty;
        }

        private void HandlePlayFabError(PlayFabError error)
        {
            Debug.LogError(error.Error);
            ShowLoading("Error:" + error.Error);
        }

        public override void Reconnect()
        {
            // A stored device id takes priority over a stored token. If neither is set, nothing
            // reconnects, but the reconnect button is still hidden.
            if (deviceId != null && deviceId != String.Empty)
            {
                AuthenticateWithPlayfabDevice(defaultRoomName, deviceId);
            }
            else if(customAuthenticationToken!=null && customAuthenticationToken!=String.Empty)
            {
                AuthenticateWithPhotonToken(defaultRoomName, customAuthenticationToken, playFabId,playFabUsername);
            }
            ReconnectButton.gameObject.SetActive(false);
        }

        public override void Disconnect()
        {
            if(chatClient!=null)
                chatClient.Disconnect();

            // With these cleared, Reconnect does nothing until an authenticate method stores new
            // credentials.
            defaultRoomName = string.Empty;
            deviceId = string.Empty;
            customAuthenticationToken = string.Empty;
            channelMessage.Clear();
            for(int i=0;i<messageObjects.Count;i++)
            {
                GameObject.Destroy(messageObjects[i]);
            }
            messageObjects.Clear();
        }

        #region Chat Client Listeners

        public void DebugReturn(DebugLevel level, string message)
        {
            if (level == DebugLevel.ERROR)
            {
                Debug.LogError(message);
            }
            else if (level == DebugLevel.WARNING)
            {
                Debug.LogWarning(message);
            }
            else
            {
                Debug.Log(message);
            }

            // Every debug message, at any level, calls SetReconnectButton.
            SetReconnectButton();
        }

        public void OnDisconnected()
        {
            ShowLoading("Disconnected");
            SetReconnectButton();
            RoomName.text = string.Empty;
        }

        public void OnConnected()
        {
            wasConnected = true;

            HideLoading();

            RoomName.text = defaultRoomName;
            // Subscribes to the single room channel and asks for historyLengthToFetch past
            // messages.
            chatClient.Subscribe(new string[] { defaultRoomName }, historyLengthToFetch);
        }

        public void OnChatStateChange(ChatState state)
        {
            Debug.Log(state.ToString());
        }

        public void OnPrivateMessage(string sender, object message, string channelName)
        {
        }

        public void OnSubscribed(string[] channels, bool[] results)
        {
            // in this demo, we simply send a message into each channel. This is NOT a must have!
            foreach (string channel in channels)
            {
                PublishMessage(channel, "joined",MessageType.Info);
            }

            // Only the first channel is selected, and the code reads channels[0] without checking
            // for an empty array.
            ShowChannel(channels[0]);
        }

        public void OnUnsubscribed(string[] channels)
        {
            foreach (string channel in channels)
            {
                PublishMessage(channel, "leave",MessageType.Info);
            }
        }

        public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
        {
        }

        #endregion


        /// <summary>
        /// JsonUtility builds the payload, so only fields it can serialise are sent.
        /// </summary>
        public override void HandleMessagePublishing(string channel, Message message)
        {
            string json = JsonUtility.ToJson(message);
            chatClient.PublishMessage(channel, json);
        }

        private void ShowChannel(string channelName)
        {
            Debug.Log("Show channel:" + channelName);

            // A failed lookup leaves selectedChannel unchanged.
            if (string.IsNullOrEmpty(channelName))
            {
                return;
            }

            ChatChannel channel = null;
            bool found = chatClient.TryGetChannel(channelName, out channel);
            if (!found)
            {
                Debug.Log("ShowChannel failed to find channel: " + channelName);
                return;
            }

            this.selectedChannel = channelName;
        }

        /// <summary>
        /// Rejoining a multiplayer room triggers a full re-authentication through Reconnect.
        /// </summary>
        public override void OnRejoinedRoom(MultiplayerRejoinedRoom eve)
        {
            Reconnect();
        }
    }
}
