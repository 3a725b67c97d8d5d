/*
 * Handles one floating notification line that slides in, waits, shrinks to zero height and then
 * destroys itself, reporting through OnContentDestroy. Init starts a timed self-destroy.
 * DestroySelf cancels that timer and starts the shrink at once, and isDestroying keeps DestroySelf
 * from starting a second shrink.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FloatingContent : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI TextContent;
    
    public RectTransform Container;
    private RectTransform rectTransform;
    private float timeToDestroy;

    public _OnContentDestroy OnContentDestroy;
    public delegate void _OnContentDestroy(FloatingContent floatingContent);

    private Coroutine SelfDestroyRoutine;

    private bool isDestroying;
    
    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// The container first shifts by xOffset, then the sequence jumps it a further xOffset and
    /// tweens it to x=0 over 0.3 seconds. For example, with offset 10 from x=0 it moves to 10,
    /// jumps to 20 and slides back to 0.
    /// </summary>
    public void AnimateContainer(float xOffset)
    {
        Container.anchoredPosition = new Vector2(Container.anchoredPosition.x + xOffset,
            Container.anchoredPosition.y);

        Sequence seq = DOTween.Sequence();
        seq.Append(Container.DOAnchorPosX(Container.anchoredPosition.x + xOffset, 0));
        seq.Append(Container.DOAnchorPosX(0, 0.3f));
    }

    public void SetContent(string content)
    {
        TextContent.text = content;
    }

    public void Start()
    {

    }

    public void Init(float timetoDestroy)
    {
        this.timeToDestroy = timetoDestroy;
        SelfDestroyRoutine = StartCoroutine(IESelfDestroy());
    }

    /// <summary>
    /// Waits timeToDestroy seconds, then runs the same shrink-and-destroy routine that DestroySelf
    /// uses.
    /// </summary>
    IEnumerator IESelfDestroy()
    {
        yield return new WaitForSeconds(timeToDestroy);
        yield return StartCoroutine(IEDestroySelf());
    }

    public void DestroySelf()
    {
        // This only guards DestroySelf; the timed path sets isDestroying itself when its shrink
        // begins.
        if (!isDestroying)
        {
            if (SelfDestroyRoutine != null)
                StopCoroutine(SelfDestroyRoutine);
            StartCoroutine(IEDestroySelf());
        }
    }

    IEnumerator IEDestroySelf()
    {
        isDestroying = true;
        // After one frame, the height tweens to 0 over 0.5 seconds while the width is kept.
        yield return null;
        Tween scaleDownAnim = rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x,0),0.5f).SetEase(Ease.OutQuart);;
        yield return scaleDownAnim.WaitForCompletion();
        
        // Destroy only runs if the object is still active in the hierarchy.
        if(gameObject.activeInHierarchy)
            Destroy(gameObject);
    }

    /// <summary>
    /// This fires on any destruction, including the direct Destroy in FloatingChatButton, so the
    /// owner's list stays in step.
    /// </summary>
    void OnDestroy()
    {
        if (OnContentDestroy != null)
            OnContentDestroy(this);
    }
}
