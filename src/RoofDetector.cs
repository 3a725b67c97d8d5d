/*
 * Tracks whether the vehicle is under a roof. Each physics step casts a ray up from the windshield
 * against roofLayer and raises RoofAroundWindshield only when the result flips. Triggers on the
 * Roof layer raise RoofAroundBody on enter and exit. LateUpdate keeps only the parent's yaw on
 * this object, so the trigger stays level.
 */
using UnityEngine;
using UnityEngine.Events;

public class RoofDetector : MonoBehaviour
{
    public Transform windshield;
    public float raycastDistance = 10f;
    public LayerMask roofLayer;

    Collider _topCollider;

    bool _isHit;
    bool _prevIsHit;
    bool _windshieldBelowRoof;

    void Start() => _topCollider = gameObject.GetComponent<BoxCollider>();

    void LateUpdate() => LockObjectRotation();

    void FixedUpdate()
    {
        _isHit = DetectWindshieldPosition();

        // Fires once per change, e.g. false to true, not on every step.
        if(_prevIsHit != _isHit)
        {
            EventManager.TriggerEvent(new GameplayEvent.RoofAroundWindshield(_isHit));
            _prevIsHit = _isHit;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Roof"))
        {
            EventManager.TriggerEvent(new GameplayEvent.RoofAroundBody(other.gameObject.transform, true));
            Debug.Log("trigger rain roof enter");
        }
    }
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Roof"))
        {
            EventManager.TriggerEvent(new GameplayEvent.RoofAroundBody(other.gameObject.transform, false));
            Debug.Log("trigger rain roof exit");
        }   
    }

    bool DetectWindshieldPosition()
    {
        
            return Physics.Raycast(windshield.position, Vector3.up, raycastDistance, roofLayer);

        
    }

    void LockObjectRotation()
    {
        // Pitch and roll are zeroed each frame, so the parent's tilt does not tilt the roof
        // trigger.
        transform.rotation = Quaternion.Euler(0f, transform.parent.eulerAngles.y, 0f);
    }
}
