// Stand-in for World Streamer's UILoadingStreamer: holds the onDone event that fires when streaming is done (raised only by its caller).
using UnityEngine;
using UnityEngine.Events;

public class UILoadingStreamer : MonoBehaviour
{
    public UnityEvent onDone = new UnityEvent();
}
