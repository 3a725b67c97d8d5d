/*
 * Turns touches into pin taps. For each touch that began this frame, it casts a ray from the
 * camera through the touch point against layerMask. It calls OnInteracted on an IInteractable
 * found on the first collider hit.
 */
using UnityEngine;
using ControlFreak2;

public class PinObjectRaycaster : MonoBehaviour
{
    public LayerMask layerMask;

    public Camera cam;

    RaycastHit hit;

    void Awake()
    {
        if(cam == null)
        {
            cam = GetComponent<Camera>();
        }
    }

    void Update()
    {
        for(int i = 0; i < CF2Input.touchCount; i++)
        {
            var touch = CF2Input.GetTouch(i);
            
            if(touch.phase == TouchPhase.Began)
            {
                Ray screenRay = cam.ScreenPointToRay(touch.position);

                // Hidden pins disable their BoxCollider, so rays pass through them to whatever
                // lies behind.
                if (Physics.Raycast(screenRay, out hit, Mathf.Infinity, layerMask))
                {
                    var interactable = hit.collider.GetComponent<IInteractable>();
                    if(interactable != null)
                    {
                        interactable.OnInteracted();
                    }
                }
            }
        }
    }
}
