// Stand-in for iTS traffic's TSSimpleCar (with the game's forced-throttle additions): holds the limits, speed and flags; no driving.
using UnityEngine;

public class TSSimpleCar : MonoBehaviour
{
    public float maxSpeed;
    public float maxAcceleration;
    public float currentSpeed;
    public bool engineAudioEnabled = true;
    public bool isForcedThrottle;
    public float forcedThrottle;
}
