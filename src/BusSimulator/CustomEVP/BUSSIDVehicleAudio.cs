/*
 * Turns an EVP VehicleController's physics state into vehicle sound. Each Update derives a
 * simulated gear and engine rpm from the driven wheels' angular velocity, then maps that rpm and
 * the skid, offroad, drag and wind speeds onto the pitch and volume of looping AudioSources.
 * FixedUpdate watches per-wheel downforce jumps to fire bump sounds. One-shot sounds are spawned
 * on temporary GameObjects: impacts, scratches, air brake, gear change, dimmer and engine
 * start/stop. Camera events swap engine, signal and dimmer volumes between driver-view values and
 * the defaults saved in Awake. Engine start and stop enable or disable the engine and transmission
 * loops.
 */
using UnityEngine;
using System.Collections;
using BusSimulator.Vehicle;
using BusSimulator.UI;
using DG.Tweening;
using EVP;

namespace BusSimulator.CustomEVP
{
    /// <summary>
    /// Only VehicleController and the visual effects component are required. OnEnable also fetches
    /// MachineController and BUSSIDVehicleStandardInput without any null check, so the engine,
    /// turbo and horn code needs them on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(VehicleController))]
    [RequireComponent(typeof(BUSSIDVehicleVisualEffects))]
    public class BUSSIDVehicleAudio : MonoBehaviour
    {
        /// <summary>
        /// Every one-shot clones this object at the sound's position and parents the clone to the
        /// template's own parent. ProcessEngineStart instantiates it unconditionally, so it must be
        /// assigned before the engine is started.
        /// </summary>
        [Tooltip("AudioSource to be used with the one-time audio effects (impacts, etc)")]
        public AudioSource audioClipTemplate;
        /// <summary>
        /// Played by DoGearChangeAudio at engine.maxVolume and pitch 1, so it follows the
        /// camera-dependent engine volume.
        /// </summary>
        public AudioClip gearChangeClip;

        private VehicleController m_vehicle;
        private MachineController m_machine;
        private BUSSIDVehicleStandardInput m_vehicleInput;

        /// <summary>
        /// Invoked by DoKlaxonAudio(int) after every call, with the index it received, including
        /// indices that matched no clip.
        /// </summary>
        public delegate void _OnKlaxonAudioIndex(int index);
        public _OnKlaxonAudioIndex OnKlaxonAudioIndex;

        /// <summary>
        /// The volume fields of this block are overwritten by OnVehicleCameraChanged, so the
        /// inspector values act only as the starting values that Awake saves.
        /// </summary>
        [Space(2f)]
        public Engine engine = new Engine();
        [Space(2f)]
        public EngineExtras engineExtras = new EngineExtras();
        [Space(2f)]
        public Wheels wheels = new Wheels();
        [Space(2f)]
        public Impacts impacts = new Impacts();
        [Space(2f)]
        public Drags drags = new Drags();
        [Space(2f)]
        public Wind wind = new Wind();
        [Space(2f)]
        public AirBrake airBrake = new AirBrake();
        [Space(2f)]
        public TurnSignal turnSignal = new TurnSignal();
        [Space(2f)]
        public ReverseSignal reverseSignal = new ReverseSignal();
        [Space(2f)]
        public Klaxon klaxon = new Klaxon();
        [Space(2f)]
        public Dimmer dimmer = new Dimmer();

        /// <summary>
        /// Used as a Lerp factor multiplied by Time.deltaTime; at 40 and 60 fps the skid ratio
        /// moves about 0.67 of the way to its target each frame. NonSerialized keeps these tuning
        /// rates out of the inspector.
        /// </summary>
        [System.NonSerialized]
        public float skidRatioChangeRate = 40;

        [System.NonSerialized]
        public float offroadSpeedChangeRate = 20;
        /// <summary>
        /// Once the smoothed offroad speed falls below this, ProcessSpeedBasedAudio stops the
        /// offroad loop instead of keeping it silent.
        /// </summary>
        [System.NonSerialized]
        public float offroadCutoutSpeed = 0.02f;
        /// <summary>
        /// Drag speed below which each drag loop is stopped. The drag loop that is not active
        /// always receives 0, so it stays stopped.
        /// </summary>
        [System.NonSerialized]
        public float dragCutoutSpeed = 0.01f;
        /// <summary>
        /// Lerp rate for m_turboRatio; at 8 and 60 fps the turbo loop covers about 13% of the gap
        /// each frame.
        /// </summary>
        [System.NonSerialized]
        public float turboRatioChangeRate = 8;

        /// <summary>
        /// Maximum change of m_wheelsRpm per second. At 400 and a 0.02 s frame, the wheel rpm can
        /// move at most 8 per frame, which smooths sudden wheel spin.
        /// </summary>
        [System.NonSerialized]
        public float wheelsRpmChangeRateLimit = 400;

        /// <summary>
        /// m_engineRpm is the smoothed rpm from the gear model. m_engineThrottleRpm is a separately
        /// smoothed throttle offset that is added only for pitch and volume.
        /// </summary>
        private float m_engineRpm, m_engineThrottleRpm;
        /// <summary>
        /// Lerp rate for both engine rpm values; it switches to the up or down rate whenever the
        /// simulated gear changes.
        /// </summary>
        private float m_engineRpmDamp;
        /// <summary>
        /// Average driven-wheel rpm, rate-limited by wheelsRpmChangeRateLimit; both the engine and
        /// transmission sounds start from it.
        /// </summary>
        private float m_wheelsRpm;
        /// <summary>
        /// Simulated gear: -1 reverse, 0 standing, 1 up to engine.gears forward.
        /// </summary>
        private int m_gear;
        /// <summary>
        /// Gear at the end of the previous Update; it is compared with m_gear to detect shifts.
        /// </summary>
        private int m_lastGear;
        private float m_skidRatio;
        private float m_offroadSpeed;
        /// <summary>
        /// Time of the last scratch one-shot, enforcing drags.scratchMinInterval.
        /// </summary>
        private float m_lastScratchTime;
        private float m_turboRatio;
        /// <summary>
        /// Time of the last turbo dump, enforcing turboDumpMinInterval.
        /// </summary>
        private float m_lastTurboDumpTime;
        /// <summary>
        /// Throttle at the end of the previous Update, used to measure how fast the throttle is
        /// released.
        /// </summary>
        private float m_lastThrottleInput;
        /// <summary>
        /// Set to Time.time on each frame that the turbo dump checks run with throttle below 0.2,
        /// so the time elapsed since it tells how long throttle has stayed at or above 0.2.
        /// </summary>
        private float m_lastThrottlePressedTime;
        private bool m_prevBrakes;
        private bool m_prevHandBrakes;
        /// <summary>
        /// Reverse state last seen by DoReverseAudio, so the beep only reacts to transitions.
        /// </summary>
        private bool m_prevReverse;
        /// <summary>
        /// One entry per wheel. It starts empty so the first FixedUpdate sees a length mismatch and
        /// builds it.
        /// </summary>
        private WheelAudioData[] m_audioData = new WheelAudioData[0];
        /// <summary>
        /// These fields hold the inspector volumes captured in Awake; the FollowTop camera restores
        /// them.
        /// </summary>
        private float engineVolChangeRateDown;
        private float engineVolChangeRateUp;
        private float engineIdleVol;
        private float engineMaxVol;
        private float engineThrottleVolBoost;
        private float signalVol;
        private float dimmerVol;

