/*
 * Turns this object about its vertical axis to face the player bus's right rear camera, once that
 * camera has been fetched from the bus and cached.
 */
using UnityEngine;
using BusSimulator.CustomEVP;

public class TeloletKidRotation : MonoBehaviour
{
    Camera m_Camera;

    private void Update()
    {
        if (m_Camera == null)
        {
            if (GameController.Instance.playerBus != null)
            {
                m_Camera = GameController.Instance.playerBus.GetComponent<BUSSIDVehicleVisualEffects>().rearCameraRight;
            }
        }
        else
        {
            // The target keeps this object's own height, so LookAt only changes yaw.
            Vector3 targetPosition = new Vector3(m_Camera.gameObject.transform.position.x, transform.position.y, m_Camera.gameObject.transform.position.z);
            transform.LookAt(2 * targetPosition - transform.position);
        }
    }
}
