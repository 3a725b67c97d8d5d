/*
 * Creates the chat UI from a Resources prefab chosen by chatSystem and configures the
 * ChatController inside it. Spawn destroys any earlier instance, instantiates the prefab under
 * this transform, hands over the action button, applies the visibility flags and optionally
 * connects. ConnectChat needs Spawn to have run first, since it uses the controller Spawn stores.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PlayfabPhotonChat
{
    public class ChatSpawner : MonoBehaviour
    {
        /// <summary>
        /// The value picks the prefab loaded from Resources: Chat_PhotonChat or Chat_RPC.
        /// </summary>
        public enum ChatSystem
        {
            PhotonChat = 0,
            RPCChat = 1
        }

        private GameObject chatUIObject;
        private RectTransform chatUIRectTransform;
        private ChatController chatController;

        [SerializeField]
        private ChatActionButton chatActionButton;

        [Header("Initial Settings")]   
        public ChatSystem chatSystem;
        public bool showAtFirst;
        public bool connectAtFirst;

        public Button hideShowChat;
        public bool useButton = true;

        private void Awake()
        {
            if(hideShowChat != null)
                hideShowChat.onClick.AddListener(HideShowChat_OnClick);
        }

        private void HideShowChat_OnClick()
        {
            // Before Spawn has run, the toggle does nothing.
            if (chatUIObject != null)
            {
                chatUIObject.gameObject.SetActive(!chatUIObject.gameObject.activeInHierarchy);
            }
        }

        public ChatController Spawn()
        {
            if (chatUIObject != null)
            {
                // Unity defers Destroy to the end of the frame, so the old and new UI briefly
                // exist together.
                Destroy(chatUIObject);
            }
            switch (chatSystem)
            {
                case ChatSystem.PhotonChat:
                    chatUIObject = Instantiate(Resources.Load("Chat_PhotonChat"), transform) as GameObject;
                    break;
                case ChatSystem.RPCChat:
                    chatUIObject = Instantiate(Resources.Load("Chat_RPC"), transform) as GameObject;
                    break;
            }

            // Expects the loaded prefab to have a RectTransform and a ChatController child; if the
            // load fails, these lines fail.
            chatUIRectTransform = chatUIObject.GetComponent<RectTransform>();
            chatController = chatUIObject.GetComponentInChildren<ChatController>();
            chatController.SetChatActionButton(chatActionButton);
            chatUIRectTransform.anchoredPosition = Vector2.zero;

            // With useButton false, both the action button and the hide button are hidden.
            if(!useButton)
            {
                chatController.ShowChatActionButton(false);
                chatController.ShowChatHideButton(false);
            }

            // The second argument is true in both branches, and only visibility differs.
            if (showAtFirst)
            {
                chatController.Show(true,true);
            }
            else
            {
                chatController.Show(false,true);
            }

            if (connectAtFirst)
            {
                ConnectChat();
            }

            return chatController;
        }

        public void ConnectChat()
        {
            chatController.Connect();
        }
    }
}