        /// <summary>
        /// Looked up lazily from the UI controller rig the first time an engine start or stop needs
        /// the starter button.
        /// </summary>
        private HUDController hud;

        /// <summary>
        /// Gear from the sound model in DoEngineAudio, not from the vehicle's drivetrain; -1 means
        /// reverse and 0 means standing.
        /// </summary>
        public int simulatedGear
        {
            get { return m_gear; }
        }

        /// <summary>
        /// Smoothed simulated rpm; it excludes the throttle boost that is added for pitch.
        /// </summary>
        public float simulatedEngineRpm
        {
            get { return m_engineRpm; }
        }

        private void Awake()
        {
            // The listener is removed in OnDestroy rather than OnDisable, so camera changes still
            // update volumes while this component is disabled.
            EventManager.AddListener<GameplayEvent.VehicleCameraChanged>(OnVehicleCameraChanged);

            // Must run before any camera event arrives, otherwise FollowTop would restore driver
            // values instead of the inspector defaults.
            SaveDefaultSound();
            // Reads GameController.Instance, so the game controller and its database must exist by
            // this Awake.
            SetupCustomAudio();
        }

        void Start()
        {
        }

        void OnDestroy()
        {
            EventManager.RemoveListener<GameplayEvent.VehicleCameraChanged>(OnVehicleCameraChanged);
        }

        void OnEnable()
        {
            // References are fetched again on every enable, and the impact callback is subscribed
            // here and removed in OnDisable so it is never added twice.
            m_machine = GetComponent<MachineController>();
            m_vehicle = GetComponent<VehicleController>();
            m_vehicleInput = GetComponent<BUSSIDVehicleStandardInput>();

            // Impact and drag sounds read the vehicle's contact results, and DoTireAudio reads
            // combinedTireSlip and tireSlip, so both data options are switched on.
            m_vehicle.processContacts = true;
            m_vehicle.onImpact += DoImpactAudio;
            m_vehicle.computeExtendedTireData = true;
            // The gear model uses gears - 2 as a count of extra windows and treats gear 2 as the
            // first windowed gear, so fewer than two gears is raised to two.
            if (engine.gears < 2)
            {
                engine.gears = 2;
            }
            // Rpm smoothing starts at the upshift rate until the first gear change picks a rate.
            m_engineRpmDamp = engine.gearUpRpmRate;
            m_wheelsRpm = 0;
            VerifyAudioSources();
        }

        void OnDisable()
        {
            m_vehicle.onImpact -= DoImpactAudio;
            // Only the engine loop is stopped here; skid, wind, drag and the other sources keep
            // whatever state they had.
            StopAudio(engine.audioSource);
        }


        /// <summary>
        /// Continuous sounds update first, then the horn keys, then the previous-frame bookkeeping.
        /// The bookkeeping must stay last.
        /// </summary>
        void Update()
        {
            // The engine and transmission loops run only while their sources are enabled;
            // ProcessEngineStart enables them and TurnEngineSound toggles them.
            if (engine.audioSource.enabled)
            {
                DoEngineAudio();
            }
            if (engineExtras.transmissionAudioSource.enabled)
            {
                DoEngineExtraAudio();
            }
            DoBodyDragAudio();
            DoWindAudio();
            DoTireAudio();
            if(reverseSignal.reverseSignalAudioSource.enabled)
                DoReverseAudio();

            // F12 plays the standard horn; F1 to F3 play custom slots 0 to 2. The keys are read
            // through ControlFreak2 so touch rigs can map them.
            if(ControlFreak2.CF2Input.GetKeyDown(KeyCode.F12))
                DoKlaxonAudio(0);
            if(ControlFreak2.CF2Input.GetKeyDown(KeyCode.F1))
                DoKlaxonAudio(1);
            if (ControlFreak2.CF2Input.GetKeyDown(KeyCode.F2))
                DoKlaxonAudio(2);
            if (ControlFreak2.CF2Input.GetKeyDown(KeyCode.F3))
                DoKlaxonAudio(3);

            // Written after the engine and turbo code so that, on the next frame, they compare
            // against this frame's gear and throttle.
            m_lastGear = m_gear;
            m_lastThrottleInput = m_vehicle.throttleInput;
        }

        void FixedUpdate()
        {
            // The per-wheel array is rebuilt whenever the wheel count differs, which also covers
            // the first physics step. This keeps m_audioData indexable in DoWheelBumpAudio.
            if (m_vehicle.wheelData.Length != m_audioData.Length)
            {
                InitializeAudioData();
            }
            DoWheelBumpAudio();
        }

        private void InitializeAudioData()
        {
            // A rebuild replaces every entry, so bump history restarts for all wheels, not only
            // added ones.
            m_audioData = new WheelAudioData[m_vehicle.wheelData.Length];
            for (int i = 0; i < m_audioData.Length; i++)
            {
                m_audioData[i] = new WheelAudioData();
            }
        }

        /// <summary>
        /// Captures the inspector volumes once; OnVehicleCameraChanged copies them back for the
        /// FollowTop camera.
        /// </summary>
        private void SaveDefaultSound()
        {
            engineIdleVol = engine.idleVolume;
            engineMaxVol = engine.maxVolume;
            engineThrottleVolBoost = engine.throttleVolumeBoost;
            engineVolChangeRateDown = engine.volumeChangeRateDown;
            engineVolChangeRateUp = engine.volumeChangeRateUp;
            signalVol = turnSignal.volume;
            dimmerVol = dimmer.dimmerVolume;
        }

        private void SetupCustomAudio()
        {
            GameController gameController = GameController.Instance;
            // One slot per default horn in the game database, filled from the player's audio.
            // DoKlaxonAudio(int) reads slots 0 to 2, so those keys need at least three horns.
            klaxon.customKlaxonAudio = new AudioClip[gameController.database.defaultHorns.Length];
            for (int i = 0; i < klaxon.customKlaxonAudio.Length; i++)
            {
                klaxon.customKlaxonAudio[i] = gameController.PlayerAudio.GetAudioClip(i);
            }
        }

        /// <summary>
        /// DriverView swaps in the driver volumes and FollowTop restores the saved ones. Any other
        /// camera mode keeps whichever set was applied last.
        /// </summary>
        private void OnVehicleCameraChanged(GameplayEvent.VehicleCameraChanged evt)
        {
            if (evt.mode == BUSSIDVehicleCameraController.Mode.DriverView)
            {
                engine.idleVolume = engine.idleDriverVolume;
                engine.maxVolume = engine.maxDriverVolume;
                engine.throttleVolumeBoost = engine.throttleDriverVolumeBoost;
                engine.volumeChangeRateDown = engine.driverVolumeChangeRateDown;
                engine.volumeChangeRateUp = engine.driverVolumeChangeRateUp;
                turnSignal.volume = turnSignal.driverVolume;
                dimmer.dimmerVolume = dimmer.driverDimmerVolume;
            }
            else if (evt.mode == BUSSIDVehicleCameraController.Mode.FollowTop)
            {
                engine.idleVolume = engineIdleVol;
                engine.maxVolume = engineMaxVol;
                engine.throttleVolumeBoost = engineThrottleVolBoost;
                engine.volumeChangeRateDown = engineVolChangeRateDown;
                engine.volumeChangeRateUp = engineVolChangeRateUp;
                turnSignal.volume = signalVol;
                dimmer.dimmerVolume = dimmerVol;
            }
        }

