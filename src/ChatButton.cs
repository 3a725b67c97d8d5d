/*
 * Expands a chat button to a preview size to show a line of text, holds it, then shrinks it back,
 * using DOTween size tweens run from one coroutine. ChatActionButton is the base that
 * ChatController uses: it carries a click event and a quick-reply callback and takes ShowText
 * calls.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class ChatActionButton : MonoBehaviour
{
    public Button.ButtonClickedEvent historyOnClick;

    public UnityEngine.Events.UnityAction<string> quickReplyOnEndEdit;

    public abstract void ShowText(string text);
}

public class ChatButton : ChatActionButton
{
    [SerializeField] private TextMeshProUGUI ChatPeekText;

    [Header("Animation")]
    public RectTransform OpenSize;

    public RectTransform CloseSize;

    public float OpenDuration = 0.3f;

    public float OpenIdleDuration = 1f;

    public float CloseDuration= 0.3f;

    public Ease OpenEase;

    public Ease CloseEase;

    Coroutine ShowTextRoutine;

    RectTransform buttonRect;

    Button button;

    void Start()
    {
        Init();

        // Replaces the Button's own click event object, so listeners on historyOnClick fire when
        // the button is clicked.
        button.onClick = historyOnClick;
    }

    public override void ShowText(string text)
    {
        // Coroutines cannot start on an inactive GameObject, so text sent while the button is
        // hidden is dropped.
        if (gameObject.activeInHierarchy == true)
        {
            ChatPeekText.text = text;

            // A new call restarts the open, hold and close sequence from the current size.
            if (ShowTextRoutine != null)
                StopCoroutine(ShowTextRoutine);

            ShowTextRoutine = StartCoroutine(IEShowText());
        }
    }

    IEnumerator IEShowText()
    {
        var openTween = buttonRect.DOSizeDelta(OpenSize.sizeDelta, OpenDuration).SetEase(OpenEase);
        yield return openTween.WaitForCompletion();

        yield return new WaitForSeconds(OpenIdleDuration);

        var closeTween = buttonRect.DOSizeDelta(CloseSize.sizeDelta, CloseDuration).SetEase(CloseEase);
        yield return closeTween.WaitForCompletion();
    }

    private void OnEnable()
    {
        // OnEnable runs before Start, so the cached components are fetched here too, and each
        // enable starts from the closed size.
        Init();
        buttonRect.sizeDelta = CloseSize.sizeDelta;
    }

    private void Init()
    {
        if (buttonRect == null)
            buttonRect = GetComponent<RectTransform>();

        if (button == null)
            button = GetComponent<Button>();
    }
}
