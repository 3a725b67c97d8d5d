/*
 * Drives how an AI traffic vehicle reacts to the player. It pulls aside when honked at, slows and
 * brakes when flashed with headlights or when it meets a player head-on, and speeds up while
 * overtaking. Each Update runs these checks in a fixed order, and most of them act through
 * SetForcedThrottle and ReleaseForcedThrottle, which overwrite and restore the TSSimpleCar limits
 * captured in Start. Player detection is a fan of sphere casts from DimRayStartPos toward child
 * targets built in InitializeRay, filtered by tag, lane and heading. The component also fades
 * engine audio, plays horns, blinks signals and sets light emission in step with the day/night
 * controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BUSSIDTrafficCar : MonoBehaviour
{

    /// <summary>
    /// Type selects extra per-frame work: only MOTORCYCLE adds the leg swap in Update.
    /// </summary>
    public enum CarType { BUS, CAR, MOTORCYCLE }
    /// <summary>
    /// GetLightStatus inspects only Brake; the other values always report false.
    /// </summary>
    public enum LightType { Brake, Head, LeftSignal, RightSignal }
    public CarType Type;
    //Car properties
    TSSimpleCar _itsSimpleCar;
    [HideInInspector] public TSNavigation itsNavigation;

    DayNightController _todController;
    BUSSIDTrafficAI _bussidTrafficAI;

    /// <summary>
    /// The SetOffset callback in SetAside sets this true once the outward move ends, and the return
    /// callback in DetectKlaxoner sets it false; while it is true, DetectKlaxoner holds the car at
    /// AsideForcedThrottle.
    /// </summary>
    private bool isAside;

    #region Klaxoner variable

    [Space(5)]
    [Header("Klaxoned properties")]
    public float KlaxonedCarOffset = -4f;
    public float KlaxonedCarTime = 4f;
    public float CastRadius = 1f;
    /// <summary>
    /// Margin beyond the first recorded klaxoner distance. Example: honked from 10 units with the
    /// default 2, the car starts moving back once the klaxoner is more than 12 units away.
    /// </summary>
    public float KlaxonCarDetectOffset = 2f;
    /// <summary>
    /// Only colliders on these layers are returned by the sphere casts in DetectPlayer.
    /// </summary>
    public LayerMask PlayerLayer;

    [Tooltip("Car's throttle when being klaxoned")]
    public float AsideForcedThrottle = 0.2f;
    GameObject klaxonerObj;
    /// <summary>
    /// Distance recorded in SetAside; DetectKlaxoner compares the live distance against it.
    /// </summary>
    float firstKlaxonerDistance;
    float currentKlaxonerDistance;

    #endregion

    #region Sounds and Effects
    [Space(5)]
    [Header("Lights")]
    public Renderer brakeLight;
    public Renderer headLight;
    public Renderer leftSignal;
    public Renderer rightSignal;

    public GameObject headLightEffect;

    [SerializeField]
    AudioSource KlaxonAudioSource;
    [SerializeField]
    List<AudioClip> KlaxonSounds = new List<AudioClip>();
    #endregion

    #region Dimmer
    [Header("Other car rotation detection")]
    public float MinRotationTolerance;
    public float MaxRotationTolerance = 90f;
    public Transform DimRayStartPos;

    int CheckPlayerLaneLength = 20;
    /// <summary>
    /// Number of cast targets InitializeRay creates; RayOffset is their spacing and
    /// DetectPlayerFrontDistance is the length of each cast.
    /// </summary>
    int RayCount = 20;
    float RayOffset = .1f;
    float DetectPlayerFrontDistance = 50;
    /// <summary>
    /// SetBeamed sets isBeamed from outside; isDimmerSeen records that the player has been
    /// confirmed in front since then.
    /// </summary>
    bool isBeamed;
    bool isDimmerSeen;
    Transform[] DimRayTargets;
    #endregion
    #region Motorcycle driver

    [Space(5)]
    [Header("Driver (motorcycle only)")]
    public GameObject legOnTop;
    public GameObject legOnBttom;

    #endregion

    Coroutine playKlaxonRoutine;
    /// <summary>
    /// Cap on rerolls in IEPlayKlaxon when the chosen clip matches the player's horn.
    /// </summary>
    int MAX_KLAXON_RANDOM_TRY = 10;
    /// <summary>
    /// Stays true while IECheckMeetPlayer runs, so Update does not start a new meet check every
    /// frame.
    /// </summary>
    bool checkMeetPlayer;
    /// <summary>
    /// Truncated speed at the last leg swap; comparing against it makes the swap happen only on the
    /// frame the bike stops or starts moving.
    /// </summary>
    int lastSpeed;

    /// <summary>
    /// Subscribes to the day/night controller's TurnLight event; OnDestroy removes the handler from
    /// the same controller.
    /// </summary>
    private void Awake()
    {
        if (GameController.Instance != null)
        {
            _todController = GameController.Instance.todController;
            if (_todController != null)
            {
                _todController.TurnLight += TurnLight;
            }
        }
    }

    // Use this for initialization
    AIBody _aiBody;
    AudioSource _engineAudioSource;
    /// <summary>
    /// Update and the detection methods use these components without null checks, so the object
    /// needs TSSimpleCar, TSNavigation, BUSSIDTrafficAI and a child AIBody. maxAcceleration and
    /// maxSpeed are captured before initialized is set. ReleaseForcedThrottle restores these
    /// values, and its guard stops it from writing the zero defaults before they exist.
    /// </summary>
    void Start ()
    {
        checkMeetPlayer = false;
        //Initialization
        _itsSimpleCar = GetComponent<TSSimpleCar>();
        itsNavigation = GetComponent<TSNavigation>();
        _bussidTrafficAI = GetComponent<BUSSIDTrafficAI>();
        _aiBody = GetComponentInChildren<AIBody>();
        _aiBody.SetParent(this);
        _engineAudioSource = GetComponent<AudioSource>();
        // Must run before the first Update, because DetectPlayer iterates DimRayTargets.
        InitializeRay();
        ReleaseForcedThrottle();
        initMaxAcceleration = _itsSimpleCar.maxAcceleration;
        initMaxSpeed = _itsSimpleCar.maxSpeed;
        lastSpeed = (int)_itsSimpleCar.currentSpeed;
        initialized = true;
        setupLights();
        // These handlers apply or release a forced throttle on this car; OnDestroy removes them.
        EventManager.AddListener<GameplayEvent.CarForceThrottle>(OnCarForceThrottle);
        EventManager.AddListener<GameplayEvent.ReleaseCarForceThrottle>(OnReleaseCarForceThrottle);
    }

    void OnCarForceThrottle(GameplayEvent.CarForceThrottle eve)
    {
        SetForcedThrottle(eve.forcedThrottle);
    }

    void OnReleaseCarForceThrottle(GameplayEvent.ReleaseCarForceThrottle eve)
    {
        ReleaseForcedThrottle();
    }

    /// <summary>
    /// Brings headlight emission on material 0, and the headlight effect, in line with the current
    /// day/night state each time the car is enabled. It also clears checkMeetPlayer so a new meet
    /// check can start.
    /// </summary>
    private void OnEnable()
    {
        if (_todController != null)
        {
            float emission = _todController.IsLightTurnedOn ? 1f : 0f;
            TurnLightEmission(headLight, emission, 0);
            if (headLightEffect != null)
                headLightEffect.SetActive(_todController.IsLightTurnedOn);
        }
        checkMeetPlayer = false;
    }

    private void OnDestroy()
    {
        if (_todController != null)
        {
            _todController.TurnLight -= TurnLight;
        }
        EventManager.RemoveListener<GameplayEvent.CarForceThrottle>(OnCarForceThrottle);
        EventManager.RemoveListener<GameplayEvent.ReleaseCarForceThrottle>(OnReleaseCarForceThrottle);
    }

    void Update ()
    {
        DetectKlaxoner();
        DetectBeamer();

        // Only the first listed player is checked: a meet check begins when that player's heading
        // counts as opposite and DetectPlayer confirms them in front.
        if (!checkMeetPlayer && _bussidTrafficAI.Players.Count > 0)
        {
            Transform player = _bussidTrafficAI.Players[0];
            bool isOpposite = IsOppositeDirection(player);
            if(isOpposite){
                if(DetectPlayer())
                {
                    checkMeetPlayer = true;
                    // Stops any previous routine first, so at most one meet check runs at a time.
                    if(CheckMeetPlayerRoutine != null)
                    {
                        StopCoroutine(CheckMeetPlayerRoutine);
                    }
                    CheckMeetPlayerRoutine = StartCoroutine (IECheckMeetPlayer());
                }
            }
        }
        // Called after the klaxon and beam checks, so overtaking's boost wins this frame; otherwise
        // the throttle they left stands (the klaxon check releases it when nobody honked).
        DetectOvertaking();
        if (Type == CarType.MOTORCYCLE)
        {
            // The int cast treats speeds below 1 as stopped. Example: a speed of 0.8 truncates to
            // 0, so the leg goes down if lastSpeed was positive.
            if ((int)_itsSimpleCar.currentSpeed <= 0 && lastSpeed > 0)
            {
                    legOnBttom.SetActive(true);
                    legOnTop.SetActive(false);
                    lastSpeed = (int)_itsSimpleCar.currentSpeed;
            }else if ((int)_itsSimpleCar.currentSpeed > 0 && lastSpeed <= 0)
            {
                    legOnBttom.SetActive(false);
                    legOnTop.SetActive(true);
                    lastSpeed = (int)_itsSimpleCar.currentSpeed;
            }
        }
    }

#region Overtaking and engine audio
    public float overtakeVolume = 1f;
    Coroutine StoppingEngineAudioCoroutine;

    /// <summary>
    /// Detects the overtaking and triggers the traffic to speed up
    /// </summary>
    void DetectOvertaking()
    {
            // While navigation reports overTaking, 10000 is written into throttle, max
            // acceleration and max speed.
            if (itsNavigation.overTaking)
            {
                SetForcedThrottle(10000);
            }
    }

    /// <summary>
    /// Starts a fade only when none is running; the coroutine clears its own handle when it
    /// finishes, so a later call can fade again.
    /// </summary>
    internal void StopEngineAudio()
    {
        if (_engineAudioSource != null && StoppingEngineAudioCoroutine == null)
        {
            StoppingEngineAudioCoroutine = StartCoroutine(StoppingEngineAudio());
        }
    }

    /// <summary>
    /// Lowers the volume by 0.05 per frame, so a fade from 1 takes 20 frames. The do-while takes
    /// one step even at zero. Afterwards it stops the source and marks engine audio off in
    /// TSSimpleCar.
    /// </summary>
    IEnumerator StoppingEngineAudio()
    {
        do
        {
            _engineAudioSource.volume -= 0.05f;
            yield return null;
        }
        while (_engineAudioSource.volume > 0);
        _engineAudioSource.Stop();
        _itsSimpleCar.engineAudioEnabled = false;
        StoppingEngineAudioCoroutine = null;
    }

    /// <summary>
    /// Restores the volume to overtakeVolume, starts the source and marks engine audio on in
    /// TSSimpleCar.
    /// </summary>
    internal void PlayEngineAudio()
    {
        if (_engineAudioSource != null)
        {
            _engineAudioSource.volume = overtakeVolume;
            _engineAudioSource.Play();
            _itsSimpleCar.engineAudioEnabled = true;
        }
    }

    internal bool isPlayingEngineAudio()
    {
        if (_engineAudioSource != null && _engineAudioSource.isPlaying)
            return true;
        return false;
    }
#endregion

    Coroutine CheckMeetPlayerRoutine;
    /// <summary>
    /// Once a second, while the player was last detected or the AI still lists players, it
    /// re-detects the player. It clears the list on a miss, prunes destroyed entries, and holds the
    /// aside throttle and brake. The loop ends only after a miss has emptied the list. It then
    /// restores the limits and re-arms checkMeetPlayer.
    /// </summary>
    IEnumerator IECheckMeetPlayer()
    {
        bool playerFound = true;
        while (playerFound || _bussidTrafficAI.Players.Count > 0)
        {
            playerFound = DetectPlayer();
            if (!playerFound)
            {
                _bussidTrafficAI.ClearPlayersFound();
            }
            if (_bussidTrafficAI.Players.Count > 0)
            {
                // Iterates backwards so RemoveAt does not shift entries not yet visited; destroyed
                // Unity objects compare equal to null.
                for (int i = _bussidTrafficAI.Players.Count - 1; i >= 0; i--)
                {
                    if (_bussidTrafficAI.Players[i] == null)
                    {
                        _bussidTrafficAI.Players.RemoveAt(i);
                    }
                }
            }
            
            SetForcedThrottle(AsideForcedThrottle);
            ForceBrake();
            yield return new WaitForSeconds(1f);
        }
        ReleaseForcedThrottle();
        checkMeetPlayer = false;
        yield return null;
    }

    void OnTriggerStay(Collider other)
    {
    }

    #region Player klaxoner
    //Make car side if got klaxoner
    void DetectKlaxoner()
    {
        // klaxonerObj is set only when SetAside took the offset path rather than Melipir.
        if (klaxonerObj != null)
        {
            currentKlaxonerDistance = Vector3.Distance(klaxonerObj.transform.position, transform.position);
            if (currentKlaxonerDistance > firstKlaxonerDistance + KlaxonCarDetectOffset)
            {
                klaxonerObj = null;
                // Moves the offset back to 0 over KlaxonedCarTime; isAside is cleared only when
                // that move completes.
                _bussidTrafficAI.SetOffset(0, KlaxonedCarTime, () => 
                {
                    isAside = false;
                });
                ReleaseForcedThrottle();

            }
            else
            {
                // The aside throttle applies only after the outward SetOffset has finished and its
                // callback has set isAside.
                if (isAside)
                {
                    SetForcedThrottle(AsideForcedThrottle);
                }
            }
        }
        else
        {
                // With no klaxoner tracked, the original limits are restored every frame.
                ReleaseForcedThrottle();
        }
    }
    #endregion

    #region Player beamer
    /// <summary>
    /// Two-step state. On the first frame after SetBeamed(true), the car slows and brakes, and a
    /// detected player sets isDimmerSeen. From then on it keeps slowing while DetectPlayer hits.
    /// Any miss clears both flags and restores the limits, so a flash with no player in front ends
    /// at once.
    /// </summary>
    void DetectBeamer()
    {
        if (isBeamed)
        {
            if (!isDimmerSeen)
            {
                SetForcedThrottle(AsideForcedThrottle);
                ForceBrake();
                if (DetectPlayer())
                {
                    isDimmerSeen = true;
                }else
                {
                    ReleaseForcedThrottle();
                    isBeamed = false;
                    isDimmerSeen = false;
                }
            }
            else
            {
                if (DetectPlayer())
                {
                    SetForcedThrottle(AsideForcedThrottle);
                    ForceBrake();
                }else
                {
                    ReleaseForcedThrottle();
                    isBeamed = false;
                    isDimmerSeen = false;
                }
            }
        }
    }
    #endregion
    /// <summary>
    /// For each target, casts a sphere of CastRadius up to DetectPlayerFrontDistance in its
    /// direction. A hit counts if it is tagged "Player", carries a BUSSIDPlayerFinder whose
    /// laneFound equals this car's current lane, and faces the opposite way per
    /// IsOppositeDirection. Both loops stop at the first match.
    /// </summary>
    bool DetectPlayer()
    {
        int i = 0;
        bool isDetected = false;
        Vector3 dir = Vector3.zero;
        for (; i < DimRayTargets.Length && !isDetected; i++)
        {
            Transform target = DimRayTargets[i];
            dir = Vector3.Normalize(target.position - DimRayStartPos.position);
            RaycastHit[] hits = Physics.SphereCastAll(DimRayStartPos.position,
                                                CastRadius, dir, DetectPlayerFrontDistance, PlayerLayer);
            for (int j = 0; j < hits.Length && !isDetected; j++)
            {
                if (hits[j].transform != null && hits[j].transform.tag == "Player")
                {
                    BUSSIDPlayerFinder playerFinder = hits[j].transform.GetComponent<BUSSIDPlayerFinder>();
                    if (playerFinder != null)
                    {
                        // The lane match is waived once the traffic AI already lists any player.
                        if (playerFinder.laneFound == itsNavigation.currentLane || _bussidTrafficAI.Players.Count>0)
                        {
                            if (IsOppositeDirection(hits[j].transform))
                            {
                                isDetected = true;
                            }
                        }
                    }
                }
            }
        }
        // Editor-only: draws the cast direction that found the player.
        if (Application.isEditor && isDetected)
        {
            Debug.DrawRay(DimRayStartPos.position, dir * DetectPlayerFrontDistance, new Color(0, 0, 1));
        }
        if (!isDetected)
        {
            return false;
        }
        else
        {
            return true; 
        }

    }
#region Public method

    internal float GetSpeed()
    {
        return _itsSimpleCar.currentSpeed;
    }

    public void ForceBrake()
    {
        _bussidTrafficAI.ForceBrake();
    }

    /// <summary>
    /// Only stores the flag; DetectBeamer acts on it in the next Update.
    /// </summary>
    public void SetBeamed(bool isBeamed)
    {
        this.isBeamed = isBeamed;
    }

    /// <summary>
    /// If navigation allows Melipir, the call is delegated and no klaxoner is recorded. Otherwise
    /// the klaxoner and its current distance are recorded, and the car is shifted by
    /// KlaxonedCarOffset over KlaxonedCarTime; isAside turns true only when that move ends.
    /// </summary>
    public void SetAside(GameObject klaxoningObj)
    {
        if (itsNavigation.CheckCanMelipir(true))
        {
            itsNavigation.Melipir(true);
        }
        else
        {
            float distance = Vector3.Distance(klaxoningObj.transform.position, transform.position);
            firstKlaxonerDistance = distance;
            klaxonerObj = klaxoningObj;
            _bussidTrafficAI.SetOffset(KlaxonedCarOffset, KlaxonedCarTime, () =>
            {
                isAside = true;
            });
        }

    }
#endregion

#region Inner methods

    /// <summary>
    /// Creates RayCount empty children under DimRayStartPos at local x 1, with z values RayOffset
    /// apart. With the defaults 20 and 0.1, RayCount/2 is integer 10, so z runs from -1.0 to 0.9.
    /// The casts therefore fan out to about 45 degrees either side of the start point's local x
    /// axis.
    /// </summary>
    void InitializeRay()
    {
        DimRayTargets = new Transform[RayCount];
        for (int i = 0; i < RayCount; i++)
        {
            GameObject targetObj = new GameObject();
            targetObj.transform.SetParent(DimRayStartPos);
            targetObj.transform.localPosition = new Vector3(1, 0, (-(RayCount / 2) + i) * RayOffset);
            DimRayTargets[i] = targetObj.transform;
        }
    }

    /// <summary>
    /// Plays with no delay and no player horn name to avoid.
    /// </summary>
    public void PlayKlaxon()
    {
        PlayKlaxon(string.Empty, 0);
    }

    /// <summary>
    /// Does nothing when no clips are assigned; otherwise it cancels any pending delayed horn
    /// before scheduling a new one.
    /// </summary>
    public void PlayKlaxon(string playerSoundName, float delay)
    {
        if (KlaxonSounds.Count > 0)
        {
            if (playKlaxonRoutine != null)
            {
                StopCoroutine(playKlaxonRoutine);
            }
            playKlaxonRoutine = StartCoroutine(IEPlayKlaxon(playerSoundName, delay));
        }
    }

    IEnumerator IEPlayKlaxon(string playerSoundName, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The int Random.Range excludes its upper bound, so any index can be drawn. The clip is
        // redrawn up to MAX_KLAXON_RANDOM_TRY times while its name equals playerSoundName. If
        // every draw matches, the last one plays anyway.
        AudioClip clip = KlaxonSounds[Random.Range(0, KlaxonSounds.Count)];
        int itRandomTry = 0;
        while (clip.name == playerSoundName && itRandomTry < MAX_KLAXON_RANDOM_TRY)
        {
            clip = KlaxonSounds[Random.Range(0, KlaxonSounds.Count)];
            itRandomTry++;
        }
        KlaxonAudioSource.PlayOneShot(clip);
        yield return null;
    }

    /// <summary>
    /// Writes one value into three fields; for example, 0.2 makes throttle, max acceleration and
    /// max speed all 0.2. ReleaseForcedThrottle restores only the last two and clears
    /// isForcedThrottle.
    /// </summary>
    void SetForcedThrottle(float forcedThrottle)
    {
        _itsSimpleCar.isForcedThrottle = true;
        _itsSimpleCar.forcedThrottle = forcedThrottle;
        _itsSimpleCar.maxAcceleration = forcedThrottle;
        _itsSimpleCar.maxSpeed = forcedThrottle;
    }

    float initMaxAcceleration;
    float initMaxSpeed;
    bool initialized;
    void ReleaseForcedThrottle()
    {
        if (initialized)
        {
            _itsSimpleCar.isForcedThrottle = false;
            _itsSimpleCar.maxAcceleration = initMaxAcceleration;
            _itsSimpleCar.maxSpeed = initMaxSpeed;
        }
    }

    /// <summary>
    /// Quaternion.Angle compares whole rotations and returns 0 to 180. Angles in [Min, Max) count
    /// as the same direction; all others count as opposite. With Min 0 and Max 90, 30 degrees gives
    /// false, while 90 and 150 give true.
    /// </summary>
    bool IsOppositeDirection(Transform otherTransform)
    {
        float angle = Quaternion.Angle(transform.rotation, otherTransform.rotation);
        if (MinRotationTolerance <= angle && angle < MaxRotationTolerance)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Draws the cast origin and radius while the object is selected in play mode.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (!Application.isPlaying)
            return;
        Gizmos.color = Color.cyan;
        Gizmos.DrawSphere(DimRayStartPos.position, CastRadius);
    }
    #endregion

    #region Extended Controller Set-Up
    /// <summary>
    /// Toggles only the headlight effect object; headlight emission is set in OnEnable.
    /// </summary>
    void TurnLight(bool on)
    {
        if (headLightEffect != null)
            headLightEffect.SetActive(on);
    }

    //Enable emission on the light materials
    public void setupLights()
    {
        // Enables _EMISSION on material 0 of each light so that _EmissionColor writes take effect;
        // Start calls this after fetching _itsSimpleCar, which this check needs.
        if (_itsSimpleCar != null)
        {
            EnableMaterial(brakeLight, "_EMISSION", 0);
            EnableMaterial(headLight, "_EMISSION", 0);
            EnableMaterial(leftSignal, "_EMISSION", 0);
            EnableMaterial(rightSignal, "_EMISSION", 0);
        }
    }

    //Turn on/off left light
    internal void TurnLeftSignal(bool on)
    {
        // Each true call starts a new blinking coroutine. A false call clears the blinking flag
        // that both signals share, then darkens this signal at once.
        if (on)
        {
            StartCoroutine(LightBlinking(leftSignal));
        }
        else
        {
            blinking = false;
            TurnLightEmission(leftSignal, 0, 0);
        }
    }
    //Turn on/off right light
    internal void TurnRightSignal(bool on)
    {
        if (on)
        {
            StartCoroutine(LightBlinking(rightSignal));
        }
        else
        {
            blinking = false;
            TurnLightEmission(rightSignal, 0, 0);
        }
    }

    /// <summary>
    /// One cached 0.2 second wait, shared by every car, used as each on/off half-cycle.
    /// </summary>
    static WaitForSeconds waitforseconds = new WaitForSeconds(.2f);

    /// <summary>
    /// Shared by the left and right signal coroutines on this car.
    /// </summary>
    bool blinking = false;
    //Blinking light
    IEnumerator LightBlinking(Renderer light, int materialIndex = 0)
    {
        // Flips emission on all of the light's materials every 0.2 seconds while blinking holds,
        // and turns the light off when the loop exits.
        bool current = false;
        blinking = true;
        while (blinking)
        {
            current = !current;
            if (current)
            {
                TurnLightEmission(light, 1);
            }
            else
            {
                TurnLightEmission(light, 0);
            }
            yield return waitforseconds;
        }
        TurnLightEmission(light, 0);
    }

    //Set emission for each index : render.materials[index].
    public void TurnLightEmission(Renderer renderer, float emission, int index = -1)
    {
        // A negative index sets every material; otherwise only that slot is set. Color.white times
        // 1 gives white and times 0 gives black. Renderer.materials returns per-renderer copies,
        // so other renderers sharing the material are unaffected.
        if (renderer != null)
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
    }

    bool brake;
    //Turn on/off brake light
    public void TurnBrakeLight(bool on)
    {
        if (brakeLight != null)
        {
            // Writes only material 0, the same slot setupLights enabled.
            float emission = on ? 1f : 0f;
            TurnLightEmission(brakeLight, emission, 0);
            brake = on;
        }
    }

    //Check brake light is on or off.
    public bool GetLightStatus(LightType tipe)
    {
        // Only Brake is inspected. The result is true only when the keyword is enabled and the
        // colour is exactly white, as TurnBrakeLight(true) writes; every other case stays black
        // and returns false.
        Color currentEmission = Color.black;
        switch (tipe)
        {
            case LightType.Brake:
                if (brakeLight.materials[0].IsKeywordEnabled("_EMISSION"))
                {
                    currentEmission = brakeLight.materials[0].GetColor("_EmissionColor");
                }
                break;
            default:
                break;
        }
        if (currentEmission == Color.white)
            return true;
        return false;
    }

    //Enable Keyword from material
    public void EnableMaterial(Renderer renderer, string keyword, int index = -1)
    {
        // Uses the same index convention as TurnLightEmission: negative means every material.
        if (renderer != null)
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
    }
    #endregion
}