        public void DoKlaxonAudio(int index)
        {
            // Index 0 plays the standard horn and 1 to 3 play custom slots 0 to 2. Any other index
            // plays nothing but still reaches the callback below.
            switch (index)
            {
                case 0:
                    DoKlaxonAudio(klaxon.standardKlaxonAudio);
                    break;
                case 1:
                    DoKlaxonAudio(klaxon.customKlaxonAudio[0]);
                    break;
                case 2:
                    DoKlaxonAudio(klaxon.customKlaxonAudio[1]);
                    break;
                case 3:
                    DoKlaxonAudio(klaxon.customKlaxonAudio[2]);
                    break;
            }

            if (OnKlaxonAudioIndex != null)
                OnKlaxonAudioIndex.Invoke(index);
        }

        /// <summary>
        /// Pressing the same clip while it plays stops it, so each horn key toggles. A different
        /// clip replaces the current one and starts with a volume and pitch drawn from the klaxon
        /// ranges.
        /// </summary>
        public void DoKlaxonAudio(AudioClip audioClip)
        {
            if ((klaxon.klaxonAudioSource.clip == audioClip) && (klaxon.klaxonAudioSource.isPlaying))
            {
                StopAudio(klaxon.klaxonAudioSource);
            }
            else
            {
                klaxon.klaxonAudioSource.clip = audioClip;
                PlayOneTimeAudioSource(klaxon.klaxonAudioSource, m_vehicle.cachedTransform.TransformPoint(m_vehicle.localImpactPosition), UnityEngine.Random.Range(klaxon.minVolume, klaxon.maxVolume), UnityEngine.Random.Range(klaxon.minPitch, klaxon.maxPitch));
                // The PlayTelolet event is raised only for the player-controllable vehicle, so
                // other vehicles honk without notifying listeners.
                if (m_vehicleInput.IsControllable)
                {
                    EventManager.TriggerEvent(new GameplayEvent.PlayTelolet(klaxon.klaxonAudioSource.clip));
                }
            }
        }

        void DoReverseAudio()
        {
            // Reverse is read from a negative throttle input; there is no separate gear check.
            bool reverse = m_vehicle.throttleInput < 0.0f;
            // Acting only on transitions starts the beep once when throttle goes negative and
            // stops it once when throttle returns to zero or above.
            if (reverse != m_prevReverse)
            {
                if (reverse)
                {
                    // Prevents restarting a beep that is still playing from an earlier reverse.
                    if (!reverseSignal.reverseSignalAudioSource.isPlaying)
                        PlayOneTimeAudioSource(reverseSignal.reverseSignalAudioSource, m_vehicle.cachedTransform.TransformPoint(m_vehicle.localImpactPosition), Random.Range(reverseSignal.minVolume, reverseSignal.maxVolume), Random.Range(reverseSignal.minPitch, reverseSignal.maxPitch));
                }
                else
                {
                    StopAudio(reverseSignal.reverseSignalAudioSource);
                }
                m_prevReverse = reverse;
            }
        }

        public void DoAirBrakeAudio()
        {
            // Like most one-shots here, it sounds at the vehicle's last local impact point
            // converted to world space, with volume and pitch drawn from the air brake ranges.
            PlayOneTime(airBrake.brakeAudioClip, m_vehicle.cachedTransform.TransformPoint(m_vehicle.localImpactPosition), UnityEngine.Random.Range(airBrake.minVolume, airBrake.maxVolume), UnityEngine.Random.Range(airBrake.minPitch, airBrake.maxPitch));
        }

        /// <summary>
        /// The caller's flag picks the tik or tok clip, so alternating calls give the two blinker
        /// sounds. PlayOneShot lets successive ticks overlap on the same source, at the
        /// camera-dependent signal volume.
        /// </summary>
        public void DoSignalsAudio(bool on)
        {
            if(on)
            {
                turnSignal.turnSignalAudioSource.PlayOneShot(turnSignal.signalTikClip, turnSignal.volume);
            } else
            {
                turnSignal.turnSignalAudioSource.PlayOneShot(turnSignal.signalTokClip, turnSignal.volume);
            }
        }

        public void DoEngineStartAudio()
        {
            // Each link up to the controller rig is checked, so a missing UI only skips the
            // starter button.
            if(hud == null && GameController.Instance.uiController != null && GameController.Instance.uiController.controllerRig != null)
            {
                hud = GameController.Instance.uiController.controllerRig.GetComponent<HUDController>();
            }
            // Disables the starter button for the player's own vehicle while the start clip plays;
            // TurnEngineSound re-enables it.
            if (hud != null && m_vehicleInput.IsControllable)
            {
                hud.EnableStarter(false);
            }
            StartCoroutine(ProcessEngineStart());
        }

        /// <summary>
        /// Plays the start clip on a clone of audioClipTemplate at twice the maxVolume of the
        /// current camera. After 0.6 s the engine and transmission loops are enabled, so Update
        /// begins driving them. The clone is destroyed a further 0.6 s later, 1.2 s after the
        /// start.
        /// </summary>
        IEnumerator ProcessEngineStart()
        {
            GameObject go = Instantiate(audioClipTemplate.gameObject,
                 m_vehicle.cachedTransform.TransformPoint(m_vehicle.localImpactPosition),
                 Quaternion.identity);
            AudioSource source = go.GetComponent<AudioSource>();
            go.transform.parent = audioClipTemplate.transform.parent;

            source.clip = engine.startAudioClip;
            source.volume = 2.0f * engine.maxVolume;
            source.pitch = 1.0f;
            source.Play();
                 
            yield return new WaitForSeconds(0.6f);

            Destroy(go, 0.6f);
            engineExtras.transmissionAudioSource.enabled = true;
            engine.audioSource.enabled = true;
        }

        public void DoGearChangeAudio()
        {
            PlayOneTime(gearChangeClip, m_vehicle.cachedTransform.TransformPoint(m_vehicle.localImpactPosition), engine.maxVolume);
        }

        public void DoDimmerAudio()
        {
            PlayOneTime(dimmer.dimmerClip, m_vehicle.cachedTransform.TransformPoint(m_vehicle.localImpactPosition), dimmer.dimmerVolume);
        }

