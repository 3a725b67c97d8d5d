/*
 * Shows or hides the interior camera object whenever an interior-tab event reports the tab opened
 * or closed, listening from Awake until destruction.
 */
using UnityEngine;

public class InteriorCameraEnabler : MonoBehaviour
{
    public GameObject interiorCamera;

    private void Awake()
    {
        EventManager.AddListener<UIEvent.OnInteriorTabOpened>(EnableGameObject);
    }

    private void OnDestroy()
    {
        EventManager.RemoveListener<UIEvent.OnInteriorTabOpened>(EnableGameObject);
    }

    private void EnableGameObject(UIEvent.OnInteriorTabOpened e)
    {
        interiorCamera.SetActive(e.isOpen);
    }
}
