using UnityEngine;

/// <summary>
/// Sits on the collider child of a traffic car, so whatever touches the body (a toll gate, the
/// player) can reach the car.
/// </summary>
public class AIBody : MonoBehaviour
{
    BUSSIDTrafficCar _traffic;

    public void SetParent(BUSSIDTrafficCar traffic)
    {
        _traffic = traffic;
    }

    public BUSSIDTrafficCar GetTraffic()
    {
        return _traffic;
    }
}