        /// <summary>
        /// Without a stop clip, DOTween fades pitch and volume of the transmission, turbo and
        /// engine sources to zero over time seconds. With a stop clip, it is played once at half
        /// the idle volume and idle pitch, and the loops are left alone. Unlike DoEngineStartAudio,
        /// the HUD is looked up without null checks, so uiController and its controllerRig must
        /// exist.
        /// </summary>
        public void DoEngineStopAudio(float time)
        {
            if(hud == null)
            {
                hud = GameController.Instance.uiController.controllerRig.GetComponent<HUDController>();
            }
            if(m_vehicleInput.IsControllable)
            {
                hud.EnableStarter(false);
            }

            if(engine.stopAudioClip == null)
            {
                if (engineExtras.transmissionAudioSource != null)
                {
                    engineExtras.transmissionAudioSource.DOPitch(0, time);
                    engineExtras.transmissionAudioSource.DOFade(0, time);
                }
                if (engineExtras.turboAudioSource != null)
                {
                    engineExtras.turboAudioSource.DOPitch(0, time);
                    engineExtras.turboAudioSource.DOFade(0, time);
                }
                if (engine.audioSource != null)
                {
                    engine.audioSource.DOPitch(0, time);
                    // Only the engine fade's completion calls TurnEngineSound(false), which stops
                    // and disables the loops after the fade ends.
                    engine.audioSource.DOFade(0, time).OnComplete(() =>
                    {
                        TurnEngineSound(false);
                    });
                }
            }
            else
            {
                PlayOneTime(engine.stopAudioClip, m_vehicle.cachedTransform.TransformPoint(m_vehicle.localImpactPosition), engine.idleVolume / 2, engine.idlePitch);
            }
        }

        /// <summary>
        /// Turning off stops the engine and transmission loops. Both on and off set the enabled
        /// flag of the reverse, engine and transmission sources, and both re-enable the starter
        /// button for the player's vehicle. Faded values need no reset: DoEngineAudio rewrites
        /// pitch every frame and ProcessVolume raises volume from zero.
        /// </summary>
        public void TurnEngineSound(bool on)
        {
            if (on == false)
            {
                StopAudio(engine.audioSource);
                StopAudio(engineExtras.transmissionAudioSource);
            }
            reverseSignal.reverseSignalAudioSource.enabled = on;
            engine.audioSource.enabled = on;
            engineExtras.transmissionAudioSource.enabled = on;

            if(hud == null)
            {
                hud = GameController.Instance.uiController.controllerRig.GetComponent<HUDController>();
            }
            if (m_vehicleInput.IsControllable)
                hud.EnableStarter(true);
        }

        void DoEngineAudio()
        {
            // With the engine off, the loop keeps its last pitch and volume, and m_gear and
            // m_engineRpm are not updated.
            if (m_machine.engineState == VehicleState.ENGINE_OFF)
                return;
            float vel = 0;
            int drivenWheels = 0;
            foreach (var wheel in m_vehicle.wheelData)
            {
                if (wheel.wheel.drive)
                {
                    drivenWheels++;
                    vel += wheel.angularVelocity;
                }
            }
            // A vehicle without driven wheels silences the engine and keeps its previous gear and
            // rpm.
            if (drivenWheels == 0)
            {
                if (engine.audioSource != null)
                {
                    engine.audioSource.Stop();
                }
                return;
            }
            vel /= drivenWheels;

            // Angular velocity in rad/s times Rad2Deg gives degrees per second, and dividing by 6
            // converts that to revolutions per minute. For example, 10 rad/s is about 95.5 rpm,
            // reached gradually at the rate limit.
            m_wheelsRpm = Mathf.MoveTowards(m_wheelsRpm, vel * Mathf.Rad2Deg / (6.0f), wheelsRpmChangeRateLimit * Time.deltaTime);
            float wrRPM = m_wheelsRpm * engine.wheelsToEngineRatio;
            float rpm;
            // Below 1 wheel rpm the vehicle counts as standing: gear 0, and the rpm stays near
            // idle.
            if (Mathf.Abs(m_wheelsRpm) < 1.0f)
            {
                m_gear = 0;
                rpm = engine.idleRpm + Mathf.Abs(wrRPM);
            }
            else if (wrRPM >= 0.0f)
            {
                // With the defaults, rpmOffset is 5000 - 600 = 4400, so gear 1 covers
                // wheel-derived rpm from 0 to 4400 and adds idle. For example, 3200 gives 3800
                // rpm.
                float rpmOffset = engine.gearUpRpm - engine.idleRpm;
                if (wrRPM < rpmOffset)
                {
                    m_gear = 1;
                    rpm = wrRPM + engine.idleRpm;
                }
                else
                {
                    // Each higher gear spans gearUp - gearDown (2500 by default) and restarts at
                    // gearDownRpm. For example, wrRPM 8000 gives 2 + (3600 / 2500) = gear 3 and
                    // rpm Repeat(3600, 2500) + 2500 = 3600.
                    float gearRPMWindow = (engine.gearUpRpm - engine.gearDownRpm);
                    m_gear = 2 + (int)((wrRPM - rpmOffset) / gearRPMWindow);
                    // Past the top gear, rpm keeps rising instead of wrapping. For example, wrRPM
                    // 15000 with 5 gears gives 10600 - 7500 + 2500 = 5600, which is later clamped
                    // at maxRpm.
                    if (m_gear > engine.gears)
                    {
                        m_gear = engine.gears;
                        rpm = wrRPM - rpmOffset - (engine.gears - 2) * gearRPMWindow + engine.gearDownRpm;
                    }
                    else
                    {
                        rpm = Mathf.Repeat(wrRPM - rpmOffset, gearRPMWindow) + engine.gearDownRpm;
                    }
                }
            }
            else
            {
                // Reverse never shifts; rpm simply rises from idle with wheel speed.
                m_gear = -1;
                rpm = Mathf.Abs(wrRPM) + engine.idleRpm;
            }

            rpm = Mathf.Clamp(rpm, 10, engine.maxRpm);
            if (m_gear != m_lastGear)
            {
                // An upshift uses gearUpRpmRate and a downshift or a change to reverse or standing
                // uses gearDownRpmRate. The chosen rate persists until the next change.
                m_engineRpmDamp = (m_gear > m_lastGear) ? engine.gearUpRpmRate : engine.gearDownRpmRate;
            }
            m_engineRpm = Mathf.Lerp(m_engineRpm, rpm, m_engineRpmDamp * Time.deltaTime);
            // Full throttle pulls this offset toward throttleRpmBoost (500 by default); negative
            // throttle pulls it below zero.
            m_engineThrottleRpm = Mathf.Lerp(m_engineThrottleRpm, m_vehicle.throttleInput * engine.throttleRpmBoost, m_engineRpmDamp * Time.deltaTime);

            if (engine.audioSource != null)
            {
                // InverseLerp clamps to 0..1. With the defaults, 3300 total rpm gives 0.5, so
                // pitch is 0.875 and base volume 0.5, plus |throttle| × 0.4 before smoothing.
                float engineRatio = Mathf.InverseLerp(engine.idleRpm, engine.maxRpm, m_engineRpm + m_engineThrottleRpm);
                ProcessContinuousAudioPitch(engine.audioSource, engineRatio, engine.idlePitch, engine.maxPitch);
                float vol = Mathf.Lerp(engine.idleVolume, engine.maxVolume, engineRatio) + Mathf.Abs(m_vehicle.throttleInput) * engine.throttleVolumeBoost;
                ProcessVolume(engine.audioSource, vol, engine.volumeChangeRateUp, engine.volumeChangeRateDown);
            }
        }

