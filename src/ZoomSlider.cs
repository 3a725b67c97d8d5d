/*
 * Links a Slider on the same object to the scene's CameraZoom: while enabled, each slider change
 * is passed to Zoom. On disable, the listener is removed first, so setting the slider back to
 * defaultPosZ is not forwarded, and then the zoom is reset.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZoomSlider : MonoBehaviour
{
    private CameraZoom cameraZoom;
    private Slider slider;

    void Awake()
    {
        cameraZoom = FindObjectOfType<CameraZoom>();
        slider = GetComponent<Slider>();
    }

    void OnEnable()
    {
        if (slider != null)
        {
            slider.onValueChanged.AddListener(ChangeCameraZoom);
        }
    }

    public void ChangeCameraZoom(float z)
    {
        if (cameraZoom != null)
        {
            cameraZoom.Zoom(z);
        }
    }

    void OnDisable()
    {
        if (slider != null)
        {
            slider.onValueChanged.RemoveListener(ChangeCameraZoom);
        }

        if (cameraZoom != null)
        {
            slider.value = cameraZoom.defaultPosZ;
            cameraZoom.ResetZoom();
        }
    }
}
