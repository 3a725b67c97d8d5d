/*
 * While enabled, marks the game as loading and pauses all audio. On disable it clears every
 * listener on the sibling UILoadingStreamer's onDone event and resumes audio.
 */
using BusSimulator.Core;
using BusSimulator.Modules;
using BusSimulator;
using BusSimulator.BackendController;
using UnityEngine;
using UnityEngine.Events;

public class BUSSIDLoadingStreamer : MonoBehaviour
{
    private UnityEvent _onDone;
    // Use this for initialization
    void OnEnable()
    {
        GameController.Instance.GameState = GameState.ON_LOADING;

        // Cached so that RemoveLoadingListener and OnDisable can clear the listeners later.
        _onDone = gameObject.GetComponent<UILoadingStreamer>().onDone;

        AudioListener.pause = true;
    }
    int adsToShow = 0;

    public void RemoveLoadingListener()
    {
        if (_onDone != null)
            _onDone.RemoveAllListeners();
    }

    void OnDisable()
    {
        _onDone.RemoveAllListeners();

        AudioListener.pause = false;        
    }
}
