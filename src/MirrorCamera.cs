using UnityEngine;

/// <summary>
/// Rear-view mirror camera. The two mirrors take turns, so each renders every other frame: the
/// left one (num 0) on even frames, the right one (num 1) on odd frames.
/// </summary>
public class MirrorCamera : MonoBehaviour
{
    public int num;

    private Camera _camera;

    void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    void Update()
    {
        if (_camera != null)
        {
            _camera.enabled = Time.frameCount % 2 == num;
        }
    }
}
