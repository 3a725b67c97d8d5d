using UnityEngine;

/// <summary>
/// Zooms a camera by moving it along its local z axis, e.g. from a slider.
/// </summary>
public class CameraZoom : MonoBehaviour
{
    /// <summary>
    /// The local z the camera starts at and returns to on ResetZoom.
    /// </summary>
    [HideInInspector] public float defaultPosZ;

    void Awake()
    {
        defaultPosZ = transform.localPosition.z;
    }

    public void Zoom(float z)
    {
        Vector3 position = transform.localPosition;
        position.z = z;
        transform.localPosition = position;
    }

    public void ResetZoom()
    {
        Zoom(defaultPosZ);
    }
}
