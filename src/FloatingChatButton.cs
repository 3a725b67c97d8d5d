/*
 * Drives a draggable chat button that shows incoming chat lines as floating notifications beside
 * it, and it only runs in multiplayer mode. ShowText restarts a coroutine that clones a hidden
 * FloatingContent prefab. At most three notifications stay alive, and shownContent tracks them
 * until each one's destroy callback removes it. Dragging moves the button to the pointer and
 * places the notification container on the opposite half of the screen, which also sets the
 * slide-in direction. Init runs on Start and on each OnEnable: it hides the prefab, restores the
 * last side, records the container size and destroys any listed notifications.
 */
using BusSimulator.BackendController;
using PlayfabPhotonChat;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BusSimulator.Modules;

public class FloatingChatButton : ChatActionButton, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] private GameObject floatingContentPrefab;
    [SerializeField] private RectTransform notificationContainer;
    [SerializeField] private RectTransform leftPosRect;
    [SerializeField] private RectTransform rightPosRect;
    [SerializeField] private Button historyButton;
    [SerializeField] private Button quickReplyButton;
    [SerializeField] private TMP_InputField quickReplyField;

    public float OpenDuration = 0.3f;
    public float OpenIdleDuration = 1;
    public float CloseDuration = 0.3f;

    public Ease OpenEase;
    public Ease CloseEase;

    /// <summary>
    /// The last pointer x in screen pixels, which Init uses to restore the container side after
    /// re-enable.
    /// </summary>
    public float lastXPos = 0;

    private List<FloatingContent> shownContent = new List<FloatingContent>();
    private Coroutine ShowTextRoutine;

    /// <summary>
    /// True when the button is on the left half; the container then sits at rightPosRect, and
    /// clones get -10 instead of 10 for AnimateContainer.
    /// </summary>
    private bool isOnLeft;
    private Vector2 initSize;


    public bool testShowText;
    private int debugCounter;

    private void Start()
    {
        // Outside multiplayer the button deactivates itself and returns before any listener is
        // wired.
        if (GameController.Instance.gameMode != GameMode.MULTIPLAYER_MODE)
        {
            gameObject.SetActive(false);
            return;
        }
        
        Init();

        // This assignment replaces the button's click event instead of adding a listener to it.
        historyButton.onClick = historyOnClick;
        quickReplyButton.onClick.AddListener(() =>
        {
            quickReplyField.Select();
            quickReplyField.ActivateInputField();
        });
        // The field is cleared after the text is passed on, so the next reply starts empty.
        quickReplyField.onEndEdit.AddListener((string text) =>
        {
            quickReplyOnEndEdit(text);
            quickReplyField.text = string.Empty;
        });
    }

    void OnEnable()
    {
        Init();
    }

    private void Update()
    {
        // This is an Inspector toggle: each time it is set, one numbered sample message is shown
        // and the flag resets.
        if (testShowText)
        {
            testShowText = false;
            ShowText("<b>SenderName</b> This is a message " +debugCounter.ToString());
            debugCounter++;
        }

        // Each frame the container is set 0.1 narrower and then back, ending at initSize, which is
        // left unchanged by the two steps.
        initSize.x-=0.1f;
        notificationContainer.sizeDelta = initSize;
        initSize.x+=0.1f;
        notificationContainer.sizeDelta = initSize;
    }

    void Init()
    {
        // The prefab is an inactive template, and IEShowText activates each clone explicitly.
        floatingContentPrefab.gameObject.SetActive(false);
        RepositionNotification(lastXPos);
        initSize = notificationContainer.sizeDelta;
        DestroyPreviousHistory();
    }

    public override void ShowText(string text)
    {
        // Coroutines need an active object, so text arriving while the button is inactive is not
        // shown.
        if (gameObject.activeInHierarchy)
        {
            // Only one show routine runs at a time, and a newer message cancels one that is still
            // pending.
            if (ShowTextRoutine != null)
                StopCoroutine(ShowTextRoutine);

            ShowTextRoutine = StartCoroutine(IEShowText(text));
        }
    }

    IEnumerator IEShowText(string text)
    {
        // With three already shown, the oldest is told to animate out and is dropped from the list
        // at once. Its later destroy callback then finds nothing to remove.
        if (shownContent.Count >= 3)
        {
            FloatingContent prev = shownContent[0];
            prev.DestroySelf();
            shownContent.RemoveAt(0);
        }

        GameObject contentObj = Instantiate(floatingContentPrefab, notificationContainer);
        contentObj.SetActive(true);
        FloatingContent content = contentObj.GetComponent<FloatingContent>();
        // The callback removes this entry from shownContent when the clone is finally destroyed.
        content.OnContentDestroy += OnContentDestroy;

        if (isOnLeft)
            content.AnimateContainer(-10);
        else
            content.AnimateContainer(10);

        shownContent.Add(content);
        content.SetContent(text);
        // Each notification starts its exit after 2 seconds and then shrinks for 0.5 seconds.
        content.Init(2);

        yield return null;


    }

    private void OnContentDestroy(FloatingContent floatingContent)
    {
        shownContent.Remove(floatingContent);
    }

    void RepositionNotification(float touchXPos)
    {
        lastXPos = touchXPos;
        // Example: on a 1080-pixel-wide camera, a touch at x=300 is below 540, so the container
        // moves to rightPosRect and isOnLeft becomes true.
        if (touchXPos < Camera.main.pixelWidth / 2f)
        {
            notificationContainer.anchoredPosition = rightPosRect.anchoredPosition;
            isOnLeft = true;
        }
        else
        {
            notificationContainer.anchoredPosition = leftPosRect.anchoredPosition;
            isOnLeft = false;
        }
    }

    /// <summary>
    /// All three drag phases do the same thing: move the button to the pointer and choose the
    /// notification side again.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        transform.position = eventData.position;
        RepositionNotification(eventData.position.x);
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = eventData.position;
        RepositionNotification(eventData.position.x);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        transform.position = eventData.position;
        RepositionNotification(eventData.position.x);
    }

    /// <summary>
    /// Leftover notifications are destroyed directly, without the shrink animation, and the list is
    /// emptied.
    /// </summary>
    private void DestroyPreviousHistory()
    {
        for (int i = 0; i < shownContent.Count; i++)
        {
            Destroy(shownContent[i].gameObject);
        }

        shownContent.Clear();
    }
}
