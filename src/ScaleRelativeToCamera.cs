/*
 * Rescales the object every frame in proportion to its depth along the camera's view, which keeps
 * its on-screen size roughly constant.
 */
using UnityEngine;

public class ScaleRelativeToCamera : MonoBehaviour
{
    public Camera cam;
    Vector3 initialScale;

    public float objectScale = 1;

    void Start()
    { 
        initialScale = transform.localScale;

        if(cam == null)
        {
            cam = Camera.main;
        }
    }

    void Update()
    {
        SetRelativeScale();
    }

    void SetRelativeScale()
    {
        Plane plane = new Plane();
        plane.SetNormalAndPosition(cam.transform.forward, cam.transform.position);

        // Signed distance along the camera's forward direction. Scale 1 at depth 10 with
        // objectScale 0.05 gives 0.5; behind the camera the distance turns negative.
        float distance = plane.GetDistanceToPoint(transform.position);
        transform.localScale = initialScale * distance * objectScale;
    }
}
