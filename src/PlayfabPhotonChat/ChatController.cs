/*
 * Runs the chat panel UI: sending typed or quick-reply text, rendering incoming and system
 * messages as prefab items, switching between the chat and info tabs, and sliding the panel in or
 * out. Transport is left to virtual hooks (HandleMessagePublishing, Connect, Disconnect,
 * Reconnect) that are empty here. Incoming batches enter through OnGetMessages, where they are
 * read from JSON, escaped for rich text, stored per channel and printed. Player disconnect and
 * inactivity events from EventManager print red info lines. An optional ChatActionButton, attached
 * by SetChatActionButton, is shown while the panel is hidden, mirrors the latest line and toggles
 * the panel on click.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using System.Text;
using ExitGames.Client.Photon;
using System;
using DG.Tweening;
using TMPro;

namespace PlayfabPhotonChat
{
	public class ChatController : MonoBehaviour
	{
		/// <summary>
		/// Serializable so JsonUtility can fill it from raw channel payloads in ReadMessage.
		/// </summary>
		[Serializable]
		public struct Message
		{
			public string username;
			public string text;
			public MessageType type;
        }

		public enum MessageType
		{
			Chat = 0,
			Info = 1
		}


		[Header("Tab Button")]
		[SerializeField]
		protected Toggle chatToggle;

		[SerializeField]
		protected Toggle infoToggle;

		[Header("Tab Rects")]
		[SerializeField]
		protected CanvasGroup ChatRect;
		[SerializeField]
		protected CanvasGroup InfoRect;

		[Header("UI")]
		[SerializeField]
		protected Button ReconnectButton;
		[SerializeField]
		protected RectTransform LoadingOverlay;
		[SerializeField]
		protected Text LoadingText;
		[SerializeField]
		protected TMP_InputField InputFieldChat;
		[SerializeField]
		protected Text RoomName;
		[SerializeField]
		protected Button SendButton;

		protected ChatActionButton chatActionButton;

		[SerializeField]
		protected Button HideButton;

		public GameObject MessageItemPrefab;
		public Transform ContentTransform;

		/// <summary>
		/// Cap on the number of message items kept under ContentTransform; PrintMessage destroys
		/// the excess.
		/// </summary>
		public int maxMessage = 5;

		/// <summary>
		/// Applies to the typed text before PublishMessage adds the trailing newline.
		/// </summary>
		public int maxMessageCharLength = 140;

		[Header("Transition")]

		[SerializeField]
		protected RectTransform ShowPos;

		[SerializeField]
		protected RectTransform HidePos;
        

		public float showDuration = 0.2f;

		public float hideDuration = 0.2f;

		public Ease showEase;

		public Ease hideEase;

		protected string defaultRoomName;

		public int historyLengthToFetch;

		protected string deviceId;

		protected string playFabId;

		protected string playFabUsername;

		protected bool wasConnected = false;

		protected string customAuthenticationToken;

		protected bool isVisible = true;

        /// <summary>
        /// Running text copy of the current channel. PrintMessage prepends to it, and OnGetMessages
        /// rebuilds it when the channel differs.
        /// </summary>
        protected StringBuilder messageString = new StringBuilder();

		protected CanvasGroup canvasGroup;

		protected RectTransform rectTransform;

		/// <summary>
		/// Every received message per channel name, in arrival order.
		/// </summary>
		protected Dictionary<string, List<Message>> channelMessage = new Dictionary<string, List<Message>>();

		protected List<GameObject> messageObjects = new List<GameObject>();

        protected string selectedChannel;

        protected bool isInitialized;

		protected bool isError;

        public virtual void Awake()
		{
			// Show also calls Init, and the isInitialized guard keeps listeners from being added
			// twice.
			Init();

            #region OnlineEventListener
			EventManager.AddListener<GameplayEvent.MultiplayerRejoinedRoom>(OnRejoinedRoom);

			EventManager.AddListener<MultiplayerEvents.PhotonPlayerDisconnected>(OnPPlayerDisconnected);
			EventManager.AddListener<MultiplayerEvents.PhotonPlayerInactive>(OnPPlayerInactive);
            #endregion

        }

        public virtual void OnDestroy()
        {
            #region onlineListener
			// Mirrors the subscriptions made in Awake, so EventManager no longer calls into a
			// destroyed object.
			EventManager.RemoveListener<GameplayEvent.MultiplayerRejoinedRoom>(OnRejoinedRoom);

			EventManager.RemoveListener<MultiplayerEvents.PhotonPlayerDisconnected>(OnPPlayerDisconnected);
			EventManager.RemoveListener<MultiplayerEvents.PhotonPlayerInactive>(OnPPlayerInactive);
			#endregion
		}
		public virtual void OnApplicationQuit()
		{
		}

        public virtual void Update()
        {
            // Set every frame so that on mobile the native text box above the on-screen keyboard
            // stays hidden.
            TouchScreenKeyboard.hideInput = true;
        }


        public virtual void Start()
		{
		}

		protected void Init()
		{
			if (isInitialized == true)
				return;

			canvasGroup = GetComponent<CanvasGroup>();
			rectTransform = GetComponent<RectTransform>();
			
			SendButton.onClick.AddListener(OnSendButtonClicked);

			chatToggle.onValueChanged.AddListener(OnChatToggleChanged);
			infoToggle.onValueChanged.AddListener(OnInfoToggleChanged);

			ReconnectButton.onClick.AddListener(OnReconnectButtonClicked);

			InputFieldChat.onEndEdit.AddListener(OnEndEdit);

			if (HideButton != null)
			{
				HideButton.onClick.AddListener(HideButtonOnClicked);
			}

            isInitialized = true;

            RoomName.text = string.Empty;
		}

		public virtual void OnRejoinedRoom(GameplayEvent.MultiplayerRejoinedRoom eve)
		{
		}

        public virtual void OnPPlayerDisconnected(MultiplayerEvents.PhotonPlayerDisconnected eve)
        {
            Message msg = new Message();
            msg.text = "disconnected";
            // Nicknames come from other players, so they are escaped before they enter rich text.
            msg.username = EscapeRichText(eve.Nickname);
            msg.type = MessageType.Info;
            PrintMessage(msg);

            if (chatActionButton != null)
            {
                chatActionButton.ShowText("<b>" + msg.username + "</b> " + msg.text);
            }
        }

        public virtual void OnPPlayerInactive(MultiplayerEvents.PhotonPlayerInactive eve)
        {
            Message msg = new Message();
            msg.text = "inactive";
            msg.username = EscapeRichText(eve.Nickname);
            msg.type = MessageType.Info;
            PrintMessage(msg);

            if (chatActionButton != null)
            {
                chatActionButton.ShowText("<b>" + msg.username + "</b> " + msg.text);
            }
        }

        private void OnSendButtonClicked()
        {
            SendChat(InputFieldChat.text);
        }

        void OnReconnectButtonClicked()
        {
            Reconnect();
        }

        void OnChatHistoryButtonClicked()
        {
            // The history button toggles the panel with an animated slide.
            if (isVisible)
            {
                Show(false,false);
            }
            else
            {
                Show(true, false);
            }
        }

        private void OnQuickReplyEndEdit(string data)
        {
            SendChat(data);
        }

        void HideButtonOnClicked()
        {
            Show(false, false);
        }

        void OnChatToggleChanged(bool value)
		{
			if (value == true)
			{
				ChatRect.alpha = 1f;
				ChatRect.blocksRaycasts = true;

				InfoRect.alpha = 0f;
				InfoRect.blocksRaycasts = false;
			}
		}

		void OnInfoToggleChanged(bool value)
		{
			if (value == true)
			{
				ChatRect.alpha = 0f;
				ChatRect.blocksRaycasts = false;

				InfoRect.alpha = 1f;
				InfoRect.blocksRaycasts = true;
			}
		}

		void OnEndEdit(string text)
		{
			SendChat(text);
		}

		/// <summary>
		/// publish message to photon chat system
		/// </summary>
		/// <param name="channel">which channel to publish</param>
		/// <param name="messageString">String to toString</param>
		/// <param name="type">type of message</param>
		protected void PublishMessage(string channel, string messageString, MessageType type = MessageType.Chat)
		{
			// Text that is too long is dropped here without notice; SendChat prints the warning
			// before reaching this point.
			if(messageString.Length <= maxMessageCharLength)
			{
				Message message = new Message();

				message.username = playFabUsername;
				// The stored newline keeps lines apart when messages are joined in messageString.
				message.text = messageString + "\n";
				message.type = type;

				HandleMessagePublishing(channel, message);
			}
		}

        public virtual void HandleMessagePublishing(string channel, Message message)
        {

        }

        /// <summary>
        /// Print message to textchat
        /// </summary>
        protected void PrintMessage(Message message)
		{
			// Each call adds one item. Chat lines put the bold username directly before the text,
			// and Info lines wrap both username and text in red.
			GameObject messageObject = Instantiate(MessageItemPrefab, ContentTransform);

			messageObjects.Add(messageObject);

			MessageItem item = messageObject.GetComponent<MessageItem>();

				switch (message.type)
				{
					case MessageType.Chat:
						string stringToAdd = "<b>" + message.username + "</b>" + message.text;
						messageString.Insert(0, stringToAdd);
						break;
					case MessageType.Info:
						stringToAdd = "<color=\"red\">" + message.username + " " + message.text + "</color>";
						messageString.Insert(0, stringToAdd);
						message.username = "<color=\"red\">" + message.username + "</color>";
						message.text = "<color=\"red\">" + message.text + "</color>";
						break;
				}

			item.SetData(message);


			// Items are destroyed from the front of messageObjects, where the earliest items are.
			// Since each call adds one item, the excess is normally one.
			if(messageObjects.Count > maxMessage)
			{
				int differenceToClean = messageObjects.Count - maxMessage;
				for (int i = 0; i < differenceToClean; i++)
				{
					Destroy(messageObjects[i]);
				}
				for (int i = 0; i < differenceToClean; i++)
				{
					messageObjects.RemoveAt(i);
				}

			}
        }

		void SendChat(string text)
		{
			// Empty text does nothing. Valid text is published to selectedChannel and the field is
			// cleared. Text that is too long stays in the field, and a local warning prints with
			// no username as a Chat-type message, because Chat is the enum's zero value.
			if(text.Length > 0 && text.Length <= maxMessageCharLength)
			{
				PublishMessage(selectedChannel, text, MessageType.Chat);
				InputFieldChat.text = string.Empty;
			}
            else if (text.Length > maxMessageCharLength)
            {
				Message msg = new Message();
				msg.text = "<color=\"red\">Your text is too long. Should be less than  " + maxMessageCharLength + " characters </color>";
				PrintMessage(msg);
            }
		}

		private static string EscapeRichText(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			// Wrapping each < in noparse makes TextMeshPro draw it literally, so received text
			// cannot add tags.
			return value.Replace("<", "<noparse><</noparse>");
		}

		private static Message ReadMessage(object rawMessage)
		{
			// The raw object must be a JSON string; any other payload fails the cast.
			Message message = JsonUtility.FromJson<Message>((string)rawMessage);
			message.username = EscapeRichText(message.username);
			message.text = EscapeRichText(message.text);
			return message;
		}

        protected void ShowLoading(string info)
		{
			LoadingOverlay.gameObject.SetActive(true);

			LoadingText.text = info;
		}

		protected void HideLoading()
		{
			LoadingOverlay.gameObject.SetActive(false);
		}

		protected void SetReconnectButton()
		{
			// The reconnect button appears only when there is a room name and either a device id
			// or a custom token.
			if (defaultRoomName != string.Empty &&
				(deviceId != string.Empty || customAuthenticationToken != string.Empty))
			{
				ReconnectButton.gameObject.SetActive(true);
			}
			else
			{
				ReconnectButton.gameObject.SetActive(false);
			}
		}

		public void Show(bool value, bool isImmediate = false)
        {
            Init();
			

            // Showing takes effect at once, but hiding waits until the slide finishes, so the
            // panel stays interactive during the hide tween.
            if (isImmediate == true)
			{
				if (value == true)
				{
                    rectTransform.position = ShowPos.position;
                    ShowChatActionButton(false);
                    SetChatActive(true);
				}
				else
				{
                    rectTransform.position = HidePos.position;
                    ShowChatActionButton(true);
                    SetChatActive(false);
				}
			}
			else
			{
				if (value == true)
				{
					rectTransform.DOMove(ShowPos.position, showDuration).SetEase(showEase);
                    ShowChatActionButton(false);
                    SetChatActive(true);
				}
				else
				{
					rectTransform.DOMove(HidePos.position, hideDuration).SetEase(hideEase).OnComplete(()=> {

						ShowChatActionButton(true);
                        SetChatActive(false);
                    });
				}
            }

            // A Toggle fires onValueChanged only on a real change, so switching it off and then on
            // always reapplies the chat tab, even if that tab was already selected.
            chatToggle.isOn = false;
            chatToggle.isOn = true;
		}

		/// <summary>
		/// Set chat fully visible or hidden. Should not applied to GO 
		/// </summary>
		void SetChatActive(bool value)
        {
            if (value == true)
            {
                canvasGroup.blocksRaycasts = true;
                canvasGroup.alpha = 1f;
                canvasGroup.interactable = true;
				isVisible = true;
            }
            else
            {
                canvasGroup.blocksRaycasts = false;
                canvasGroup.alpha = 0f;
                canvasGroup.interactable = false;
				isVisible = false;
            }
        }

		public void SetChatActionButton(ChatActionButton chatActionButton)
		{
			if(chatActionButton != null)
			{
				// Clears historyOnClick on the incoming button before subscribing, so its clicks
				// only toggle this panel. quickReplyOnEndEdit is a plain delegate, so each call
				// with the same button adds another copy of the handler.
				chatActionButton.historyOnClick.RemoveAllListeners();
            }

			this.chatActionButton = chatActionButton;

			if (chatActionButton != null)
			{
				chatActionButton.historyOnClick.AddListener(OnChatHistoryButtonClicked);
				chatActionButton.quickReplyOnEndEdit += OnQuickReplyEndEdit;
            }
		}

		public void ShowChatActionButton(bool value)
		{
			if(chatActionButton != null)
			{
				chatActionButton.gameObject.SetActive(value);
			}
        }

		public void ShowChatHideButton(bool value)
		{
			if(HideButton != null)
			{
				HideButton.gameObject.SetActive(value);
			}
		}

        public virtual void Reconnect()
		{
		}

		public virtual void OnGetMessages(string channelName, string[] senders, object[] messages)
		{
			List<Message> channelList;
			if (!channelMessage.TryGetValue(channelName, out channelList))
			{
				channelList = new List<Message>();
				channelMessage.Add(channelName, channelList);
			}

			Message temp = new Message();

			// For a channel other than selectedChannel, messageString is rebuilt from stored
			// history as username:text before the new batch is added. selectedChannel itself is
			// not changed here.
			if (selectedChannel != channelName)
			{
				//balikin ke string awal, ini kalo ganti channel
				messageString.Length = 0;

				for (int i = 0; i < channelList.Count; i++)
				{
					temp = channelList[i];
					string temp2 = temp.username + ":" +temp.text;
					messageString.Append(temp2);
				}
			
				for (int i = 0; i < messages.Length; i++)
				{
					temp = ReadMessage(messages[i]);

					channelList.Add(temp);

					//sudah sorted tambahin message di teratas
					PrintMessage(temp);
				}
			}
			else
			{
				for (int i = 0; i < messages.Length; i++)
				{
					temp = ReadMessage(messages[i]);

					channelList.Add(temp);

					//sudah sorted tambahin message di teratas
					PrintMessage(temp);
				}
			}

            // The button shows the last message of the batch. An empty batch leaves temp at its
            // default, so only empty bold tags and a space are sent.
            if (chatActionButton)
            {
                chatActionButton.ShowText("<b>"+ temp.username + "</b> " +temp.text);
            }
        }

		public virtual void Connect()
		{
		}

		public virtual void Disconnect()
		{
		}
	}
}
