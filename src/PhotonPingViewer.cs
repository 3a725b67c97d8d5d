/*
 * Shows the Photon round-trip time as "ping:N ms" while connected and ready, rewriting the label
 * only when the value changes, and blanks it otherwise.
 */
using TMPro;
using UnityEngine;

public class PhotonPingViewer : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI PingText;

    private int lastPing = 0;

    private int currentPing;

    void Start()
    {
        
    }

    void Update()
    {
        if (PhotonNetwork.connectedAndReady)
        {
            currentPing = PhotonNetwork.networkingPeer.RoundTripTime;

            if(lastPing != currentPing)
            {
                PingText.text = "ping:" + currentPing.ToString() + " ms";
                lastPing = currentPing;
            }
        }
        else
        {
            PingText.text = string.Empty;
        }
    }
}
