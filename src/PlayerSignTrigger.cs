/*
 * Forwards Unity trigger events for traffic cars to optional listener delegates. Each callback
 * looks for a BUSSIDTrafficCar on the touching collider or its parents. When one is found, it
 * invokes the matching enter, stay or exit delegate if a listener is assigned.
 */
using UnityEngine;

public class PlayerSignTrigger : MonoBehaviour
{
    private float minDegree;
    private float maxDegree;
    public _OnCarTriggerred OnCarTriggerEnter;
    public _OnCarTriggerred OnCarTriggerStay;
    public _OnCarTriggerred OnCarTriggerExit;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnTriggerEnter(Collider other)
    {
        // Colliders with no traffic car above them are ignored, so other objects never reach the
        // listeners.
        BUSSIDTrafficCar car = other.GetComponentInParent<BUSSIDTrafficCar>();
        if (car != null)
        {
            if (OnCarTriggerEnter != null)
            {
                OnCarTriggerEnter(car);
            }
        }
    }

    public void OnTriggerStay(Collider other)
    {
        BUSSIDTrafficCar car = other.GetComponentInParent<BUSSIDTrafficCar>();
        if (car != null)
        {
            if (OnCarTriggerStay != null)
            {
                OnCarTriggerStay(car);
            }
        }
    }

    public void OnTriggerExit(Collider other)
    {
        BUSSIDTrafficCar car = other.GetComponentInParent<BUSSIDTrafficCar>();
        if (car != null)
        {
            if (OnCarTriggerExit != null)
            {
                OnCarTriggerExit(car);
            }
        }
    }

    /// <summary>
    /// Listener signature shared by all three events; it receives the car that was found.
    /// </summary>
    public delegate void _OnCarTriggerred(BUSSIDTrafficCar car);
}
