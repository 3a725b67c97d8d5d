/*
 * Shows the HUD's floating ad unit while this collider overlaps an ad billboard, and hides it
 * after a configured delay once the overlap ends. Entering a billboard whose GreedyObject is
 * active cancels any pending hide. Leaving one starts a new delayed hide, replacing any that is
 * still running.
 */
using UnityEngine;
using BusSimulator;
using BusSimulator.UI;

public class GreedyNativeTrigger : MonoBehaviour
{
    GameController _gc;
    /// <summary>
    /// Holds the pending delayed hide so that a later enter or exit can stop it before it runs.
    /// </summary>
    Coroutine _hideCoroutine;
    GreedyObject adsObjAround;

    void Start()
    {
        _gc = GameController.Instance;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.transform.parent != null)
        {
            GameObject gObj = other.transform.parent.gameObject;
            // A billboard is recognised by the tag on the collider's parent, and its GreedyObject
            // is read from that same parent.
            if (gObj.tag == "AdsModel")
            {
                Debug.Log("greedy - enter ads model");
                adsObjAround = gObj.GetComponent<GreedyObject>();
                Debug.Log("triggered ads display: " + gObj.GetComponent<GreedyObject>().display);
                Debug.Log("triggered ads active: " + adsObjAround.active);

                if (adsObjAround.active)
                {
                    _gc.uiController.CarInput.isAdsClose = true;
                    if (_hideCoroutine != null)
                    {
                        StopCoroutine(_hideCoroutine);
                        _hideCoroutine = null;
                    }
                    _gc.uiController.CarInput.EnableHUDFloatUnit(true);
                }
            }
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if(other.transform.parent!=null)
        { 
            if (other.transform.parent.tag == "AdsModel")
            {
                Debug.Log("greedy - exit ads model");
                _gc.uiController.CarInput.isAdsClose = false;
                if (_hideCoroutine != null)
                {
                    StopCoroutine(_hideCoroutine);
                }
                _hideCoroutine = StartCoroutine(_gc.uiController.CarInput.WaitHideFloat(_gc.database.adSetting.greedygame.triggerDelay));
            }
        }
    }
}
