/*
 * Adjusts the spawner's car amount during play once StartAutomation hands it a spawner. It acts
 * every frequency seconds of the current density. In Auto it steps the amount by trafficIncrement
 * according to the smoothed frame rate. For a fixed density it moves the amount toward that
 * density's city or county cap. Increases stop at the cap and decreases stop at trafficOnStart.
 */
using BusSimulator.Modules;
using UnityEngine;

public class TrafficAutomater : MonoBehaviour
{
	[Header("Automater Settings")]
	public double maxFrameRate;
	public double minFrameRate;
	public int switchThreshold;
	public int trafficOnStart;
	public int trafficIncrement;

	[Header("Traffic Density")]
	public DensityType auto;
	public DensityType low;
	public DensityType medium;
	public DensityType high;

	public TrafficController.Density density { get; set; }

	private float t;
	private int upCounter;
	private int downCounter;
	private int maxAllowed;

	/// <summary>
	/// Starts empty so that GetDensity can spot a call made before Awake; it is indexed by the
	/// Density value.
	/// </summary>
	private DensityType[] densities = new DensityType[0];
	private TrafficController.Density _prevDensity;
	private bool _isStart = false;
	private TSTrafficSpawner _trafficSpawner;

	public void StartAutomation(TSTrafficSpawner spawner)
    {
        _isStart = true;
        _trafficSpawner = spawner;
		_prevDensity = TrafficController.Density.Auto;
	}

	public void StopAutomation()
    {
        _isStart = false;
    }

	void Awake()
	{
		SetupDensities();
	}

	private void SetupDensities()
	{
		densities = new DensityType[]
		{
			auto,
			low,
			medium,
			high
		};
	}

	void Update()
    {
        if (_isStart && GameController.Instance.GameState == GameState.ON_GOING)
        {
			t += Time.deltaTime;

			// t is not reset until a change is made, so after the first interval the checks below
			// run on every frame.
			if (t < densities[(int)density].frequency)
			{
				return;
			}

			if (density == TrafficController.Density.Auto)
			{
				// A smoothed delta of 0.01 s means 100 fps. A change needs more than
				// switchThreshold qualifying checks, so with a threshold of 3 the fourth one acts.
				if (1 / Time.smoothDeltaTime > maxFrameRate)
				{
					upCounter++;

					if (upCounter > switchThreshold)
					{
						IncreaseTraffic();

                        upCounter = 0;
                        t = 0;
                    }
				}
				else if (1 / Time.smoothDeltaTime < minFrameRate)
				{
					downCounter++;

					if (downCounter > switchThreshold)
					{
						DecreaseTraffic();

                        downCounter = 0;
                        t = 0;
                    }
				}
				else
				{
					upCounter = 0; downCounter = 0;

					t = densities[(int)density].frequency;
				}

				_prevDensity = density;
			}
			else
			{
				// The cap follows the zone the player is in now, city or county.
				if (GameController.Instance.isPlayerInCounty)
				{
					maxAllowed = densities[(int)density].maxCountyTraffic;
				}
				else
				{
					maxAllowed = densities[(int)density].maxCityTraffic;
				}

				if (density != _prevDensity)
				{
					// Lowering the density snaps the amount straight to the new cap, while raising
					// it climbs one increment per interval.
					if (density < _prevDensity)
					{
						_trafficSpawner.amount = maxAllowed;
					}

					_prevDensity = density;
				}

				if (_trafficSpawner.amount < maxAllowed)
				{
					IncreaseTraffic();

					t = 0;
				}
				else if (_trafficSpawner.amount > maxAllowed)
				{
					_trafficSpawner.amount = maxAllowed;

					t = 0;
				}
			}
		}
	}

	void IncreaseTraffic()
    {
		if (_trafficSpawner != null)
		{
			if (GameController.Instance.isPlayerInCounty)
			{
				maxAllowed = densities[(int)density].maxCountyTraffic;
			}
			else
			{
				maxAllowed = densities[(int)density].maxCityTraffic;
			}

			// Example: an amount of 18 with an increment of 5 and a cap of 20 becomes 20, not 23.
			if (_trafficSpawner.amount + trafficIncrement <= maxAllowed)
			{
				_trafficSpawner.amount = _trafficSpawner.amount + trafficIncrement;
			}
			else
			{
                _trafficSpawner.amount = maxAllowed;
            }
        }
    }

    void DecreaseTraffic()
    {
		if (_trafficSpawner != null)
		{
			// Example: with trafficOnStart 5 and an increment of 5, an amount of 12 drops to 7 and
			// then to 5.
			if (_trafficSpawner.amount - trafficIncrement >= trafficOnStart)
			{
				_trafficSpawner.amount = _trafficSpawner.amount - trafficIncrement;
			}
			else
			{
				_trafficSpawner.amount = trafficOnStart;
			}
		}
	}

	public DensityType GetDensity()
	{
		// An index outside the array, as with the empty array before Awake, rebuilds the array and
		// returns the Auto entry.
		if ((int)density < densities.Length)
		{
			return densities[(int)density];
		}

		SetupDensities();

		return densities[(int)TrafficController.Density.Auto];
	}
}