        void DoEngineExtraAudio()
        {
            if (m_machine.engineState == VehicleState.ENGINE_OFF)
                return;
            // Uses the smoothed gear-model rpm without the throttle boost. For example, 4500 rpm
            // gives a ratio of 0.5 with the default 3500 to 5500 range.
            float turboRatio = Mathf.InverseLerp(engineExtras.turboMinRpm, engineExtras.turboMaxRpm, m_engineRpm);
            if (engineExtras.turboRequiresThrottle)
            {
                // Clamp01 removes negative throttle, so reversing or lifting off silences the
                // turbo when it requires throttle.
                turboRatio *= Mathf.Clamp01(m_vehicle.throttleInput);
            }

            m_turboRatio = Mathf.Lerp(m_turboRatio, turboRatio, turboRatioChangeRate * Time.deltaTime);
            ProcessContinuousAudio(engineExtras.turboAudioSource, m_turboRatio, engineExtras.turboMinPitch, engineExtras.turboMaxPitch, 0, engineExtras.turboMaxVolume);

            // A dump needs a clip, at least turboDumpMinInterval seconds since the last one, and
            // rpm above turboDumpMinRpm.
            if (engineExtras.turboDumpClip != null && Time.time - m_lastTurboDumpTime > engineExtras.turboDumpMinInterval && m_engineRpm > engineExtras.turboDumpMinRpm)
            {
                // Counts only forward-to-forward upshifts, so moving off from standing (gear 0) or
                // from reverse does not trigger a dump.
                bool gearChangedUp = (m_gear != m_lastGear && m_lastGear > 0 && m_gear > 0 && m_gear > m_lastGear);
                // Throttle released faster than 20 per second, for example 1.0 to 0.5 within one
                // 0.02 s frame (-25 per second), while ending below 0.5.
                bool throttleBack = m_vehicle.throttleInput < 0.5f && ((m_vehicle.throttleInput - m_lastThrottleInput) / Time.deltaTime) < -20.0f;

                // Measured before the timestamp update below. On the frame the throttle drops
                // under 0.2, this still reflects how long it was held.
                float lastPressedToLastDump = Time.time - m_lastThrottlePressedTime;
                if (m_vehicle.throttleInput < 0.2f)
                {
                    m_lastThrottlePressedTime = Time.time;
                }

                if ((gearChangedUp || throttleBack) && (lastPressedToLastDump > engineExtras.turboDumpMinThrottleTime))
                {
                    Vector3 pos = (engineExtras.turboAudioSource != null) ? engineExtras.turboAudioSource.transform.position : m_vehicle.cachedTransform.position;
                    PlayOneTime(engineExtras.turboDumpClip, pos, engineExtras.turboDumpVolume);
                    m_lastTurboDumpTime = Time.time;
                }
            }

            // Wheel-derived rpm divided by maxRpm × gears × transmissionMaxRatio. For example,
            // 8000 / (6000 × 5 × 0.9) ≈ 0.3, which gives pitch ≈ 0.47 and volume ≈ 0.13 with the
            // defaults.
            float engineRatio = Mathf.Abs(m_wheelsRpm * engine.wheelsToEngineRatio) / (engine.maxRpm * engine.gears * engineExtras.transmissionMaxRatio);
            ProcessContinuousAudio(engineExtras.transmissionAudioSource, engineRatio, engineExtras.transmissionMinPitch, engineExtras.transmissionMaxPitch, engineExtras.transmissionMinVolume, engineExtras.transmissionMaxVolume);
        }

        void DoTireAudio()
        {
            float skid = 0;
            float speed = 0;
            int offroadWheels = 0;
            foreach (var wheel in m_vehicle.wheelData)
            {
                // Wheels with no ground material or the default surface add skid without a
                // grounded check; other surfaces count toward offroad only while grounded.
                if (wheel.groundMaterial == null || wheel.groundMaterial.surfaceType == EVP.SurfaceType.Default)
                {
                    // Per-wheel skid values are summed, not averaged, so several slipping wheels
                    // can exceed 1. ProcessContinuousAudio's Lerp then caps pitch and volume at
                    // their maximums.
                    skid += Mathf.InverseLerp(wheels.skidMinSlip, wheels.skidMaxSlip, wheel.combinedTireSlip);
                }
                else if (wheel.grounded)
                {
                    speed += wheel.velocity.magnitude + Mathf.Abs(wheel.tireSlip.y);
                    offroadWheels++;
                }
            }

            m_skidRatio = Mathf.Lerp(m_skidRatio, skid, skidRatioChangeRate * Time.deltaTime);
            ProcessContinuousAudio(wheels.skidAudioSource, m_skidRatio, wheels.skidMinPitch, wheels.skidMaxPitch, 0, wheels.skidMaxVolume);

            // Averages the offroad speed over grounded offroad wheels. With no offroad wheels the
            // speed is 0, and the loop fades toward the cutout and stops.
            if (offroadWheels > 1)
            {
                speed /= offroadWheels;
            }
            m_offroadSpeed = Mathf.Lerp(m_offroadSpeed, speed, offroadSpeedChangeRate * Time.deltaTime);
            ProcessSpeedBasedAudio(wheels.offroadAudioSource, m_offroadSpeed, offroadCutoutSpeed, wheels.offroadMinSpeed, wheels.offroadMaxSpeed, 0, wheels.offroadMinPitch, wheels.offroadMaxPitch, wheels.offroadMinVolume, wheels.offroadMaxVolume);
        }

        void DoImpactAudio()
        {
            // Unity object truth tests are false for null or destroyed clips, so nothing plays
            // unless at least one impact clip exists.
            if (impacts.hardImpactAudioClip || impacts.softImpactAudioClip)
            {
                float impactMagnitude = m_vehicle.localImpactVelocity.magnitude;
                if (impactMagnitude > impacts.minSpeed)
                {
                    // For example, an impact at 5.05 gives ratio (5.05 - 0.1) / 9.9 = 0.5. With
                    // the defaults that is volume 0.85 ± 0.2 and pitch 0.45 ± 0.2; PlayOneTime
                    // skips results under 0.01.
                    float impactRatio = Mathf.InverseLerp(impacts.minSpeed, impacts.maxSpeed, impactMagnitude);
                    AudioClip clip = null;
                    if (!impacts.softImpactAudioClip)
                    {
                        clip = impacts.hardImpactAudioClip;
                    }
                    else
                    {
                        // With both clips assigned, the vehicle's hard/soft flag chooses. If that
                        // picks a missing hard clip, the check below plays nothing.
                        clip = (m_vehicle.isHardImpact) ? impacts.hardImpactAudioClip : impacts.softImpactAudioClip;
                    }
                    if (clip)
                    {
                        PlayOneTime(clip, m_vehicle.cachedTransform.TransformPoint(m_vehicle.localImpactPosition),
                            Mathf.Lerp(impacts.minVolume, impacts.maxVolume, impactRatio) + Random.Range(-impacts.randomVolume, impacts.randomVolume),
                            Mathf.Lerp(impacts.minPitch, impacts.maxPitch, impactRatio) + Random.Range(-impacts.randomPitch, impacts.randomPitch));
                    }
                }
            }
        }

