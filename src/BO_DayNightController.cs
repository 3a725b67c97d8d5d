/*
 * Keeps time of day, rain and lightning in step across a Photon room. The master client runs its
 * day-night controller and streams ten values from OnPhotonSerializeView. Other clients push the
 * rain and lightning values straight into their components, and in Update either snap their clock
 * to the received one or let it run with the master's cycle settings. Init gives the controller a
 * private settings copy and is retried from Update and from serialization until the controller
 * exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BusSimulator.Modules;

/// <summary>
/// Serializable snapshot of one player's route, gameplay state, track index, pose and bus id.
/// </summary>
[System.Serializable]
public class PlayerPosModel
{
	public string UserId;
	public JsonDatabase.GameplayRoute gameplayRoute;
	public JsonDatabase.GameplayState gameplayState;
	public int trackIndex;
	public Vector3 position;
	public Vector3 rotation;
	public string BusId;
}

public class BODayNightController : Photon.PunBehaviour
{
	/// <summary>
	/// Last values sent by the master or received from it; Update measures the local clock against
	/// currentFullDayDelta and currentCycleTime.
	/// </summary>
	public float currentFullDayDelta;
	public float timeToRain;
	public float timeToChange;
	public float rainDuration;
	public float timeToSpawnLightning;
	public float dayCycleLength;
	public int hoursPerDay;
	public float timeSpeed;
	public float currentCycleTime;
	public BUSSIDRain.State rainState;

	/// <summary>
	/// Drift between the received and the local clock, from the latest Update, shown in the
	/// inspector.
	/// </summary>
	[SerializeField] private float fullDayDeltaDelta;
	[SerializeField] private float currentCycleTimeDelta;

	private DayNightController dayNightController;
	private BUSSIDRain bussidRain;
	private RainGenerator rainGenerator;
	private BUSSIDLightning bussidLightning;

	/// <summary>
	/// Clock values captured in Init, which the master restores if its clock turns NaN.
	/// </summary>
	private float prevFullDayDelta;
	private float prevCurrentCycleTime;
	private float prevTimeSpeed;
	private bool initialized;

	private DayNightSettings copiedSettings; 

    /// <summary>
    /// Set when the NaN recovery starts and never cleared, so the recovery runs at most once per
    /// instance.
    /// </summary>
    private bool nanHandling;
	private bool rainGeneratorInitialized;

	public BODayNightController() { }

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Returns without setting initialized while there is no time-of-day controller, so Update and
	/// OnPhotonSerializeView keep calling it.
	/// </summary>
	public void Init()
	{
		Debug.Log("init BODayNightController");
		if (GameController.Instance.todController == null)
		{
			return;
		}

		dayNightController = GameController.Instance.todController;
		// From here on the controller works only on the copy, which runs at speed 1; the shared
		// settings asset keeps its own speed.
		copiedSettings = new DayNightSettings();
		copiedSettings.Copy(dayNightController.settings);

		dayNightController.settings = copiedSettings;

		dayNightController.settings.timeSpeed = 1.0f;

		bussidRain = dayNightController.rainManager.GetComponent<BUSSIDRain>();
		rainGenerator = dayNightController.rainManager.GetComponent<RainGenerator>();
		bussidLightning = dayNightController.lightningManager;
		// These are captured after the speed was forced to 1 above, so prevTimeSpeed holds 1 and
		// the NaN recovery resets the speed to 1.
		prevFullDayDelta = GameController.Instance.todController.fullDayDelta;
		prevCurrentCycleTime = GameController.Instance.todController.currentCycleTime;
		prevTimeSpeed = GameController.Instance.todController.settings.timeSpeed;
		
		// Non-master clients start their clock at zero and take the master's values in Update once
		// snapshots arrive.
		if (!PhotonNetwork.isMasterClient)
		{
			GameController.Instance.todController.fullDayDelta = 0.0f;
			GameController.Instance.todController.currentCycleTime = 0.0f;
		}
		else
		{
			// The master's clock runs from the start and is the source the other clients follow.
			dayNightController.settings.isUpdating = true;
			dayNightController.settings.runTime = true;
		}

		dayNightController.Initialize();

		initialized = true;
	}

	void Update()
	{
		// This runs every frame, even before the game is ongoing, so a client that becomes master
		// starts running its clock right away.
		if(PhotonNetwork.isMasterClient && GameController.Instance != null && GameController.Instance.todController != null && GameController.Instance.todController.settings != null)
		{
			GameController.Instance.todController.settings.isUpdating = true;
			GameController.Instance.todController.settings.runTime = true;
		}

		if(GameController.Instance.GameState != GameState.ON_GOING)
		{
			return;
		}

		if (GameController.Instance.todController != null && initialized)
		{
			if (!PhotonNetwork.isMasterClient)
			{
                // A NaN local clock is replaced with the last received value, or with zero if that
                // is NaN too, before the drift is measured.
                if (float.IsNaN(GameController.Instance.todController.fullDayDelta))
                {
                    if (float.IsNaN(currentFullDayDelta))
                    {
                        GameController.Instance.todController.fullDayDelta = 0.0f;
                    }
                    else
                    {
                        GameController.Instance.todController.fullDayDelta = currentFullDayDelta;
                    }
                }

				if (float.IsNaN(GameController.Instance.todController.currentCycleTime))
                {
                    if (float.IsNaN(currentCycleTime))
                    {
                        GameController.Instance.todController.currentCycleTime = 0.0f;
                    }
                    else
                    {
                        GameController.Instance.todController.currentCycleTime = currentCycleTime;
                    }
                }

				fullDayDeltaDelta = Mathf.Abs(currentFullDayDelta - GameController.Instance.todController.fullDayDelta);
				currentCycleTimeDelta = Mathf.Abs(currentCycleTime - GameController.Instance.todController.currentCycleTime);
				
				// Large drift snaps the clock and pauses it for this frame, and the next frame
				// sees no drift and resumes with the master's settings. For example, local 0.50
				// against received 0.53 gives 0.03 > 0.02, so it snaps, while 0.51 against 0.52
				// gives 0.01 and the clock keeps running; cycle time snaps past 5.
				if (fullDayDeltaDelta > 0.02f || currentCycleTimeDelta > 5.0f)
				{
					GameController.Instance.todController.settings.runTime = false;
					GameController.Instance.todController.fullDayDelta = currentFullDayDelta;
					GameController.Instance.todController.currentCycleTime = currentCycleTime;
                }
				else
				{
					GameController.Instance.todController.settings.runTime = true;

					GameController.Instance.todController.settings.dayCycleLength = dayCycleLength;
					GameController.Instance.todController.settings.hoursPerDay = hoursPerDay;
					GameController.Instance.todController.settings.timeSpeed = timeSpeed;
				}
			}
            else if(float.IsNaN(GameController.Instance.todController.fullDayDelta) || float.IsNaN(GameController.Instance.todController.currentCycleTime))
            {
                // On the master, a NaN clock starts a single delayed restore; the flag stops later
                // frames from starting more coroutines.
                if (!nanHandling)
                {
                    nanHandling = true;
                    ExecuteNaNHandling();
                }
            }
		}
		else
		{
			Init();
		}
    }

    void ExecuteNaNHandling()
    {
        StartCoroutine(NaNHandlingExecution());
    }

    /// <summary>
    /// Waits one second, then puts back the master's clock and speed as captured in Init.
    /// </summary>
    IEnumerator NaNHandlingExecution()
    {
        yield return new WaitForSeconds(1.0f);
        GameController.Instance.todController.fullDayDelta = prevFullDayDelta;
        GameController.Instance.todController.currentCycleTime = prevCurrentCycleTime;
		GameController.Instance.todController.settings.timeSpeed = prevTimeSpeed;
	}

	/// <summary>
	/// When this client becomes master it calls the rain generator's Init, because from now on it
	/// writes rain values instead of reading them.
	/// </summary>
	public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		if(newMasterClient == PhotonNetwork.player)
		{
			rainGenerator.Init();
		}
	}

	/// <summary>
	/// Photon calls this for the observed view: the master writes and the others read. The ten
	/// SendNext and ten ReceiveNext calls must keep the same order and types, or every value after
	/// a mismatch lands in the wrong field.
	/// </summary>
	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		// Until Init succeeds the tick is skipped, so a reading client ignores that snapshot.
		if(!initialized)
		{
			Init();
            return;
		}

		if (stream.isWriting)
		{
			if(dayNightController == null || rainGenerator == null)
			{
				return;
			}

			bool isNormalDayNightHandling = GameController.Instance != null && GameController.Instance.todController != null && GameController.Instance.todController.settings != null;

			// The sender generates rain itself, while readers switch generation off and copy the
			// master's values.
			rainGenerator.isGenerating = true;
			currentFullDayDelta = dayNightController.fullDayDelta;
			stream.SendNext(currentFullDayDelta);

			timeToRain = rainGenerator.timeToRain;
			stream.SendNext(rainGenerator.timeToRain);
			
			timeToChange = rainGenerator.timeToChange;
			stream.SendNext(rainGenerator.timeToChange);

			rainDuration = rainGenerator.rainDuration;
			stream.SendNext(rainGenerator.rainDuration);

			rainState = bussidRain.state;
			stream.SendNext(bussidRain.state);

			timeToSpawnLightning = bussidLightning.timeToSpawnLightning;
			stream.SendNext(bussidLightning.timeToSpawnLightning);

			// Without controller settings, fixed fallback values are sent so the stream still
			// carries all ten entries.
			if (isNormalDayNightHandling)
			{
				dayCycleLength = GameController.Instance.todController.settings.dayCycleLength;
			}
			else
			{
				dayCycleLength = 1.0f;
			}
			stream.SendNext(dayCycleLength);

			if (isNormalDayNightHandling)
			{
				hoursPerDay = GameController.Instance.todController.settings.hoursPerDay;
			}
			else
			{
				hoursPerDay = 8;
			}
			stream.SendNext(hoursPerDay);

			if (isNormalDayNightHandling)
			{
				timeSpeed = GameController.Instance.todController.settings.timeSpeed;
			}
			else
			{
				timeSpeed = 0.0f;
			}
			stream.SendNext(timeSpeed);
			
			if (isNormalDayNightHandling)
			{
				currentCycleTime = GameController.Instance.todController.currentCycleTime;
			}
			else
			{
				currentCycleTime = 1.0f;
			}
			stream.SendNext(currentCycleTime);
		}

		if (stream.isReading)
		{
			rainGenerator.isGenerating = false;

			currentFullDayDelta = (float)stream.ReceiveNext();

			timeToRain = (float)stream.ReceiveNext();

			timeToChange = (float)stream.ReceiveNext();

			rainDuration = (float)stream.ReceiveNext();

			rainState = (BUSSIDRain.State)stream.ReceiveNext();

			timeToSpawnLightning = (float)stream.ReceiveNext();
			
			dayCycleLength = (float)stream.ReceiveNext();

			// hoursPerDay is sent as an int and must be unboxed as int; a float cast here would
			// throw.
			hoursPerDay = (int)stream.ReceiveNext();

			timeSpeed = (float)stream.ReceiveNext();

			currentCycleTime = (float)stream.ReceiveNext();

			// Rain and lightning values are applied here right away, while the clock values are
			// only stored for Update to apply.
			rainGenerator.timeToRain = timeToRain;
			rainGenerator.timeToChange = timeToChange;
			rainGenerator.rainDuration = rainDuration;
			bussidRain.state = rainState;
			bussidLightning.timeToSpawnLightning = timeToSpawnLightning;

			// The rain generator is initialized once, on the first snapshot that arrives.
			if(!rainGeneratorInitialized)
			{
				rainGenerator.Init();
				rainGeneratorInitialized = true;
			}
		}
	}
}
