/*
 * Shows a message, then hides itself after lifeTime seconds of real time, so a paused timeScale
 * does not delay hiding; disabling the object stops the pending hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupText : MonoBehaviour
{
    [SerializeField]
    public Text displayText;

    private Coroutine coroutine;

    public void Show(string msg, float lifeTime)
    {
        this.displayText.text = msg;
        this.gameObject.SetActive(true);
        this.coroutine = StartCoroutine(Hide(lifeTime));
    }

    IEnumerator Hide(float lifeTime)
    {
        yield return new WaitForSecondsRealtime(lifeTime);
        this.gameObject.SetActive(false);
    }
    private void OnDisable()
    {
        if (this.coroutine != null)
        {
            StopCoroutine(this.coroutine);
        }
    }
}
