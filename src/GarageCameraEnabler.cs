/*
 * Hides the garage camera while the interior tab is open and shows it when that tab closes,
 * listening for the event from Awake until OnDestroy.
 */
using UnityEngine;

public class GarageCameraEnabler : MonoBehaviour
{
    public GameObject garageCamera;

    public GarageCameraEnabler()
    {
    }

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
        garageCamera.SetActive(!e.isOpen);
    }
}
