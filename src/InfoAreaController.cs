/*
 * Slides a notification panel in and out in response to UI events. ShowNotification sets the text,
 * tweens targetRect to endPos and rebuilds the action button. HideNotification tweens the panel
 * back to startPos. Both kill any running tween first so that two moves never compete. The tweens
 * ignore time scale, so they still play while the game is paused.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class InfoAreaController : MonoBehaviour
{
    [SerializeField]
    RectTransform targetRect;

    [SerializeField]
    RectTransform startPos,endPos;

    [SerializeField]
    Button actionButton;

    [SerializeField]
    Text InfoText;
    
    private Tween tween;

    void Start()
    {
        EventManager.AddListener<UIEvent.ShowNotification>(OnShowNotification);
        EventManager.AddListener<UIEvent.HideNotification>(OnHideNotification);
    }

    void OnDestroy()
    {
        EventManager.RemoveListener<UIEvent.ShowNotification>(OnShowNotification);
        EventManager.RemoveListener<UIEvent.HideNotification>(OnHideNotification);
    }

    void OnShowNotification(UIEvent.ShowNotification eve)
    {
        InfoText.text = eve.InfoText;

        if(tween!=null && tween.IsActive())
            tween.Kill();
        tween = targetRect.DOMove(endPos.position, 0.3f).SetEase(Ease.OutQuart).SetUpdate(true);

        // Cleared on every show so that an earlier notification's action cannot fire from this
        // one.
        actionButton.onClick.RemoveAllListeners();
        if (eve.OnAction != null)
        {
            var actionText = actionButton.GetComponentInChildren<Text>();
            if (actionText != null)
            {
                // A null or empty action text falls back to "OK".
                if (eve.ActionText != null && eve.ActionText != string.Empty)
                {
                    actionText.text =eve.ActionText;
                }
                else
                {
                    actionText.text = "OK";
                }
            }
            actionButton.gameObject.SetActive(true);
            actionButton.onClick.AddListener(delegate {
                eve.OnAction.Invoke();
            });
        }
        else
        {
            // With no action, the button is hidden and has no listeners left.
            actionButton.gameObject.SetActive(false);
        }
    }

    void OnHideNotification(UIEvent.HideNotification eve)
    {
        if(tween!=null && tween.IsActive())
            tween.Kill();
        tween = targetRect.DOMove(startPos.position, 0.3f).SetEase(Ease.InQuart).SetUpdate(true);
    }
}
