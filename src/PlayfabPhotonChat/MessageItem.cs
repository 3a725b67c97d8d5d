/*
 * Shows one chat row with a sender name and message text. SetData starts a coroutine only when the
 * row is active. The coroutine moves the row to the top of its parent, fills both texts, resets
 * its size, waits for the end of the frame and then makes the row visible through its CanvasGroup.
 */
using BusSimulator;
using BusSimulator.BackendController;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 649
namespace PlayfabPhotonChat
{
    public class MessageItem : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI NameText;
        [SerializeField] TextMeshProUGUI MessageText;

        RectTransform rectTransform;
        CanvasGroup canvasGroup;

        // Use this for initialization
        void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        /// <summary>
        /// On an inactive row the data is ignored, because a coroutine cannot start there.
        /// </summary>
        public void SetData(ChatController.Message message)
        {
            if(gameObject.activeInHierarchy)
                StartCoroutine(SetDataRoutine(message));
        }

        IEnumerator SetDataRoutine(ChatController.Message message)
        {
            transform.SetAsFirstSibling();
            // SetData can run before Start, so the components are fetched here if they are still
            // missing.
            if(rectTransform == null)
                rectTransform = GetComponent<RectTransform>();
            if(canvasGroup == null)
                canvasGroup = GetComponent<CanvasGroup>();

            NameText.text = message.username;
            MessageText.text = message.text;
            // Vector3.one converts to a size delta of 1 by 1.
            rectTransform.sizeDelta = Vector3.one;
            // Alpha goes to 1 only after the end-of-frame wait.
            yield return new WaitForEndOfFrame();
            canvasGroup.alpha = 1;
        }
    }
}
