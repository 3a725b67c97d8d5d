/*
 * Each frame, turns this object to match the camera's orientation, using the main camera when none
 * is assigned.
 */
using UnityEngine;

public class CameraFacingBillboard: MonoBehaviour {
    public Camera m_Camera;

    void Start() {
        if (m_Camera == null) {
            m_Camera = Camera.main;
        }
    }

    void Update() {
        transform.LookAt (transform.position +m_Camera.transform.rotation * Vector3.forward, m_Camera.transform.rotation * Vector3.up);
    }
}
