using BusSimulator.CustomEVP;
using UnityEngine;

public class iTSSceneTester : MonoBehaviour
{

	// Use this for initialization
	void Start ()
    {
    }
	
	// Update is called once per frame
	void Update ()
    {
		// The inspector toggle acts as a one-shot button: it resets to false after sending one
		// throttle event with throttleAmount.
		if(testCarThrottle)
        {
            testCarThrottle = false;
            EventManager.TriggerEvent(new GameplayEvent.CarForceThrottle(throttleAmount));
        }
	}

    public bool testCarThrottle;
    public float throttleAmount = 1000f;
}