        void DoBodyDragAudio()
        {
            float magnitude = m_vehicle.localDragVelocity.magnitude;
            // Drag speed goes to exactly one loop. The other receives 0, which is below
            // dragCutoutSpeed, so switching between hard and soft drag stops the previous loop.
            float hardDragSpeed = (m_vehicle.isHardDrag) ? magnitude : 0.0f;
            float softDragSpeed = (m_vehicle.isHardDrag) ? 0.0f : magnitude;
            ProcessSpeedBasedAudio(drags.hardDragAudioSource, hardDragSpeed, dragCutoutSpeed, drags.minSpeed, drags.maxSpeed, 0, drags.minPitch, drags.maxPitch, drags.minVolume, drags.maxVolume);
            ProcessSpeedBasedAudio(drags.softDragAudioSource, softDragSpeed, dragCutoutSpeed, drags.minSpeed, drags.maxSpeed, 0, drags.minPitch, drags.maxPitch, drags.minVolume, drags.maxVolume);
            // A scratch needs a clip, hard drag above scratchMinSpeed, a random roll under
            // scratchRandomThreshold this frame, and scratchMinInterval seconds since the last
            // one.
            if ((drags.scratchAudioClip != null) && magnitude > drags.scratchMinSpeed && (m_vehicle.isHardDrag) && Random.value < drags.scratchRandomThreshold && Time.time - m_lastScratchTime > drags.scratchMinInterval)
            {
                PlayOneTime(drags.scratchAudioClip, m_vehicle.cachedTransform.TransformPoint(m_vehicle.localDragPosition), Random.Range(drags.scratchMinVolume, drags.scratchMaxVolume), Random.Range(drags.scratchMinPitch, drags.scratchMaxPitch));
                m_lastScratchTime = Time.time;
            }
        }

        void DoWheelBumpAudio()
        {
            // Without a bump clip the method returns before recording downforce, so bump history
            // is only tracked while a clip is set.
            if (wheels.bumpAudioClip == null)
            {
                return;
            }
            for (int i = 0, c = m_vehicle.wheelData.Length; i < c; i++)
            {
                var wheel = m_vehicle.wheelData[i];
                var data = m_audioData[i];
                // lastDownforce is refreshed on every step, so only the rise within one physics
                // step counts, not a slow build-up.
                float deltaForce = wheel.downforce - data.lastDownforce;
                data.lastDownforce = wheel.downforce;
                // A wheel must rise by more than bumpMinForceDelta within one step and be at least
                // 0.03 s past its own last bump.
                if (deltaForce > wheels.bumpMinForceDelta && Time.fixedTime - data.lastWheelBumpTime > 0.03f)
                {
                    ProcessWheelBumpAudio(deltaForce, wheel.transform.position);
                    data.lastWheelBumpTime = Time.fixedTime;
                }
            }
        }

        void DoWindAudio()
        {
            // Rigidbody speed from 3 to 30 maps to 0..1. At rest the loop keeps playing at volume
            // 0 rather than stopping.
            float ratio = Mathf.InverseLerp(wind.minSpeed, wind.maxSpeed, m_vehicle.cachedRigidbody.velocity.magnitude);
            ProcessContinuousAudio(wind.windAudioSource, ratio, wind.minPitch, wind.maxPitch, 0.0f, wind.maxVolume);
        }

        public void StopAudio(AudioSource audio)
        {
            if (audio != null)
            {
                audio.Stop();
            }
        }

        /// <summary>
        /// Sets pitch and volume directly from the ratio; callers smooth the ratio. Mathf.Lerp
        /// clamps the ratio, so values stay within min..max. The source is started if idle and
        /// forced to loop, and it is never stopped here.
        /// </summary>
        void ProcessContinuousAudio(AudioSource audio, float ratio, float minPitch, float maxPitch, float minVolume, float maxVolume)
        {
            if (audio == null)
            {
                return;
            }
            audio.pitch = Mathf.Lerp(minPitch, maxPitch, ratio);
            audio.volume = Mathf.Lerp(minVolume, maxVolume, ratio);

            if (!audio.isPlaying)
            {
                audio.Play();
            }
            audio.loop = true;
        }

        /// <summary>
        /// The engine variant sets only pitch; its volume is smoothed separately by ProcessVolume.
        /// </summary>
        void ProcessContinuousAudioPitch(AudioSource audio, float ratio, float minPitch, float maxPitch)
        {
            if (audio == null)
            {
                return;
            }
            audio.pitch = Mathf.Lerp(minPitch, maxPitch, ratio);

            if (!audio.isPlaying)
            {
                audio.Play();
            }
            audio.loop = true;
        }

        /// <summary>
        /// Picks the rise or fall rate by direction. For example, 0.5 toward 0.9 at rate 48 and 60
        /// fps moves 80% to 0.82. There is no null check, so callers must pass an existing source.
        /// </summary>
        void ProcessVolume(AudioSource audio, float volume, float changeRateUp, float changeRateDown)
        {
            float rate = (volume > audio.volume) ? changeRateUp : changeRateDown;
            audio.volume = Mathf.Lerp(audio.volume, volume, Time.deltaTime * rate);
        }

        /// <summary>
        /// Three bands: below cutoutSpeed the source is stopped; from cutoutSpeed to minSpeed it
        /// fades in from cutoutPitch and zero volume; above minSpeed it spans the min and max
        /// values.
        /// </summary>
        void ProcessSpeedBasedAudio(AudioSource audio, float speed, float cutoutSpeed, float minSpeed, float maxSpeed, float cutoutPitch, float minPitch, float maxPitch, float minVolume, float maxVolume)
        {
            if (audio == null)
            {
                return;
            }
            if (speed < cutoutSpeed)
            {
                if (audio.isPlaying)
                {
                    audio.Stop();
                }
                return;
            }
            if (speed < minSpeed)
            {
                // For example, a drag speed of 1.0 with cutout 0.01 and min 2 gives ratio ≈ 0.5,
                // which yields pitch ≈ 0.3 and volume ≈ 0.4 with the drag defaults.
                float ratio = Mathf.InverseLerp(cutoutSpeed, minSpeed, speed);
                audio.pitch = Mathf.Lerp(cutoutPitch, minPitch, ratio);
                audio.volume = Mathf.Lerp(0.0f, minVolume, ratio);
            }
            else
            {
                float ratio = Mathf.InverseLerp(minSpeed, maxSpeed, speed);
                audio.pitch = Mathf.Lerp(minPitch, maxPitch, ratio);
                audio.volume = Mathf.Lerp(minVolume, maxVolume, ratio);
            }
            if (!audio.isPlaying)
            {
                audio.Play();
            }
            audio.loop = true;
        }

        void ProcessWheelBumpAudio(float suspensionForceDelta, Vector3 position)
        {
            // A downforce jump of 10000 gives ratio 0.5 between 2000 and 18000, and so volume 0.4
            // with the defaults; jumps beyond the max stay at the max volume.
            float ratio = Mathf.InverseLerp(wheels.bumpMinForceDelta, wheels.bumpMaxForceDelta, suspensionForceDelta);
            PlayOneTime(wheels.bumpAudioClip, position, Mathf.Lerp(wheels.bumpMinVolume, wheels.bumpMaxVolume, ratio));
        }

        void PlayOneTime(AudioClip clip, Vector3 position, float volume)
        {
            PlayOneTime(clip, position, volume, 1.0f);
        }

