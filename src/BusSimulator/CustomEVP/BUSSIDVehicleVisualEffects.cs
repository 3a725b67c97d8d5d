/*
 * Drives the visible state of a player or AI bus: each frame it turns the steering wheel,
 * speedometer and RPM needles from the vehicle controller and engine audio, and on request it
 * switches head, brake, reverse, hazard and turn-signal lamps, swings doors, toggles colliders and
 * swaps rear-view mirror materials and cameras. Lamps work in one of two ways chosen by
 * lightingMode: emission on material slots of bodyRenderer with signal GameObjects switched on and
 * off, or emission on separate renderers. Blinking, door swings, wiper sweeps and rain drops run
 * as coroutines, and the blink handles are kept in fields so a later "off" call can stop them and
 * force the lamp dark. Rain and wipers share one RenderTexture that Drops adds to and SelfDry
 * blits over. OnEnable caches the sibling components that Start and the event handlers read, and
 * the three event listeners added in Start are removed in OnDestroy.
 */
using System;
using BusSimulator.Core;
using BusSimulator.Modules;
using BusSimulator.Vehicle;
using EVP;
using UnityEngine;

namespace BusSimulator.CustomEVP
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Fetches VehicleController, BUSSIDVehicleAudio, MachineController and
    /// BUSSIDVehicleStandardInput with GetComponent, so all of them must sit on the same GameObject
    /// as this component.
    /// </summary>
    public class BUSSIDVehicleVisualEffects : MonoBehaviour
    {
        /// <summary>
        /// GameObject mode drives brake and city lights through material slots of bodyRenderer and
        /// blinks signals by activating turnLeftSignal/turnRightSignal; Emission mode drives the
        /// separate renderers below and blinks by changing their emission.
        /// </summary>
        public enum LightMode
        { GameObject, Emission }

        public enum RearViewMode
        { Shared, Single }

        public GameObject vehicleModel;
        public GameObject vehicleCollider;
        public Camera rearCameraRight;
        public Camera rearCameraLeft;
        public GameObject gps;

        [Header("Steering wheel")] 
        public Transform steeringWheel;
        /// <summary>
        /// Full lock-to-lock turn of the wheel model; Update maps full steering lock to half of
        /// this, so the default 420 gives ±210°.
        /// </summary>
        public float degreesOfRotation = 420;
        /// <summary>
        /// Angle in degrees that both front wheels must pass (positive for a right signal, negative
        /// for a left one) before TrackFrontWheelsAngle may cancel a running signal.
        /// </summary>
        [HideInInspector] public float autoCancelSignalAngle = 30f;

        [HideInInspector] public LightMode lightingMode;

        /// <summary>
        /// Material slot on bodyRenderer used for city lights, read only in GameObject mode.
        /// </summary>
        [HideInInspector] public int cityLightIndex;

        /// <summary>
        /// Material slot on bodyRenderer used for brake lights, read only in GameObject mode.
        /// </summary>
        [HideInInspector] public int brakeLightIndex;

        [HideInInspector] public GameObject nearLight;
        [HideInInspector] public GameObject farLight;
        [HideInInspector] public Renderer bodyRenderer;

        [HideInInspector] public GameObject turnRightSignal;
        [HideInInspector] public GameObject turnLeftSignal;

        [HideInInspector] public Renderer cityLight;
        [HideInInspector] public Renderer brakeLight;
        [HideInInspector] public Renderer frontReverse;
        [HideInInspector] public Renderer rearReverse;
        [HideInInspector] public Renderer frontHazard;
        [HideInInspector] public Renderer rearHazard;

        [Header("Vehicle Doors")] public GameObject frontDoor;
        public GameObject rearDoor;
        public GameObject frontDoorPoint;
        public GameObject rearDoorPoint;
        public GameObject frontStairPoint;
        public GameObject rearStairsPoint;
        public Animator doorAnimator;
        /// <summary>
        /// Animator bool that ToggleDoors writes; it receives the negation of the open argument.
        /// </summary>
        public const string DoorAnimParamIsOpen = "isDoorOpen";

        #region DOOR TIMER PROPERTIES
        /// <summary>
        /// Progress of a coroutine door swing from 0 to 1, used directly as the lerp factor and
        /// reset to 0 when the swing ends.
        /// </summary>
        private float doorTimer = 0f;
        public float DoorTimer => doorTimer;
        #endregion

        [Header("Wipers")] public GameObject leftWiper;
        public GameObject rightWiper;

        /// <summary>
        /// Drops indexes entries 0, 1 and 2 for light, medium and heavy rain, so at least three
        /// textures are needed.
        /// </summary>
        public Texture2D[] rainDropsDensityTextures;
        public AnimationCurve rTurnCurve;
        public AnimationCurve lTurnCurve;
        /// <summary>
        /// End rotation handed to the right wiper's Wiper object together with rTurnCurve.
        /// </summary>
        public Vector3 rLocalRotationEnd;
        public Vector3 lLocalRotationEnd;
        /// <summary>
        /// Cleared once by InitWiper, then written by Drops (new drops, pass 0) and SelfDry (pass
        /// 1) for as long as the coroutines run.
        /// </summary>
        public RenderTexture rainDropsBuffer;
        
        public Material rainDropMaterial;
        public Material rainClearMaterial;

        [Header("Speedometer")] 
        public Transform speedometer;
        /// <summary>
        /// Each component greater than zero selects a local Euler axis that receives the needle
        /// angle; more than one axis may be set and all get the same value.
        /// </summary>
        public Vector3 speedoActiveAxis;
        public float speedoMinValue;
        public float speedoMaxValue;
        /// <summary>
        /// Degrees of needle travel per km/h after speedMarkup; with a step of 2, 50 km/h moves the
        /// needle 100° past speedoMinValue.
        /// </summary>
        public float speedoStep;

        [Header("RPM")] 
        public Transform rpm;
        public Vector3 rpmActiveAxis;
        public float rpmMinValue;
        public float rpmMaxValue;
        /// <summary>
        /// Degrees of needle travel per engine RPM; with 0.1, 2000 RPM moves the needle 200° past
        /// rpmMinValue.
        /// </summary>
        public float rpmStep;

        private EVP.VehicleController m_vehicle;
        private BUSSIDVehicleAudio m_audio;
        private MachineController m_machineController;
        private BUSSIDRain m_rainmanager;
        private BUSSIDVehicleStandardInput m_vehicleStandardInput;
        private StrobesController m_strobesController;
        #region MATERIAL COLOR
        /// <summary>
        /// Filled in Start with the left wiper at index 0 and the right at index 1; InitWiper and
        /// SelfDry both iterate it.
        /// </summary>
        List<Wiper> wipers = new List<Wiper>();
        
        /// <summary>
        /// Renderers taken from the signal GameObjects in OnEnable, only in Emission mode; they
        /// stay null in GameObject mode.
        /// </summary>
        Renderer leftSignal;
        Renderer rightSignal;
        
        /// <summary>
        /// Each handle is non-null while its blink coroutine runs; the matching "off" branch stops
        /// it, darkens the lamp and sets it back to null.
        /// </summary>
        Coroutine rightLampCoroutine;
        Coroutine leftLampCoroutine;
        Coroutine hazardLampCoroutine;

        /// <summary>
        /// Emission multipliers keyed "Off", "Tail" and "On" (0, 0.6 and 1). Blink code reads "On"
        /// and "Off" with the indexer, so these keys must exist before any signal is turned on.
        /// </summary>
        Dictionary<string, float> LightEmission = new Dictionary<string, float>();
        #endregion

        #region SIGNAL SYSTEM PROPERTIES
        /// <summary>
        /// A single handle shared by the left and right signals; the "off" branch of either one
        /// stops whichever tracker was started last.
        /// </summary>
        private Coroutine trackWheelCoroutine;
        #endregion

        #region REARVIEW MIRROR PROPERTIES
        [HideInInspector] public MeshRenderer bodyMeshRenderer;
        [HideInInspector] public int leftRearviewMatIndex;
        [HideInInspector] public int rightRearviewMatIndex;
        [HideInInspector] public Renderer rearMirrorLeft;
        [HideInInspector] public Renderer rearMirrorRight;
        
        [Header("Rearview Settings")]
        public RearViewMode rearViewMode = RearViewMode.Shared;
        public Material leftRearviewEnabledMat;
        public Material rightRearviewEnabledMat;
        public Material leftRearviewDisabledMat;
        public Material rightRearviewDisabledMat;
        
        /// <summary>
        /// Runtime material clones made by ShutdownMirror; this component owns them and destroys
        /// them when they are replaced and in OnDestroy.
        /// </summary>
        private Material shutDownLeftMat;
        private Material shutDownRightMat;
        /// <summary>
        /// Set by ShutdownMirror and never cleared here; while true, EnableRearviewMirror returns
        /// without touching mirrors or cameras.
        /// </summary>
        private bool isMirrorShuttedDown;

        #endregion
        #region INDICATORS

        [HideInInspector] public GameObject fuelIndicator;
        [HideInInspector] public GameObject nearLightIndicator;
        [HideInInspector] public GameObject farlightIndicator;
        [HideInInspector] public GameObject hazardIndicator;
        [HideInInspector] public GameObject parkIndicator;
        [HideInInspector] public GameObject doorIndicator;
        [HideInInspector] public GameObject leftSignIndicator;
        [HideInInspector] public GameObject rightSignIndicator;

        #endregion
        /// <summary>
        /// Bookkeeping list that outside callers fill and empty; List.Remove drops only the first
        /// matching entry, so a collider added twice must be removed twice before the count falls.
        /// </summary>
        private List<Collider> colliderList = new List<Collider>();

        /// <summary>
        /// Seconds elapsed in the current wiper sweep, running from 0 up to fullAnimationTime.
        /// </summary>
        public float animTime = 0f;

        /// <summary>
        /// Enum value derived in OnRainDropped from the event's position in the rain manager's
        /// state array.
        /// </summary>
        private BUSSIDRain.State rainDropState;
        private bool isRainDropped = false;
        /// <summary>
        /// True while the windshield is under a roof; Drops then adds no new drops, although drying
        /// continues.
        /// </summary>
        private bool isCoveredFromRain = false;

        /// <summary>
        /// Relies on OnEnable having already cached m_machineController, which Unity guarantees by
        /// calling OnEnable before Start.
        /// </summary>
        private void Start()
        {
            EventManager.AddListener<GameplayEvent.VehicleCameraChanged>(OnVehicleCameraChanged);
            EventManager.AddListener<GameplayEvent.RainDropped>(OnRainDropped);
            EventManager.AddListener<GameplayEvent.RoofAroundWindshield>(OnCoveredFromRain);

            // Both branches add the same three keys. Start runs once per component, so
            // Dictionary.Add never meets a duplicate key here.
            if (lightingMode == LightMode.GameObject)
            {
                LightEmission.Add("Off", 0);
                LightEmission.Add("Tail", 0.6f);
                LightEmission.Add("On", 1f);
            }
            else
            {
                LightEmission.Add("Off", 0);
                LightEmission.Add("Tail", 0.6f);
                LightEmission.Add("On", 1f);
            }

            // Only the controllable bus applies the player's mirror settings; EnableRearviewMirror
            // repeats this check itself.
            if (m_machineController.standardInput.IsControllable)
            {
                EnableRearviewMirror(
                    GameController.Instance.player.settings.leftRearView,
                    GameController.Instance.player.settings.rightRearView
                );
            }

            wipers.Clear();
            wipers.Add(new Wiper(this, leftWiper.transform, lTurnCurve, lLocalRotationEnd, "_LWiper"));
            wipers.Add(new Wiper(this, rightWiper.transform, rTurnCurve, rLocalRotationEnd, "_RWiper"));

            // MirrorCamera is added at runtime, with num 0 for the left camera and 1 for the
            // right.
            if (rearCameraLeft)
            {
                rearCameraLeft.gameObject.AddComponent<MirrorCamera>().num = 0;
            }

            if (rearCameraRight)
            {
                rearCameraRight.gameObject.AddComponent<MirrorCamera>().num = 1;
            }
        }

        /// <summary>
        /// Removing the listeners stops the event manager from calling into a destroyed component.
        /// The mirror clones are destroyed here because materials made with new Material are not
        /// freed together with the GameObject.
        /// </summary>
        private void OnDestroy()
        {
            EventManager.RemoveListener<GameplayEvent.VehicleCameraChanged>(OnVehicleCameraChanged);
            EventManager.RemoveListener<GameplayEvent.RainDropped>(OnRainDropped);
            EventManager.RemoveListener<GameplayEvent.RoofAroundWindshield>(OnCoveredFromRain);

            if (shutDownLeftMat != null)
            {
                Destroy(shutDownLeftMat);
            }

            if (shutDownRightMat != null)
            {
                Destroy(shutDownRightMat);
            }
        }

        /// <summary>
        /// Rear cameras run only in driver view and then follow the player's left and right
        /// rear-view settings; any other view turns both off. Buses that are not controllable
        /// ignore the event.
        /// </summary>
        private void OnVehicleCameraChanged(GameplayEvent.VehicleCameraChanged evt)
        {
            if (!m_machineController.standardInput.IsControllable)
            {
                return;
            }

            if (evt.mode == BUSSIDVehicleCameraController.Mode.DriverView)
            {
                if (rearCameraLeft != null)
                    rearCameraLeft.gameObject.SetActive(GameController.Instance.player.settings.leftRearView);

                if (rearCameraRight != null)
                    rearCameraRight.gameObject.SetActive(GameController.Instance.player.settings.rightRearView);
            }
            else
            {
                if (rearCameraLeft != null)
                    rearCameraLeft.gameObject.SetActive(false);

                if (rearCameraRight != null)
                    rearCameraRight.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Runs before Start and again on every re-enable, so the component cache is refreshed and
        /// a new InitWiper coroutine starts each time.
        /// </summary>
        private void OnEnable()
        {
            m_vehicle = GetComponent<EVP.VehicleController>();
            m_audio = GetComponent<BUSSIDVehicleAudio>();
            m_machineController = GetComponent<MachineController>();
            m_vehicleStandardInput = GetComponent<BUSSIDVehicleStandardInput>();
            m_strobesController = StrobesController.SetupController(this);

            // Turning on the _EMISSION keyword lets later _EmissionColor writes take effect in
            // shaders that gate emission on it. Reading renderer.materials gives the renderer its
            // own material instances, so these changes stay off the shared assets.
            if (lightingMode == LightMode.GameObject)
            {
                EnableMaterial(bodyRenderer, "_EMISSION", brakeLightIndex);
                EnableMaterial(bodyRenderer, "_EMISSION", cityLightIndex);
            }
            else
            {
                // Emission mode needs each signal GameObject to carry a Renderer; GetComponent
                // returns null otherwise and the EnableMaterial calls below would fail.
                leftSignal = turnLeftSignal.GetComponent<Renderer>();
                rightSignal = turnRightSignal.GetComponent<Renderer>();
                
                EnableMaterial(cityLight, "_EMISSION");
                EnableMaterial(brakeLight, "_EMISSION");
                
                EnableMaterial(leftSignal, "_EMISSION");
                EnableMaterial(rightSignal, "_EMISSION");
                
                EnableMaterial(frontReverse, "_EMISSION");
                EnableMaterial(rearReverse, "_EMISSION");
                
                EnableMaterial(frontHazard, "_EMISSION");
                EnableMaterial(rearHazard, "_EMISSION");
            }
            
            StartCoroutine(InitWiper());
        }

        /// <summary>
        /// Half of one blink cycle, shared by every instance: 0.18 s on and 0.18 s off gives about
        /// 2.8 flashes per second.
        /// </summary>
        private static WaitForSeconds waitforseconds = new WaitForSeconds(0.18f);

        private void Update()
        {
            if (steeringWheel != null)
            {
                Vector3 steerAngle = steeringWheel.localEulerAngles;
                // Only z is overwritten. With 420° of rotation and the wheels at 15° out of a 30°
                // maximum: 0.5 × 420 × 0.5 = 105°.
                steerAngle.z = 0.5f * degreesOfRotation * m_vehicle.steerAngle / m_vehicle.maxSteerAngle;
                steeringWheel.localEulerAngles = steerAngle;
            }

            if (speedometer != null && GameController.Instance != null)
            {
                // m/s × 3.6 gives km/h, which is scaled by the game's speed markup and made
                // positive so reversing still moves the needle forward. At 10 m/s, markup 1 and
                // step 2: 10 × 3.6 × 2 = 72°, added to speedoMinValue and clamped to
                // speedoMaxValue.
                float mySpeed = Mathf.Abs(m_vehicle.speed * 3.6f * GameController.Instance.speedMarkup) * speedoStep;
                Vector3 speedometerAngle = speedometer.localEulerAngles;

                if (speedoActiveAxis.x > 0)
                {
                    speedometerAngle.x = Mathf.Clamp(speedoMinValue + mySpeed, speedoMinValue, speedoMaxValue);
                }

                if (speedoActiveAxis.y > 0)
                {
                    speedometerAngle.y = Mathf.Clamp(speedoMinValue + mySpeed, speedoMinValue, speedoMaxValue);
                }

                if (speedoActiveAxis.z > 0)
                {
                    speedometerAngle.z = Mathf.Clamp(speedoMinValue + mySpeed, speedoMinValue, speedoMaxValue);
                }

                speedometer.localEulerAngles = speedometerAngle;
            }

            if (rpm != null)
            {
                // Same mapping as the speedometer, using the audio component's simulated RPM; at
                // 1500 RPM and step 0.1 the needle sits 150° past rpmMinValue, limited to
                // rpmMaxValue.
                float myEngineRPM = Mathf.Abs(m_audio.simulatedEngineRpm) * rpmStep;
                Vector3 rpmAngle = rpm.localEulerAngles;

                if (rpmActiveAxis.x > 0)
                {
                    rpmAngle.x = Mathf.Clamp(rpmMinValue + myEngineRPM, rpmMinValue, rpmMaxValue);
                }

                if (rpmActiveAxis.y > 0)
                {
                    rpmAngle.y = Mathf.Clamp(rpmMinValue + myEngineRPM, rpmMinValue, rpmMaxValue);
                }

                if (rpmActiveAxis.z > 0)
                {
                    rpmAngle.z = Mathf.Clamp(rpmMinValue + myEngineRPM, rpmMinValue, rpmMaxValue);
                }

                rpm.localEulerAngles = rpmAngle;
            }
        }

        /// <summary>
        /// Passes the cached strobe controller, which may be null, to the helper together with the
        /// requested state.
        /// </summary>
        public void SetStrobes(bool isOn = true)
        {
            StobesControllerUtil.SetEnabledStateIfNotNull(m_strobesController, isOn);
        }

        /// <summary>
        /// False when StrobesController.SetupController returned no controller or the controller
        /// reports it has no elements.
        /// </summary>
        public bool HaveAnyStrobeElement()
        {
            return m_strobesController != null && !m_strobesController.isEmpty;
        }

        #region HL/TL SETTINGS

        /// <summary>
        /// The value scales white emission; 1 is full brightness and 0 is dark. In GameObject mode
        /// only the brakeLightIndex slot of bodyRenderer changes.
        /// </summary>
        public void SetBrakeLights(float value)
        {
            if (lightingMode == LightMode.GameObject)
            {
                bodyRenderer.materials[brakeLightIndex].SetColor("_EmissionColor", Color.white * value);
            }
            else
            {
                TurnLightEmission(brakeLight, value);
            }
        }

        /// <summary>
        /// Looks the name up in LightEmission ("Tail" gives 0.6); a name that is not a key leaves
        /// the light unchanged.
        /// </summary>
        public void SetBrakeLights(string type)
        {
            float val = 0.0f;
            if (LightEmission.TryGetValue(type, out val))
            {
                if (lightingMode == LightMode.GameObject)
                {
                    bodyRenderer.materials[brakeLightIndex].SetColor("_EmissionColor", Color.white * val);
                }
                else
                {
                    TurnLightEmission(brakeLight, val);
                }
            }
        }

        /// <summary>
        /// In Emission mode the front reverse renderer gets the same level as the city lights.
        /// </summary>
        public void SetCityLights(float value)
        {
            if (lightingMode == LightMode.GameObject)
            {
                bodyRenderer.materials[cityLightIndex].SetColor("_EmissionColor", Color.white * value);
            }
            else
            {
                TurnLightEmission(cityLight, value);
                TurnLightEmission(frontReverse, value);
            }
        }

        /// <summary>
        /// Unknown names are ignored, as in the brake-light overload.
        /// </summary>
        public void SetCityLights(string type)
        {
            float val = 0.0f;
            if (LightEmission.TryGetValue(type, out val))
            {
                if (lightingMode == LightMode.GameObject)
                {
                    bodyRenderer.materials[cityLightIndex].SetColor("_EmissionColor", Color.white * val);
                }
                else
                {
                    TurnLightEmission(cityLight, val);
                    TurnLightEmission(frontReverse, val);
                }
            }
        }

        #endregion

        /// <summary>
        /// Picks the lamp method that matches lightingMode and passes the same state to the strobe
        /// controller on every call, whether the lamp is turned on or off.
        /// </summary>
        public void TurnSignal(VehicleState state, bool on, bool sounding = true)
        {
            if (lightingMode == LightMode.GameObject)
            {
                TurnSignalGameObjectBased(state, on, sounding);
            }
            else
            {
                TurnSignalEmissionBased(state, on, sounding);
            }
            
            StobesControllerUtil.SetStateIfNotNULL(m_strobesController, state, on);
        }

        /// <summary>
        /// Each "on" call starts new coroutines and each "off" call stops whatever the stored
        /// handles point to, so calls need to come in on/off pairs for each state.
        /// </summary>
        private void TurnSignalEmissionBased(VehicleState state, bool on, bool sounding)
        {
            if (state == VehicleState.SIGNAL_LEFT)
            {
                if (on)
                {
                    leftLampCoroutine = StartCoroutine(LightBlinking(leftSignal, sounding, leftSignIndicator, 0));

                    // Left and right signals also start the auto-cancel tracker; hazards do not.
                    trackWheelCoroutine = StartCoroutine(TrackFrontWheelsAngle(state));
                }
                else
                {
                    if (leftLampCoroutine != null)
                    {
                        StopCoroutine(leftLampCoroutine);

                        // A stopped blink may be frozen in its lit phase, so the lamp is forced to
                        // "Off" and the dashboard indicator hidden.
                        TurnLightEmission(leftSignal, LightEmission["Off"]);
                        leftSignIndicator.SetActive(false);
                        leftLampCoroutine = null;
                    }

                    if (trackWheelCoroutine != null)
                    {
                        StopCoroutine(trackWheelCoroutine);
                        trackWheelCoroutine = null;
                    }
                }
            }

            if (state == VehicleState.SIGNAL_RIGHT)
            {
                if (on)
                {
                    rightLampCoroutine = StartCoroutine(LightBlinking(rightSignal, sounding, rightSignIndicator, 0));

                    trackWheelCoroutine = StartCoroutine(TrackFrontWheelsAngle(state));
                }
                else
                {
                    if (rightLampCoroutine != null)
                    {
                        StopCoroutine(rightLampCoroutine);

                        TurnLightEmission(rightSignal, LightEmission["Off"]);
                        rightSignIndicator.SetActive(false);
                        rightLampCoroutine = null;
                    }

                    if (trackWheelCoroutine != null)
                    {
                        StopCoroutine(trackWheelCoroutine);
                        trackWheelCoroutine = null;
                    }
                }
            }

            if (state == VehicleState.SIGNAL_HAZARD)
            {
                if (on)
                {
                    // Hazards run three coroutines: the hazard lamps as one group, plus both side
                    // signals with their dashboard indicators.
                    hazardLampCoroutine = StartCoroutine(LightBlinking(new[] {frontHazard, rearHazard}, sounding, 0));
                    leftLampCoroutine = StartCoroutine(LightBlinking(leftSignal, sounding, leftSignIndicator, 0));
                    rightLampCoroutine = StartCoroutine(LightBlinking(rightSignal, sounding, rightSignIndicator, 0));
                }
                else
                {
                    if (hazardLampCoroutine != null)
                    {
                        StopCoroutine(hazardLampCoroutine);

                        TurnLightEmission(frontHazard, LightEmission["Off"]);
                        TurnLightEmission(rearHazard, LightEmission["Off"]);
                        // The left and right stop branches below only darken their lamps, so both
                        // dashboard indicators are hidden here.
                        rightSignIndicator.SetActive(false);
                        leftSignIndicator.SetActive(false);
                        hazardLampCoroutine = null;
                    }

                    if (leftLampCoroutine != null)
                    {
                        StopCoroutine(leftLampCoroutine);

                        TurnLightEmission(leftSignal, LightEmission["Off"]);
                        leftLampCoroutine = null;
                    }

                    if (rightLampCoroutine != null)
                    {
                        StopCoroutine(rightLampCoroutine);

                        TurnLightEmission(rightSignal, LightEmission["Off"]);
                        rightLampCoroutine = null;
                    }
                }
            }

            // Reverse lamps stay steady rather than blinking; a missing rear reverse renderer is
            // logged as an error and nothing else changes.
            if (state == VehicleState.SIGNAL_REVERSE)
            {
                if (rearReverse != null)
                {
                    if (LightEmission.ContainsKey("On") && LightEmission.ContainsKey("Off"))
                    {
                        TurnLightEmission(rearReverse, on ? LightEmission["On"] : LightEmission["Off"]);
                    }
                }
                else
                {
                    Debug.LogError("Rear Reverse Light is missing!");
                }
            }
        }

        /// <summary>
        /// In this mode a lamp is lit when its GameObject is active, so stopping a blink sets it
        /// inactive (on is false there).
        /// </summary>
        private void TurnSignalGameObjectBased(VehicleState state, bool on, bool sounding = true)
        {
            if (state == VehicleState.SIGNAL_LEFT)
            {
                if (on)
                {
                    leftLampCoroutine = StartCoroutine(LightBlinking(turnLeftSignal, sounding));

                    trackWheelCoroutine = StartCoroutine(TrackFrontWheelsAngle(state));
                }
                else
                {
                    if (leftLampCoroutine != null)
                    {
                        StopCoroutine(leftLampCoroutine);
                        turnLeftSignal.SetActive(on);
                        leftLampCoroutine = null;
                    }

                    if (trackWheelCoroutine != null)
                    {
                        StopCoroutine(trackWheelCoroutine);
                        trackWheelCoroutine = null;
                    }
                }
            }

            if (state == VehicleState.SIGNAL_RIGHT)
            {
                if (on)
                {
                    rightLampCoroutine = StartCoroutine(LightBlinking(turnRightSignal, sounding));

                    trackWheelCoroutine = StartCoroutine(TrackFrontWheelsAngle(state));
                }
                else
                {
                    if (rightLampCoroutine != null)
                    {
                        StopCoroutine(rightLampCoroutine);
                        turnRightSignal.SetActive(on);
                        rightLampCoroutine = null;
                    }

                    if (trackWheelCoroutine != null)
                    {
                        StopCoroutine(trackWheelCoroutine);
                        trackWheelCoroutine = null;
                    }
                }
            }

            if (state == VehicleState.SIGNAL_HAZARD)
            {
                if (on)
                {
                    leftLampCoroutine = StartCoroutine(LightBlinking(turnLeftSignal, sounding));
                    rightLampCoroutine = StartCoroutine(LightBlinking(turnRightSignal, sounding));
                }
                else
                {
                    if (leftLampCoroutine != null)
                    {
                        StopCoroutine(leftLampCoroutine);
                        turnLeftSignal.SetActive(on);
                        leftLampCoroutine = null;
                    }

                    if (rightLampCoroutine != null)
                    {
                        StopCoroutine(rightLampCoroutine);
                        turnRightSignal.SetActive(on);
                        rightLampCoroutine = null;
                    }
                }
            }

            // Reverse shows both signal objects steadily for as long as it is on.
            if (state == VehicleState.SIGNAL_REVERSE)
            {
                turnLeftSignal.SetActive(on);
                turnRightSignal.SetActive(on);
            }
        }

        /// <summary>
        /// Flips the object's current active state, so the first phase is the opposite of whatever
        /// was showing; the audio receives the new state.
        /// </summary>
        private IEnumerator LightBlinking(GameObject light, bool sounding)
        {
            while (true)
            {
                light.SetActive(!light.activeSelf);
                if (sounding)
                {
                    m_audio.DoSignalsAudio(light.activeSelf);
                }

                yield return waitforseconds;
            }
        }

        /// <summary>
        /// The phase starts at false and is flipped before use, so the first tick lights the lamp.
        /// The dashboard indicator follows the lamp. The loop never ends by itself and stops only
        /// through StopCoroutine.
        /// </summary>
        private IEnumerator LightBlinking(Renderer light, bool sounding, GameObject indicator, int materialIndex = 0)
        {
            bool current = false;

            while (true)
            {
                current = !current;

                if (current)
                {
                    TurnLightEmission(light, LightEmission["On"]);
                }
                else
                {
                    TurnLightEmission(light, LightEmission["Off"]);
                }

                indicator.SetActive(current);
                if (sounding)
                {
                    m_audio.DoSignalsAudio(current);
                }

                yield return waitforseconds;
            }
        }

        /// <summary>
        /// All renderers in the array blink in step with each other; no dashboard indicator is
        /// driven.
        /// </summary>
        private IEnumerator LightBlinking(Renderer[] lights, bool sounding, int materialIndex = 0)
        {
            bool current = false;

            current = false;
            while (true)
            {
                current = !current;

                foreach (var light in lights)
                {
                    if (current)
                    {
                        TurnLightEmission(light, LightEmission["On"]);
                    }
                    else
                    {
                        TurnLightEmission(light, LightEmission["Off"]);
                    }
                }

                if (sounding)
                {
                    m_audio.DoSignalsAudio(current);
                }

                yield return waitforseconds;
            }
        }

        /// <summary>
        /// A negative index writes every material slot, and any other index writes one slot (an
        /// index out of range throws). Color × float scales all four channels, so 0.6 gives (0.6,
        /// 0.6, 0.6, 0.6).
        /// </summary>
        public void TurnLightEmission(Renderer renderer, float emission, int index = -1)
        {
            if (index < 0)
            {
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    renderer.materials[i].SetColor("_EmissionColor", Color.white * emission);
                }
            }
            else
            {
                renderer.materials[index].SetColor("_EmissionColor", Color.white * emission);
            }
        }

        /// <summary>
        /// Same slot rule as TurnLightEmission: a negative index enables the keyword on all
        /// materials of the renderer.
        /// </summary>
        public void EnableMaterial(Renderer renderer, string keyword, int index = -1)
        {
            if (index < 0)
            {
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    renderer.materials[i].EnableKeyword(keyword);
                }
            }
            else
            {
                renderer.materials[index].EnableKeyword(keyword);
            }
        }

        /// <summary>
        /// open = true swings the doors from 100° to 0°, and false swings them from 0° to 100°.
        /// With an Animator present, only its bool changes, set to the negation of open. The strobe
        /// controller is told in either case.
        /// </summary>
        public void ToggleDoors(bool open)
        {
            float fromAngle = open ? 100 : 0;
            float toAngle = open ? 0 : 100;

            if (doorAnimator != null)
            {
                doorAnimator.SetBool(DoorAnimParamIsOpen, !open);
            }
            else
            {
                StartCoroutine(this.ToggleDoors(fromAngle, toAngle));
            }
            
            StobesControllerUtil.SetDoorIfNotNULL(m_strobesController, open);
        }

        /// <summary>
        /// doorTimer grows by frame time and is used directly as the lerp factor, so a swing lasts
        /// about one second; halfway through an opening, LerpAngle(100, 0, 0.5) = 50°. Only the
        /// local Y angle changes.
        /// </summary>
        private IEnumerator ToggleDoors(float fromAngle, float toAngle)
        {
            while(doorTimer < 1)
            {
                doorTimer += Time.deltaTime;

                frontDoor.transform.localEulerAngles = new Vector3(frontDoor.transform.localEulerAngles.x,
                    Mathf.LerpAngle(fromAngle, toAngle, doorTimer),
                    frontDoor.transform.localEulerAngles.z);

                rearDoor.transform.localEulerAngles = new Vector3(rearDoor.transform.localEulerAngles.x,
                    Mathf.LerpAngle(fromAngle, toAngle, doorTimer),
                    rearDoor.transform.localEulerAngles.z);

                yield return null;
            }
            // Reset so the next swing starts at 0.
            doorTimer = 0;
        }

        /// <summary>
        /// Each call flips the visibility of the body and the steering wheel, so repeated calls
        /// make the bus flash; EnableColliderWithTrafficCar makes both visible again.
        /// </summary>
        public void BlinkVehicleModel()
        {
            vehicleModel.SetActive(!vehicleModel.activeSelf);
            steeringWheel.gameObject.SetActive(!steeringWheel.gameObject.activeSelf);
        }

        /// <summary>
        /// Runs only while the collider is active, so repeated calls do nothing more.
        /// Physics.IgnoreLayerCollision works on whole layers and affects every object on the
        /// Traffic AI and Player layers, not just this bus.
        /// </summary>
        public void DisableColliderWithTrafficCar()
        {
            if (vehicleCollider.activeSelf)
            {
                vehicleCollider.SetActive(false);
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Traffic AI"), LayerMask.NameToLayer("Player"), true);
            }
        }

        /// <summary>
        /// Restores model, wheel, collider and layer collisions with no check, so it can be called
        /// whatever state the bus is in.
        /// </summary>
        public void EnableColliderWithTrafficCar()
        {
            vehicleModel.SetActive(true);
            steeringWheel.gameObject.SetActive(true);
            vehicleCollider.SetActive(true);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Traffic AI"), LayerMask.NameToLayer("Player"), false);
        }

        public void AddColliderList(Collider target)
        {
            colliderList.Add(target);
        }

        public void RemoveColliderList(Collider target)
        {
            colliderList.Remove(target);
        }

        public int CountColliderList()
        {
            return colliderList.Count;
        }

        /// <summary>
        /// Clears the drop buffer with pass 0 of rainClearMaterial and starts the drop and drying
        /// loops. It then sweeps the wipers over fullAnimationTime for as long as the wiper mode is
        /// not Off, pausing 1 s between sweeps in Intermittent mode.
        /// </summary>
        private IEnumerator InitWiper()
        {
            Graphics.Blit(null, rainDropsBuffer, rainClearMaterial, 0);

            StartCoroutine(Drops());
            StartCoroutine(SelfDry());

            while (true)
            {
                // Polled once per frame, so the wipers start on the frame after the mode leaves
                // Off.
                while (m_machineController.wiperMode == MachineController.Wiper.Off)
                {
                    yield return null;
                }

                animTime = 0;
                while (animTime < fullAnimationTime)
                {
                    animTime += Time.deltaTime;
                    // The clamp makes the last frame of a sweep pass exactly 1 to the wipers; with
                    // a 2 s sweep, 0.5 s in gives 0.25.
                    animTime = Mathf.Clamp(animTime, 0, fullAnimationTime);
                    float animDelta = animTime / fullAnimationTime;

                    foreach (Wiper wiper in wipers)
                    {
                        wiper.Update(animDelta);
                    }

                    yield return null;
                }

                // The mode is read only after a sweep ends, so a change during a sweep takes
                // effect when that sweep is done.
                if (m_machineController.wiperMode == MachineController.Wiper.Intermittent)
                {
                    yield return new WaitForSeconds(1f);
                }
                else
                {
                    yield return null;
                }
            }
        }

        private void OnRainDropped(GameplayEvent.RainDropped e)
        {
            // The enum comes from the position of the event's state in rainStates, so that array's
            // order must match the BUSSIDRain.State order; a state not found gives index -1, which
            // is cast as is.
            rainDropState = (BUSSIDRain.State)Array.IndexOf(GameController.Instance.todController.rainManager.rainStates, e.rainState);

            if (rainDropState == BUSSIDRain.State.Stop)
            {
                isRainDropped = false;
            }
            else
            {
                isRainDropped = true;
            }
        }

        /// <summary>
        /// Follows the roof's enter and exit events for the windshield.
        /// </summary>
        private void OnCoveredFromRain(GameplayEvent.RoofAroundWindshield e)
        {
            if (e.isEnter)
            {
                isCoveredFromRain = true;
            }
            else
            {
                isCoveredFromRain = false;
            }
        }

        /// <summary>
        /// Loops for the life of the component. While rain falls on an uncovered windshield, it
        /// picks a drop texture by intensity, waits 0.1 s (light) or 0.05 s (medium, heavy), then
        /// blits new drops into the buffer. Otherwise it only sets the drying rate and waits 0.1 s.
        /// </summary>
        private IEnumerator Drops()
        {
            while (true)
            {
                // Default drying rate; light rain lowers it to 0.003, and medium and heavy rain
                // keep 0.005.
                float dryForce = 0.005f;
                if (isRainDropped && !isCoveredFromRain)
                {
                    switch (rainDropState)
                    {
                        case BUSSIDRain.State.RainLight:
                            dryForce = 0.003f;
                            rainDropMaterial.SetTexture("_RainTex", rainDropsDensityTextures[0]);
                            yield return new WaitForSeconds(0.1f);
                            break;

                        case BUSSIDRain.State.RainMedium:
                            rainDropMaterial.SetTexture("_RainTex", rainDropsDensityTextures[1]);
                            yield return new WaitForSeconds(0.05f);
                            break;

                        case BUSSIDRain.State.RainHeavy:
                            rainDropMaterial.SetTexture("_RainTex", rainDropsDensityTextures[2]);
                            yield return new WaitForSeconds(0.05f);
                            break;
                    }

                    rainDropMaterial.SetFloat("_DryForce", dryForce);
                    // A random texture offset on each blit places the drops in a different spot
                    // every time.
                    Vector4 randomDropsShift = new Vector4(UnityEngine.Random.value, UnityEngine.Random.value, 0f, 0f);
                    rainDropMaterial.SetVector("_RainTexShift", randomDropsShift);
                    Graphics.Blit(null, rainDropsBuffer, rainDropMaterial, 0);
                }
                else
                {
                    rainDropMaterial.SetFloat("_DryForce", dryForce);
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }

        /// <summary>
        /// Every 0.06 s the controllable bus pushes its wiper state to the shader, then pass 1 of
        /// rainDropMaterial is blitted over the buffer whatever the bus; that material carries the
        /// _DryForce last set by Drops.
        /// </summary>
        private IEnumerator SelfDry()
        {
            WaitForSeconds interval = new WaitForSeconds(0.06f);
            while (true)
            {
                yield return interval;
                if(m_vehicleStandardInput.IsControllable)
                {
                    foreach (Wiper wiper in wipers)
                    {
                        wiper.UpdateShader();
                    }
                }
                
                Graphics.Blit(null, rainDropsBuffer, rainDropMaterial, 1);
            }
        }

        /// <summary>
        /// For each mirror renderer present: destroy the previous clone, clone the disabled
        /// material, destroy the renderer's current material instances and replace them with the
        /// single clone. Setting isMirrorShuttedDown then keeps EnableRearviewMirror from undoing
        /// this.
        /// </summary>
        public void ShutdownMirror()
        {
            if (rearMirrorLeft != null)
            {
                if (shutDownLeftMat != null)
                {
                    Destroy(shutDownLeftMat);
                }

                shutDownLeftMat = new Material(leftRearviewDisabledMat);

                for (int i = 0; i < rearMirrorLeft.materials.Length; i++)
                {
                    Destroy(rearMirrorLeft.materials[i]);
                }

                rearMirrorLeft.materials = new[] {shutDownLeftMat};
                Debug.Log("Set left material jadi kosong " + gameObject.name);
            }

            if (rearMirrorRight != null)
            {
                if (shutDownRightMat != null)
                {
                    Destroy(shutDownRightMat);
                }

                shutDownRightMat = new Material(rightRearviewDisabledMat);

                for (int i = 0; i < rearMirrorRight.materials.Length; i++)
                {
                    Destroy(rearMirrorRight.materials[i]);
                }
                
                rearMirrorRight.materials = new[] {shutDownRightMat};
                Debug.Log("Set right material jadi kosong " + gameObject.name);
            }

            isMirrorShuttedDown = true;
        }

        /// <summary>
        /// Skipped for buses that are not controllable and after ShutdownMirror. Otherwise each
        /// side gets its enabled or disabled material, and its camera runs only if that side is
        /// active and the main camera is in driver view.
        /// </summary>
        public void EnableRearviewMirror(bool leftMirrorActive, bool rightMirrorActive)
        {
            if (!m_machineController.standardInput.IsControllable)
            {
                return;
            }

            if (isMirrorShuttedDown)
            {
                return;
            }

            Material leftMat;
            if (leftMirrorActive)
            {
                leftMat = leftRearviewEnabledMat;
            }
            else
            {
                leftMat = leftRearviewDisabledMat;
            }

            Material rightMat;
            if (rightMirrorActive)
            {
                rightMat = rightRearviewEnabledMat;
            }
            else
            {
                rightMat = rightRearviewDisabledMat;
            }

            if (lightingMode == LightMode.GameObject)
            {
                // The materials getter returns a copy of the array, so the edited array must be
                // assigned back before the renderer shows the change.
                var materials = bodyMeshRenderer.materials;
                materials[leftRearviewMatIndex] = leftMat;
                materials[rightRearviewMatIndex] = rightMat;
                bodyMeshRenderer.materials = materials;
            }
            else
            {
                if (rearMirrorLeft != null)
                {
                    var materials = rearMirrorLeft.materials;
                    // In Emission mode each mirror has its own renderer, and only slot 0 is
                    // replaced.
                    materials[0] = leftMat;
                    rearMirrorLeft.materials = materials;
                }

                if (rearMirrorRight != null)
                {
                    var materials = rearMirrorRight.materials;
                    materials[0] = rightMat;
                    rearMirrorRight.materials = materials;
                }
            }

            // Outside driver view both cameras are turned off, but the enabled mirror materials
            // chosen above stay in place.
            if (Camera.main.GetComponent<BUSSIDVehicleCameraController>().mode !=
                BUSSIDVehicleCameraController.Mode.DriverView)
            {
                leftMirrorActive = false;
                rightMirrorActive = false;
            }
            
            rearCameraLeft.gameObject.SetActive(leftMirrorActive);
            rearCameraRight.gameObject.SetActive(rightMirrorActive);
        }

        /// <summary>
        /// Seconds one wiper sweep takes; InitWiper divides the elapsed time by it to get the 0..1
        /// progress.
        /// </summary>
        public float fullAnimationTime = 2f;

        /// <summary>
        /// Samples both front wheels every 0.1 s in two stages. First both must turn at least
        /// autoCancelSignalAngle toward the signalled side, and then both must come back to
        /// straight or past it. For a right signal with a threshold of 30: wheels at 32° and 31°
        /// arm the cancel, and a later reading of -1° and -0.5° cancels it.
        /// </summary>
        private IEnumerator TrackFrontWheelsAngle(VehicleState state)
        {
            bool cancelReady = false;
            bool cancelNow = false;

            while (true)
            {
                // && binds tighter than ||, so the right-signal and left-signal tests each stay
                // grouped as their three conditions.
                if ((state == VehicleState.SIGNAL_RIGHT) && m_vehicle.wheelData[0].steerAngle >= autoCancelSignalAngle &&
                    m_vehicle.wheelData[1].steerAngle >= autoCancelSignalAngle ||
                    (state == VehicleState.SIGNAL_LEFT && m_vehicle.wheelData[0].steerAngle <= -autoCancelSignalAngle &&
                     m_vehicle.wheelData[1].steerAngle <= -autoCancelSignalAngle))
                {
                    cancelReady = true;
                }

                if (cancelReady)
                {
                    if ((state == VehicleState.SIGNAL_RIGHT) && m_vehicle.wheelData[0].steerAngle <= 0f &&
                        m_vehicle.wheelData[1].steerAngle <= 0f ||
                        (state == VehicleState.SIGNAL_LEFT && m_vehicle.wheelData[0].steerAngle >= 0f &&
                         m_vehicle.wheelData[1].steerAngle >= 0f))
                    {
                        cancelNow = true;
                    }
                }

                if (cancelNow)
                {
                    // Clearing goes through MachineController's signal states rather than
                    // TurnSignal, and break then ends this tracker.
                    m_machineController.signalStates.Reset(m_machineController);
                    break;
                }

                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}
