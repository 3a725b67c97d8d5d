/*
 * Samples a vehicle's speed once a second, starting one second after Start, and tracks its top and
 * average values. The EVP controller's speed is converted to km/h and scaled by the game's speed
 * markup. The average is a running mean that begins at the first reading above 1.
 */
using UnityEngine;

public class BusSpeedAnalyzer : MonoBehaviour
{

    EVP.VehicleController vController;
    bool started = false;
    float averageSpeed = 0;
    float maxSpeed = 0;
    int counter = 1;

    public float AverageSpeed
    {
        get
        {
            return averageSpeed;
        }
    }

    public float MaxSpeed
    {
        get
        {
            return maxSpeed;
        }
    }

    // Use this for initialization
    void Start()
    {
        vController = GetComponent<EVP.VehicleController>();
        InvokeRepeating("AnalyzeSpeed", 1, 1);
        Debug.Log("Drive to begin average speed calculation.");
    }

    // Update is called once per frame
    void Update()
    {

    }

    void AnalyzeSpeed()
    {
        float currentSpeed = vController.speed;
        if (GameController.Instance != null)
        {
            // 3.6 converts m/s to km/h; 1.3 is the markup used when no GameController exists.
            currentSpeed = currentSpeed * 3.6f * GameController.Instance.speedMarkup;
        }else
        {
            currentSpeed = currentSpeed * 3.6f * 1.3f;
        }

        //MAX
        if (currentSpeed > maxSpeed)
        {
            maxSpeed = currentSpeed;
        }

        //AVG
        if (currentSpeed <= 1)
        {
            // After the average has started, readings of 1 or less still count, as zero; the
            // maximum is updated before this step.
            currentSpeed = 0;
        }
        else
        {
            started = true;
        }
        if (!started)
        {
            return;
        }
        // Example: average 0 and counter 1 with a reading of 40 give 40, and counter becomes 2; a
        // next reading of 20 gives (40 + 20) / 2 = 30.
        averageSpeed = ((averageSpeed * (counter - 1)) + currentSpeed) / counter;
        counter++;
    }
}
