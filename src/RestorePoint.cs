/*
 * Remembers a position and rotation by copying them from a given transform onto its own
 * GameObject, which starts at the origin; Get returns that transform.
 */
using UnityEngine;

public class RestorePoint
{
    Transform transform;
    public RestorePoint()
    {
        transform = new GameObject().transform;
        transform.position = Vector3.zero;
        transform.eulerAngles = Vector3.zero;
    }

    public void Set(Transform player)
    {
        transform.position = player.position;
        transform.eulerAngles = player.eulerAngles;
    }

    public Transform Get()
    {
        return transform;
    }

}