        /// <summary>
        /// Skips null clips and pitch or volume below 0.01, which also keeps the destroy delay
        /// clip.length / pitch finite and positive.
        /// </summary>
        void PlayOneTime(AudioClip clip, Vector3 position, float volume, float pitch)
        {
            if (clip == null || pitch < 0.01f || volume < 0.01f)
            {
                return;
            }
            GameObject go;
            AudioSource source;
            if (audioClipTemplate != null)
            {
                // The clone keeps the template's AudioSource settings when it has one; otherwise
                // one is added with full 3D spatial blend.
                go = Instantiate(audioClipTemplate.gameObject, position, Quaternion.identity);
                source = go.GetComponent<AudioSource>();
                go.transform.parent = audioClipTemplate.transform.parent;
            }
            else
            {
                // Without a template, the sound object is parented to the vehicle, so it travels
                // with it.
                go = new GameObject("One shot audio");
                go.transform.parent = m_vehicle.cachedTransform;
                go.transform.position = position;
                source = null;
            }
            if (source == null)
            {
                source = go.AddComponent<AudioSource>();
                source.spatialBlend = 1.0f;
            }
            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            source.dopplerLevel = 0.0f;
            source.Play();

            // Lifetime follows playback speed. For example, a 2 s clip at pitch 0.5 lives 4 s.
            Destroy(go, clip.length / pitch);
        }

        /// <summary>
        /// Unlike PlayOneTime, playback happens on the passed source itself. The horn and reverse
        /// beep therefore keep their own clip and placement and can later be stopped through
        /// StopAudio.
        /// </summary>
        void PlayOneTimeAudioSource(AudioSource source, Vector3 position, float volume, float pitch)
        {
            if (source == null || pitch < 0.01f || volume < 0.01f)
            {
                return;
            }
            GameObject go;
            if (audioClipTemplate != null)
            {
                go = Instantiate(audioClipTemplate.gameObject, position, Quaternion.identity);
                go.transform.parent = audioClipTemplate.transform.parent;
            }
            else
            {
                go = new GameObject("One shot audio");
                go.transform.parent = m_vehicle.cachedTransform;
                go.transform.position = position;
            }

            source.volume = volume;
            source.pitch = pitch;
            source.dopplerLevel = 0.0f;
            source.Play();

            Destroy(go);
        }

        void VerifyAudioSources()
        {

        }

        void VerifyAudioSource(ref AudioSource audioSource)
        {
            if (audioSource != null && audioSource.transform.IsChildOf(m_vehicle.transform) == false)
            {
                Debug.LogWarning(m_vehicle.name + ": VehicleAudio: The audio source [" + audioSource.name + "] is not child of this vehicle. Disabled.", m_vehicle);
                audioSource = null;
            }
        }

        /// <summary>
        /// Engine sound and gear-model settings. The idle and max volumes, throttle boost and
        /// change rates each have a driver-view twin that OnVehicleCameraChanged swaps in.
        /// </summary>
        [System.Serializable]
        public class Engine
        {
            public AudioSource audioSource;
            public AudioClip startAudioClip;
            public AudioClip stopAudioClip;
            [Space(5f)]
            public float idleRpm = 600.0f;
            public float idlePitch = 0.25f;
            public float idleVolume = 0.4f;
            public float idleDriverVolume = 0.4f;
            [Space(5f)]
            public float maxRpm = 6000.0f;
            public float maxPitch = 1.5f;
            public float maxVolume = 0.6f;
            public float maxDriverVolume = 0.6f;
            [Space(5f)]
            public float throttleRpmBoost = 500.0f;
            public float throttleVolumeBoost = 0.4f;
            public float throttleDriverVolumeBoost = 0.4f;
            [Space(5f)]
            public float wheelsToEngineRatio = 16.0f;
            /// <summary>
            /// Raised to at least 2 in OnEnable; gear 1 covers idle up to gearUpRpm and each
            /// further gear one window.
            /// </summary>
            public int gears = 5;
            /// <summary>
            /// After a simulated shift, rpm restarts at gearDownRpm. Their difference divides in
            /// DoEngineAudio, so gearUpRpm must exceed gearDownRpm.
            /// </summary>
            public float gearDownRpm = 2500.0f;
            public float gearUpRpm = 5000.0f;
            [Space(5f)]
            public float gearUpRpmRate = 5.0f;
            public float gearDownRpmRate = 6.0f;
            /// <summary>
            /// Per-second Lerp factors for engine volume rising or falling, applied by
            /// ProcessVolume.
            /// </summary>
            public float volumeChangeRateUp = 48;
            public float volumeChangeRateDown = 16;
            public float driverVolumeChangeRateUp = 48;
            public float driverVolumeChangeRateDown = 16;
        }

        /// <summary>
        /// Turbo whistle, turbo dump and transmission whine settings; all are driven from
        /// DoEngineExtraAudio.
        /// </summary>
        [System.Serializable]
        public class EngineExtras
        {
            public AudioSource turboAudioSource;
            [Space(5f)]
            public AudioClip turboDumpClip;
            [Space(5f)]
            public AudioSource transmissionAudioSource;
            /// <summary>
            /// Compared against the smoothed gear-model rpm, without the throttle boost.
            /// </summary>
            public float turboMinRpm = 3500;
            public float turboMaxRpm = 5500;
            [Range(0.0f, 3.0f)]
            public float turboMinPitch = 0.8f;
            [Range(0.0f, 3.0f)]
            public float turboMaxPitch = 1.5f;
            [Range(0.0f, 1.0f)]
            public float turboMaxVolume = 1.00f;
            public bool turboRequiresThrottle = true;
            /// <summary>
            /// Turbo dump gates: minimum rpm, minimum seconds between dumps, how long throttle must
            /// have been held, and one-shot volume.
            /// </summary>
            public float turboDumpMinRpm = 5000;
            public float turboDumpMinInterval = 2;
            public float turboDumpMinThrottleTime = 0.3f;
            public float turboDumpVolume = 0.5f;
            /// <summary>
            /// Scales the transmission ratio's denominator; a smaller value reaches full whine at
            /// lower wheel speeds.
            /// </summary>
            [Range(0.1f, 1.0f)]
            public float transmissionMaxRatio = 0.9f;
            [Range(0.0f, 3.0f)]
            public float transmissionMinPitch = 0.2f;
            [Range(0.0f, 3.0f)]
            public float transmissionMaxPitch = 1.1f;
            [Range(0.0f, 1.0f)]
            public float transmissionMinVolume = 0.1f;
            [Range(0.0f, 1.0f)]
            public float transmissionMaxVolume = 0.2f;
        }

