/*
 * Scales the Horizontal input axis for the touch steering wheel. ApplySteerChanges turns a
 * sensitivity setting into a base scale and a per-step increment. While in analog mode, Update
 * moves the scale further from that base the more the wheel is turned. The wheel's return time
 * follows the bus's simulated engine RPM when the audio component was found.
 */
using ControlFreak2;
using UnityEngine;

public class SteeringController : MonoBehaviour
{
    [Header("Steering Wheel")]
    public TouchSteeringWheel touchSteeringWheel;
    public float defaultMaxTurnAngle;
    public float defaultMaxReturnTime;
    private BusSimulator.CustomEVP.BUSSIDVehicleAudio _busAudio;
	private InputRig.AxisConfig _horizontalConfig;
    private float _playerScale;
    private float _actualScale;
    private float _scaleStep;
    private BusSimulator.Core.Steer _selectedSteer;

    void Awake()
    {
        if(GameController.Instance.playerBus != null)
        {
            _busAudio = GameController.Instance.playerBus.GetComponent<BusSimulator.CustomEVP.BUSSIDVehicleAudio>();
        }
        else
        {
            Debug.LogError("Player bus is null");
        }
		_horizontalConfig = CF2Input.activeRig.GetAxisConfig("Horizontal");
    }

    void Start()
    {
        touchSteeringWheel.maxTurnAngle = defaultMaxTurnAngle;
        touchSteeringWheel.limitTurnSpeed = true;
    }

    public void ApplySteerChanges(float steerSensitivity, string steerID)
    {
        // Sensitivity 50 gives scale 1, and each point moves it by 0.014, so 100 gives 1.7 and 0
        // gives 0.3.
        _playerScale = 1 + (steerSensitivity - 50) * 0.014f;
        _horizontalConfig.scale = _playerScale;
        // Above 1 the step is negative, dividing by 12 (1.7 gives about -0.058). Below 1 it is
        // positive, dividing by 7 (0.3 gives 0.1).
        if (1 - _playerScale < 0)
        {
            _scaleStep = (1 - _playerScale) / 12;
        }
        else
        {
            _scaleStep = (1 - _playerScale) / 7;
        }
        _selectedSteer = Database.GetSteer(steerID);
    }

    void Update()
    {
        if (touchSteeringWheel != null && _selectedSteer.mode == BusSimulator.Core.SteerMode.Analog)
        {
            if(_busAudio != null)
            {
                // Higher RPM shortens the return time, for example 2000 RPM gives 0.5.
                touchSteeringWheel.maxReturnTime = 1000f / _busAudio.simulatedEngineRpm;
            }
            else
            {
                touchSteeringWheel.maxReturnTime = defaultMaxReturnTime / 1000;
            }
            // For a wheel value of ±1 the scale moves by ten steps: 1.7 becomes about 1.12, and
            // 0.3 becomes 1.3.
            _actualScale = _playerScale + Mathf.Abs(touchSteeringWheel.GetValue()) * 10 * _scaleStep;
            _horizontalConfig.scale = _actualScale;
        }
        else
        {
			_horizontalConfig.scale = 1f;
        }

    }
}
