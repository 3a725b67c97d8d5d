/*
 * Keeps a rain emitter above a target and drives the rain state objects. The State field is the
 * control: Update compares it with the last applied value and, on a change, calls Exit on the old
 * state object and Enter on the new one, so other code changes the rain just by writing state. The
 * rainStates array is built in Awake in enum order, so a State cast to int indexes its object.
 * Roof and player transforms are also registered as particle trigger colliders in numbered slots,
 * and those triggers are on only in driver camera view.
 */
using System.Collections.Generic;
using System.Linq;
using BusSimulator.Modules;
using UnityEngine;
using BusSimulator.CustomEVP;

public class BUSSIDRain : MonoBehaviour 
{
    public enum State { Stop, RainLight, RainMedium, RainHeavy }

	public Transform target;
    public ParticleSystem[] rainCores;
    [Tooltip("Height distance between rain particle spawner and target")]
    public float distance;
    public State state;

    public AudioSource rainAudio { get; set; }
    public DayNightController todParent { get; set; }
    public ParticleSystem rainParticle { get; set; }
    public bool hasStopped { get; set; }

    public RainStop rainStop = new RainStop();
    public RainLight rainLight = new RainLight();
    public RainMedium rainMedium = new RainMedium();
    public RainHeavy rainHeavy = new RainHeavy();

    /// <summary>
    /// Rebuilt in Awake; its order must match the State enum: Stop, RainLight, RainMedium,
    /// RainHeavy.
    /// </summary>
    public RainState[] rainStates = new RainState[] { };

    /// <summary>
    /// Maps a trigger collider slot index to its transform; a null value marks a free slot.
    /// </summary>
    private Dictionary<int, Transform> triggerLookup = new Dictionary<int, Transform>();

    private float _prevIntensity;
    private State _prevState;

    private void Awake()
    {
        rainStates = new RainState[] { rainStop, rainLight, rainMedium, rainHeavy };
        hasStopped = true;
    }

    private void OnEnable()
    {
        // Assigned rather than added with +=, so whoever invokes OnPlayerLoaded puts the player
        // bus into slot 0.
        OnPlayerLoaded = PlayerLoaded;
    }

    private void PlayerLoaded()
    {
        AddTrigger(0, GameController.Instance.playerBus.transform);
    }

    public System.Action OnPlayerLoaded;

    void Start () 
	{
        EventManager.AddListener<GameplayEvent.VehicleCameraChanged>(OnVehicleCameraChanged);
        EventManager.AddListener<GameplayEvent.RoofAroundBody>(SetupTrigger);

        rainAudio = GetComponent<AudioSource>();
        todParent = transform.parent.GetComponent<DayNightController>();
        rainParticle = GetComponentInChildren<ParticleSystem>();

        // Only the stop state needs the controller at init. The starting state is entered here
        // before _prevState is recorded, so Update does not enter it a second time.
        rainStop.Initialize(todParent);
        rainStates[(int)state].Enter(rainCores, rainAudio, todParent);

        if (target == null)
        {
			target = Camera.main.transform;
        }

		_prevState = state;
	}

	void Update () 
	{
		if (target != null)
		{
			// The emitter follows the target on every axis and is raised by distance on y only.
			transform.position = new Vector3(target.position.x, target.position.y + distance, target.position.z);
		}

        // The old state exits first, so its coroutine and lightning stop before the new state
        // starts its own.
        if (state != _prevState && rainStates != null && rainStates.Length > 0)
        {
            rainStates[(int)_prevState].Exit(todParent.lightningManager);
            rainStates[(int)state].Enter(rainCores, rainAudio, todParent);

            _prevState = state;
        }
    }

    private void OnDestroy()
    {
        EventManager.RemoveListener<GameplayEvent.VehicleCameraChanged>(OnVehicleCameraChanged);
        EventManager.RemoveListener<GameplayEvent.RoofAroundBody>(SetupTrigger);
    }

    void OnVehicleCameraChanged(GameplayEvent.VehicleCameraChanged evt)
    {
        // Rain triggers stay active only in driver view; any other camera mode disables them on
        // every core.
        if(evt.mode == BUSSIDVehicleCameraController.Mode.DriverView)
        {
            foreach (ParticleSystem rainCore in rainCores)
            {
                var trigger = rainCore.trigger;

                if (!trigger.enabled)
                    trigger.enabled = true;
            }
        }
        else
        {
            foreach (ParticleSystem rainCore in rainCores)
            {
                var trigger = rainCore.trigger;

                if (trigger.enabled)
                    trigger.enabled = false;
            }
        }
    }

    public RainState GetCurrentRainPhase()
    {
        // Stop has no rain phase, so callers get null rather than the stop object.
        if (state == State.Stop)
            return null;
        else
            return rainStates[(int)state];
    }

    void SetupTrigger(GameplayEvent.RoofAroundBody evt)
    {
        if (evt.isEnter)
        {
            var idx = FindEmptySpace();

            // With no free slot, the next index equals the count, which extends the slots without
            // gaps because removal only nulls entries.
            if (idx == -1)
                AddTrigger(triggerLookup.Count, evt.target);
            else
                AddTrigger(idx, evt.target);
        }
        else
            RemoveTrigger(evt.target);
    }

    void AddTrigger(int id, Transform value)
    {
        Transform val;

        if(triggerLookup.TryGetValue(id, out val))
        {
            triggerLookup[id] = value;
        }
        else
        {
            triggerLookup.Add(id, value);
        }

        foreach (ParticleSystem rainCore in rainCores)
        {
            // The same slot index is set on every core so all systems share one collider layout.
            rainCore.trigger.SetCollider(id, value);

            var trigger = rainCore.trigger;

            if (!trigger.enabled)
                trigger.enabled = true;
        }
    }

    void RemoveTrigger(Transform target)
    {
        var item = triggerLookup.FirstOrDefault(x => x.Value == target);

        // Only the lookup slot is nulled; the particle triggers keep the collider until AddTrigger
        // reuses that index. An unknown transform changes nothing.
        if (!item.Equals(default(KeyValuePair<int, Transform>)))
            triggerLookup[item.Key] = null;
    }

    int FindEmptySpace()
    {
        var item = triggerLookup.FirstOrDefault(x => x.Value == null);

        if (!item.Equals(default(KeyValuePair<int, Transform>)))
            return item.Key;

        return -1;
    }
}
