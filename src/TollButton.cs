/*
 * Raises OnClicked when a new touch's ray from the main camera hits this object's collider within
 * 100 units on the given layers.
 */
using UnityEngine;

public class TollButton : MonoBehaviour
{
    public delegate void _OnClicked();

	public LayerMask layerMask;
	public _OnClicked OnClicked;

    /// <summary>
    /// Kept as a field so OnDrawGizmos can mark the last hit point.
    /// </summary>
    RaycastHit hit = new RaycastHit();

    void Start ()
    {
    }

	void Update ()
    {
        int maxTouch = ControlFreak2.CF2Input.touchCount;
        // Each began touch is tested separately, so two simultaneous taps fire OnClicked twice.
        for (int i = 0; i < maxTouch; i++)
        {
            ControlFreak2.InputRig.Touch t = ControlFreak2.CF2Input.GetTouch(i);

            if (t.phase == TouchPhase.Began)
            {
                Ray ray;
                ray = Camera.main.ScreenPointToRay(t.position);
                if (Physics.Raycast(ray, out hit, 100, layerMask))
                {
                    // Only a hit on this exact object counts, not on a child collider.
                    if (hit.transform.gameObject == gameObject)
                    {
                        if (OnClicked != null)
                            OnClicked();
                    }
                }
            } 
        }
    }

    void OnDrawGizmos()
    {
        if (hit.transform != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(hit.point, 0.2f);
        }
    }
}
