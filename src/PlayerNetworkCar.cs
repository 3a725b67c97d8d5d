/*
 * Keeps the car's rigidbody paused while the multiplayer connection is down. Update compares the
 * connection state with the last one seen and calls OnConnectionStateChanged on each change. While
 * disconnected, it also forces the pause on every frame. On reconnect, the pause value from before
 * the drop is restored.
 */
using UnityEngine;
using BusSimulator.CustomEVP;

public class PlayerNetworkCar : MonoBehaviour
{
    BUSSIDRigidbodyPause m_rigidBodyPause;
    bool lastPauseState;
    bool lastConnectedState;
    void Awake()
    {
        m_rigidBodyPause = GetComponent<BUSSIDRigidbodyPause>();
        lastPauseState = m_rigidBodyPause.pause;
        lastConnectedState = BOMultiplayerAuth.Instance.IsConnected;
    }
    void Start()
    {
    }

	// Update is called once per frame
    void Update()
    {
        if (BOMultiplayerAuth.Instance.IsConnected != lastConnectedState)
        {
            lastConnectedState = BOMultiplayerAuth.Instance.IsConnected;
            OnConnectionStateChanged(lastConnectedState);
        }
        
        if (!BOMultiplayerAuth.Instance.IsConnected)
        {
            m_rigidBodyPause.pause = true;
            return;
        }
    }

    void OnConnectionStateChanged(bool isCurrentConnected)
    {
        if (isCurrentConnected)
        {
            m_rigidBodyPause.pause = lastPauseState;
            return;
        }
        else
        {
            // The pause value is saved before it is forced on, so a car that was running before
            // the drop runs again afterwards.
            lastPauseState = m_rigidBodyPause.pause;
            m_rigidBodyPause.pause = true;
        }
    }

}