        /// <summary>
        /// Tire skid, offroad roll and suspension bump settings used by DoTireAudio and
        /// DoWheelBumpAudio.
        /// </summary>
        [System.Serializable]
        public class Wheels
        {
            public AudioSource skidAudioSource;
            [Space(5f)]
            public AudioSource offroadAudioSource;
            [Space(5f)]
            public AudioClip bumpAudioClip;
            /// <summary>
            /// combinedTireSlip below skidMinSlip adds nothing; at skidMaxSlip one wheel adds a
            /// full 1.
            /// </summary>
            public float skidMinSlip = 2f;
            public float skidMaxSlip = 7f;
            [Range(0.0f, 3.0f)]
            public float skidMinPitch = 0.9f;
            /// <summary>
            /// The maximum is below the minimum, so skid pitch drops as slip grows.
            /// </summary>
            [Range(0.0f, 3.0f)]
            public float skidMaxPitch = 0.8f;
            [Range(0.0f, 1.0f)]
            public float skidMaxVolume = 0.75f;
            /// <summary>
            /// Offroad speed range mapped to pitch and volume; below the minimum the sound fades
            /// toward offroadCutoutSpeed.
            /// </summary>
            public float offroadMinSpeed = 1;
            public float offroadMaxSpeed = 20;
            [Range(0.0f, 3.0f)]
            public float offroadMinPitch = 0.3f;
            [Range(0.0f, 3.0f)]
            public float offroadMaxPitch = 2.5f;
            [Range(0.0f, 1.0f)]
            public float offroadMinVolume = 0.3f;
            [Range(0.0f, 1.0f)]
            public float offroadMaxVolume = 0.6f;
            /// <summary>
            /// Downforce increase within one physics step: the trigger threshold and the point of
            /// full volume.
            /// </summary>
            public float bumpMinForceDelta = 2000f;
            public float bumpMaxForceDelta = 18000f;
            [Range(0.0f, 1.0f)]
            public float bumpMinVolume = 0.2f;
            [Range(0.0f, 1.0f)]
            public float bumpMaxVolume = 0.6f;
        }

        /// <summary>
        /// Collision one-shot settings; minSpeed is both the trigger threshold and the start of the
        /// volume and pitch ramp.
        /// </summary>
        [System.Serializable]
        public class Impacts
        {
            [Space(5f)]
            public AudioClip hardImpactAudioClip;
            public AudioClip softImpactAudioClip;
            public float minSpeed = 0.1f;
            public float maxSpeed = 10;
            [Range(0.0f, 3.0f)]
            public float minPitch = 0.3f;
            [Range(0.0f, 3.0f)]
            public float maxPitch = 0.6f;
            /// <summary>
            /// Uniform ± jitter added after the speed-based pitch and volume.
            /// </summary>
            [Range(0.0f, 3.0f)]
            public float randomPitch = 0.2f;
            [Range(0.0f, 1.0f)]
            public float minVolume = 0.7f;
            [Range(0.0f, 1.0f)]
            public float maxVolume = 1.0f;
            [Range(0.0f, 1.0f)]
            public float randomVolume = 0.2f;
        }

        /// <summary>
        /// One shared set of speed, pitch and volume ranges drives both the hard and soft drag
        /// loops.
        /// </summary>
        [System.Serializable]
        public class Drags
        {
            public AudioSource hardDragAudioSource;
            public AudioSource softDragAudioSource;
            [Space(5f)]
            public AudioClip scratchAudioClip;
            public float minSpeed = 2.0f;
            public float maxSpeed = 20.0f;
            [Range(0.0f, 3.0f)]
            public float minPitch = 0.6f;
            [Range(0.0f, 3.0f)]
            public float maxPitch = 0.8f;
            [Range(0.0f, 1.0f)]
            public float minVolume = 0.8f;
            [Range(0.0f, 1.0f)]
            public float maxVolume = 1.0f;
            /// <summary>
            /// Chance per Update that a qualifying hard drag produces a scratch.
            /// </summary>
            public float scratchRandomThreshold = 0.02f;
            public float scratchMinSpeed = 2;
            public float scratchMinInterval = 0.2f;
            [Range(0.0f, 3.0f)]
            public float scratchMinPitch = 0.7f;
            [Range(0.0f, 3.0f)]
            public float scratchMaxPitch = 1.1f;
            [Range(0.0f, 1.0f)]
            public float scratchMinVolume = 0.9f;
            [Range(0.0f, 1.0f)]
            public float scratchMaxVolume = 1.0f;
        }

        /// <summary>
        /// Wind loop settings; speeds are rigidbody velocity magnitudes, and volume starts from 0.
        /// </summary>
        [System.Serializable]
        public class Wind
        {
            public AudioSource windAudioSource;
            public float minSpeed = 3;
            public float maxSpeed = 30;
            [Range(0.0f, 3.0f)]
            public float minPitch = 0.5f;
            [Range(0.0f, 3.0f)]
            public float maxPitch = 1.0f;
            [Range(0.0f, 1.0f)]
            public float maxVolume = 0.5f;
        }

        /// <summary>
        /// Volume and pitch are drawn uniformly from these ranges for each air brake sound.
        /// </summary>
        [System.Serializable]
        public class AirBrake
        {
            public AudioClip brakeAudioClip;
            [Range(0.0f, 3.0f)]
            public float minPitch = 0.7f;
            [Range(0.0f, 3.0f)]
            public float maxPitch = 1.1f;
            [Range(0.0f, 1.0f)]
            public float minVolume = 0.9f;
            [Range(0.0f, 1.0f)]
            public float maxVolume = 1.0f;
        }

        [System.Serializable]
        public class TurnSignal
        {
            public AudioSource turnSignalAudioSource;
            public AudioClip signalTikClip;
            public AudioClip signalTokClip;
            [Range(0.0f, 3.0f)]
            public float minPitch = 0.7f;
            [Range(0.0f, 3.0f)]
            public float maxPitch = 1.1f;
            /// <summary>
            /// Overwritten with driverVolume or the saved default whenever the camera mode changes.
            /// </summary>
            [Range(0.0f, 1.0f)]
            public float volume = 0.5f;
            [Range(0.0f, 1.0f)]
            public float driverVolume = 0.5f;
        }

        /// <summary>
        /// Volume and pitch are drawn from these ranges each time the reverse beep starts.
        /// </summary>
        [System.Serializable]
        public class ReverseSignal
        {
            public AudioSource reverseSignalAudioSource;
            [Range(0.0f, 3.0f)]
            public float minPitch = 0.7f;
            [Range(0.0f, 3.0f)]
            public float maxPitch = 1.1f;
            [Range(0.0f, 1.0f)]
            public float minVolume = 0.3f;
            [Range(0.0f, 1.0f)]
            public float maxVolume = 0.5f;
        }

        /// <summary>
        /// Horn settings. customKlaxonAudio is rebuilt in Awake from the player's audio, replacing
        /// any inspector contents.
        /// </summary>
        [System.Serializable]
        public class Klaxon
        {
            public AudioSource klaxonAudioSource;
            public AudioClip standardKlaxonAudio;
            public AudioClip[] customKlaxonAudio;
            [Range(0.0f, 3.0f)]
            public float minPitch = 0.7f;
            [Range(0.0f, 3.0f)]
            public float maxPitch = 1.1f;
            [Range(0.0f, 1.0f)]
            public float minVolume = 0.3f;
            [Range(0.0f, 1.0f)]
            public float maxVolume = 0.5f;
        }

        [System.Serializable]
        public class Dimmer
        {
            public AudioClip dimmerClip;
            /// <summary>
            /// Swapped with driverDimmerVolume or the saved default on camera changes, and used as
            /// the dimmer one-shot volume.
            /// </summary>
            public float dimmerVolume = 0.6f;
            public float driverDimmerVolume = 0.6f;
        }
    }
}
