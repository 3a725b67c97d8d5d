/*
 * Mirrors one player's bus across a Photon room. The owning client streams its inputs, pose,
 * velocity, track index and its lamp, door, wiper, engine, reverse and strobe states, and every
 * other client applies them to its own copy of the car. SetComponents must run on the spawned car
 * object first: it caches the components that serialization, the state receivers and FixedUpdate
 * rely on, and only then sets isComponentSet, which gates writing. Remote copies are snapped or
 * eased toward the last received pose and shown or hidden by readiness, activity and track. Livery
 * textures, horn presses and route state travel as RPCs or downloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Core;
using BusSimulator.Vehicle;
using BusSimulator.CustomEVP;
using Photon;

/// <summary>
/// One instance sits beside a PhotonView; photonView.isMine splits almost every method into an
/// owner path, which reads the local car and writes the stream, and a remote-copy path, which reads
/// the stream and drives the car.
/// </summary>
public class NetworkCar : PunBehaviour
{
    #region ENUMERATOR_1
    /// <summary>
    /// REALTIME makes the visual effects drive the car's own near and far light objects, and MESH
    /// makes them drive the copies that PrepareLightReference instantiates beside them.
    /// </summary>
    public enum PlayerLightType
    {
        REALTIME,
        MESH
    }
    #endregion

    public int SerialNumber;
    public string carObjectPath;
    /// <summary>
    /// Its np.UserId is the key for the livery cache, the handler's car dictionary, the join
    /// history and report checks, and its busId picks the default livery, so it must be assigned
    /// before SetComponents or Start run.
    /// </summary>
    public BOPlayerQueuer.PlayerInfo player;
    /// <summary>
    /// Assigned in SetComponents. FixedUpdate, ActivateCarObject and the writer all dereference it
    /// once components are set.
    /// </summary>
    public GameObject carObject;
    private MachineController m_machineController;
    private BusSimulator.CustomEVP.BUSSIDVehicleStandardInput m_CarInput;
    private BusSimulator.CustomEVP.BUSSIDRigidbodyPause m_rigidBodyPause;
    private BusSimulator.CustomEVP.BUSSIDVehicleAudio m_vehicleAudio;
    private BusSimulator.CustomEVP.BUSSIDVehicleVisualEffects m_visualEffects;
    public BusAccessoryModel busAccessoryModel;
    public BusAccessoryColor busAccessoryColor;
    public BusAccessoryText busAccessoryText;
    public BusStrobeColor busStrobeColor;
    private BusTexture[] m_busTexture;
    private VehicleAccessoryController m_vehicleAccessoryController;
    private WheelRegistration m_wheelRegistration;
    private Rigidbody m_rigidBody;
    private PlayerAudio m_playerAudio;

    /// <summary>
    /// Last pose and velocity read from the stream. updateTime holds Time.time at that read, and
    /// FixedUpdate uses it to extrapolate the position forward.
    /// </summary>
    private Vector3 correctPlayerPos;
    private Vector3 currentVelocity;
    private Quaternion correctPlayerRot;
    private int currentTrackIndex;
    private float updateTime;

    private SignalStates currentSignalState;
    /// <summary>
    /// The order of these values is the wire code: GetSignalStates returns 0 to 4 in this order and
    /// the reader casts the received int straight back to this enum, so reordering the members
    /// changes what remote copies show.
    /// </summary>
    public enum SignalStates { SIGNAL_OFF, SIGNAL_LEFT, SIGNAL_RIGHT, SIGNAL_HAZARD, SIGNAL_REVERSE }
    private RearStates currentRearState;
    /// <summary>
    /// Wire code as above: GetRearStates returns 0 for brake, 1 for city and 2 for off, matching
    /// these positions.
    /// </summary>
    public enum RearStates { REAR_BRAKE, REAR_CITY, REAR_OFF }
    private StrobeStates currentStrobeState;
    /// <summary>
    /// Wire code: GetStrobeStates returns 0 for off and 1 for on.
    /// </summary>
    public enum StrobeStates { STROBES_OFF, STROBES_ON }
    private DoorStates currentDoorState;
    /// <summary>
    /// Wire code: GetDoorStates returns 1 for a closed door, which matches DOOR_CLOSE being the
    /// second member.
    /// </summary>
    public enum DoorStates { DOOR_OPEN, DOOR_CLOSE }
    private ReverseStates currentReverseState;
    /// <summary>
    /// Wire code: GetReverseStates returns 0 for off and 1 for on.
    /// </summary>
    public enum ReverseStates { REVERSE_OFF, REVERSE_ON }

    private MachineController.Headlamp currentHeadlamp;
    private MachineController.Wiper currentWiperMode;
    /// <summary>
    /// The owner sets this after its scene loads and sends it every packet. Remote copies overwrite
    /// it from the stream, and ActivateCarObject keeps the car hidden while it is false.
    /// </summary>
    public bool isReady;
    private EngineStates currentEngineState;
    /// <summary>
    /// Distance in world units above which FixedUpdate teleports a remote copy instead of easing it
    /// toward the received position.
    /// </summary>
    private const float blinkDistanceOffset = 5f;
    /// <summary>
    /// Milliseconds. When the newest packet is older than this, FixedUpdate stops moving, showing
    /// or recording the remote copy until data resumes.
    /// </summary>
    private const float elapsedTimeOffset = 500f;
    /// <summary>
    /// Wire code: GetEngineStates returns 0 for off and 1 for on.
    /// </summary>
    public enum EngineStates { ENGINE_OFF, ENGINE_ON }
 
    /// <summary>
    /// Filled only by SetRouteAndStateRPC and copied into the player's join history by
    /// UpdateHistoryInPlayerQueuer.
    /// </summary>
    private JsonDatabase.GameplayRoute gameplayRoute;
    private JsonDatabase.GameplayState gameplayState;
    /// <summary>
    /// Mirrors the owner's PhotonPlayer.IsInactive once the first scene is loaded;
    /// ActivateCarObject hides the car while it is true.
    /// </summary>
    private bool isInactive;
    /// <summary>
    /// Called from OnDestroy with this car and then set to null, so each subscriber is told at most
    /// once.
    /// </summary>
    public _DONDestroy DONDestroy;
    /// <summary>
    /// The realtime fields keep the car's original light objects and the mesh fields the
    /// instantiated copies, so SetLightType can swap between the two sets in both directions.
    /// </summary>
    private GameObject realtimeFarLight;
    private GameObject realtimeNearLight;
    private GameObject meshFarLight;
    private GameObject meshNearLight;

    private int initRefreshOffset = 10;

    /// <summary>
    /// True after SetLiveryToDefault; set back to false whenever a custom texture is applied or
    /// finishes arriving.
    /// </summary>
    public bool isLiveryDefault;

    public BUSSIDOLImage LiveryImage
    {
        get
        {
            // Unity overloads == so that a destroyed component compares equal to null; in that
            // case the getter returns null instead of adding a component to a dead object.
            if (this == null)
            {
                return null;
            }
            // Created lazily on first access, so every caller shares the same image component on
            // this GameObject.
            if (liveryImage == null)
            {
                liveryImage = gameObject.AddComponent<BUSSIDOLImage>();
            }
            return liveryImage;
        }
    }
    private BUSSIDOLImage liveryImage;

    /// <summary>
    /// Added in Awake so that SendLiveryImage, called from Start, can run its streaming routine on
    /// it.
    /// </summary>
    private BOImageStreamer imageStreamer;
    private bool isPosInitialized;
    /// <summary>
    /// False until SetComponents completes; while false the writer sends nothing at all for this
    /// view.
    /// </summary>
    private bool isComponentSet;
    /// <summary>
    /// FixedUpdate acts on a remote copy only after at least one packet has arrived and the last
    /// arrived within 500 ms. lastReceivedData starts at the default DateTime, so the elapsed time
    /// is huge until the first packet.
    /// </summary>
    private int dataReceivedCount;
    private System.DateTime lastReceivedData;
    /// <summary>
    /// Debug marker that FixedUpdate moves to the last received position and OnDrawGizmos draws in
    /// the editor.
    /// </summary>
    public GameObject dummyPos;

    /// <summary>
    /// Caches the car object's components, applies accessories and wheels, and splits into remote
    /// and owner setup. The steps are ordered: the accessory controller must be cached before
    /// accessories and wheels are set, and the light references must exist before light type and
    /// masks are chosen.
    /// </summary>
    public void SetComponents(GameObject carObject)
    {
        this.carObject = carObject;

        // Each lookup runs only while its cached field is null, so a second call with a different
        // carObject keeps the references found on the first one.
        if (m_CarInput == null)
        {
            m_CarInput = carObject.GetComponent<BUSSIDVehicleStandardInput>();
        }

        if (m_machineController == null)
        {
            m_machineController = carObject.GetComponent<MachineController>();
        }

        if (m_rigidBodyPause == null)
        {
            m_rigidBodyPause = carObject.GetComponent<BUSSIDRigidbodyPause>();
        }

        if (m_vehicleAudio == null)
        {
            m_vehicleAudio = carObject.GetComponent<BUSSIDVehicleAudio>();
        }

        if (m_visualEffects == null)
        {
            m_visualEffects = carObject.GetComponent<BUSSIDVehicleVisualEffects>();
        }

        if (m_busTexture == null)
        {
            // Passing true includes inactive children, so body parts that are hidden at the moment
            // still get the livery later.
            m_busTexture = carObject.GetComponentsInChildren<BusTexture>(true);
        }

        if (m_vehicleAccessoryController == null)
        {
            m_vehicleAccessoryController = carObject.GetComponentInChildren<VehicleAccessoryController>(true);
        }

        if (m_wheelRegistration == null)
        {
            m_wheelRegistration = carObject.GetComponent<WheelRegistration>();
        }

        if (m_rigidBody == null)
        {
            m_rigidBody = carObject.GetComponent<Rigidbody>();
        }

        if (m_playerAudio == null)
        {
            m_playerAudio = new PlayerAudio();
        }

        // Accessories are applied only when all four parts are assigned; the owner's UserId is
        // passed along with them.
        if (this.busAccessoryModel != null &&
            this.busAccessoryColor != null &&
            this.busAccessoryText != null &&
            this.busStrobeColor != null)
        {
            m_vehicleAccessoryController.SetBusAccessories(
                this.busAccessoryModel,
                this.busAccessoryColor,
                this.busAccessoryText,
                this.busStrobeColor,
                true,
                player.np.UserId);
        }

        // Uses m_vehicleAccessoryController from above and throws a NullReferenceException if the
        // car has no WheelRegistration.
        m_wheelRegistration.RegisterWheel(m_vehicleAccessoryController);

        // Remote copies must ignore local input devices; their inputs are written by the reader in
        // OnPhotonSerializeView instead.
        if (!photonView.isMine)
        {
            m_CarInput.IsControllable = false;
        }

        // Subscribed on both owner and remote copies; OnDestroy removes it, so the handler never
        // outlives this component.
        m_vehicleAudio.OnKlaxonAudioIndex += OnKlaxonAudioIndex;

        if (!photonView.isMine)
        {
            // A livery that arrived before the car object was set is applied at once; each
            // BusTexture gets CloneMaterials before SetLiveryTexture, the same pairing used
            // wherever a livery is applied.
            if (LiveryImage.finalTex != null)
            {
                for (int i = 0; i < m_busTexture.Length; i++)
                {
                    m_busTexture[i].CloneMaterials();
                    m_busTexture[i].SetLiveryTexture(LiveryImage.finalTex);
                }
                // Subscribed only in this branch, so only copies that already had a texture clear
                // isLiveryDefault through this handler.
                LiveryImage.OnTextureSet += LiveryImage_OnTextureSet;
            }
            else
            {
                // With no texture yet, the bus's default livery from Resources is shown until a
                // custom one arrives.
                SetLiveryToDefault();
            }

            // Remote copies switch off the rear cameras, mirror, GPS and gauges, which only the
            // driving player looks at.
            m_visualEffects.rearCameraLeft.gameObject.SetActive(false);
            m_visualEffects.rearCameraRight.gameObject.SetActive(false);
            m_visualEffects.ShutdownMirror();
            m_visualEffects.gps.gameObject.SetActive(false);
            m_visualEffects.speedometer.gameObject.SetActive(false);
            m_visualEffects.rpm.gameObject.SetActive(false);

            // PrepareLightReference must come before SetLightBasedOnQuality, which calls
            // SetLightType and deactivates objects that PrepareLightReference creates.
            LoadDefaultHorns();
            RemoveGreedyNativeTrigger();
            PrepareLightReference();
            SetLightBasedOnQuality();
            RemovePlayerSign();
        }
        else
        {
            // The owner's car always uses the realtime lights, but the mesh copies are still
            // created so that SetLightType has objects to deactivate.
            PrepareLightReference();
            SetLightType(PlayerLightType.REALTIME);
        }
        // Reads the realtime light objects captured by PrepareLightReference, so it must run after
        // both branches above.
        this.ConfigureLightMask();
        // Set last, because the writer starts sending full packets as soon as this is true.
        this.isComponentSet = true;
    }

    #region UNITY_EVENT

    private void Awake()
    {
        if (imageStreamer == null)
        {
            imageStreamer = gameObject.AddComponent<BOImageStreamer>();
        }
    }

    private bool isDownloadCommenced;
    /// <summary>
    /// Applies a cached livery right away, or schedules one delayed download. onFinish runs
    /// synchronously on the cached path and later from the coroutine or download callbacks
    /// otherwise.
    /// </summary>
    public void CommenceDownloadLiveryImage(Action onFinish)
    {
        // Only the download path sets this flag, so a second call after a cache hit applies the
        // cached texture again.
        if (this.isDownloadCommenced)
        {
            return;
        }
        // BOLiveryManager caches textures by the owner's UserId, filled by SendLiveryImage and
        // DownloadLiveryImage.
        BOLiveryManager.BOLiveryData liveryData = BOLiveryManager.Instance.Get(player.np.UserId);
        if (liveryData != null)
        {
            ApplyLivery(liveryData.texture);
            if (OnSetImage != null)
            {
                OnSetImage(liveryData.texture);
            }
            onFinish();
        }
        else
        {
            // The configured delay is waited out before the download begins, using the same
            // setting as the owner's send delay.
            float sendLiveryDelay = GameController.Instance.database.gameConfig.multiplayer.livery.sendLiveryDelay;
            StartCoroutine(WaitAndCommenceDownload(sendLiveryDelay, onFinish));
            this.isDownloadCommenced = true;
        }
    }

    /// <summary>
    /// Sets the texture on LiveryImage and reapplies its finalTex to every BusTexture, then marks
    /// the livery as custom.
    /// </summary>
    private void ApplyLivery(Texture2D texture)
    {
        Debug.Log("Loaded livery " + player.np.UserId);
        if (this.LiveryImage != null)
        {
            this.LiveryImage.SetTexture(texture);
        }
        if (m_busTexture != null)
        {
            for (int i = 0; i < m_busTexture.Length; i++)
            {
                m_busTexture[i].CloneMaterials();
                m_busTexture[i].SetLiveryTexture(LiveryImage.finalTex);
            }
        }
        this.isLiveryDefault = false;
    }

    /// <summary>
    /// Acts only under the BUSSID_SERVER send method: a copy owned by another player downloads, and
    /// the local player's own car just finishes. Under any other send method the coroutine ends
    /// without calling onFinish.
    /// </summary>
    private IEnumerator WaitAndCommenceDownload(float waitTime, Action onFinish)
    {
        yield return new WaitForSeconds(waitTime);
        if (BOLiveryManager.Instance.sendMethod == BOLiveryManager.SendMethod.BUSSID_SERVER)
        {
            Debug.Log("PhotonNetwork.player != this.photonView.owner:::" + (PhotonNetwork.player != this.photonView.owner));
            if (PhotonNetwork.player != (this.photonView.owner))
            {
                DownloadLiveryImage(onFinish);
            }
            else
            {
                onFinish();
            }
        }
    }

    /// <summary>
    /// Offline or outside a room the component disables itself, which stops Update and FixedUpdate;
    /// the listeners below are still added and are removed in OnDestroy.
    /// </summary>
    void Start()
    {
        if (!PhotonNetwork.connected || !PhotonNetwork.inRoom)
        {
            this.enabled = false;
        }
        else if (photonView.isMine)
        {
            // Only the owner pushes its livery; remote copies receive it through SetImage or
            // CommenceDownloadLiveryImage.
            SendLiveryImage();
        }

        EventManager.AddListener<GameplayEvent.RouteSceneEndFadeOut>(OnRouteSceneEndFadeOut);
        EventManager.AddListener<GameplayEvent.SceneLoaded>(OnSceneLoaded);
        EventManager.AddListener<UIEvent.LiveryReported>(OnLiveryReported);
        EventManager.AddListener<GameplayEvent.GraphicQualityChanged>(OnGraphicQualityChanged);

        // A car created after the first scene has already loaded is ready at once; otherwise the
        // owner waits for OnSceneLoaded.
        if (BOGameObjectHandler.Instance.IsFirstSceneLoaded)
        {
            this.isReady = true;
        }
    }

    /// <summary>
    /// One-shot request: the next Update sets the rigidbody pause and clears the flag. While that
    /// pause is on, FixedUpdate's snap branch moves the remote copy onto the received pose every
    /// step.
    /// </summary>
    public bool DoPause;
    public void Update()
    {
        if (this.DoPause)
        {
            this.m_rigidBodyPause.pause = true;
            this.DoPause = false;
        }
    }

    void OnDestroy()
    {
        // Raised before unregistering, so listeners still find this car in the handler's
        // collections.
        EventManager.TriggerEvent(new MultiplayerEvents.NetworkCarDestroyed(this));

        if (BOGameObjectHandler.Instance)
        {
            // Removed both from the dictionary keyed by owner UserId and from the list by
            // reference, so both lookups stay consistent.
            BOGameObjectHandler.Instance.NetworkCarDictionary.Remove(player.np.UserId);
            BOGameObjectHandler.Instance.NetworkCarList.Remove(this);
        }

        if (DONDestroy != null)
        {
            DONDestroy(this);
            DONDestroy = null;
        }

        if (m_vehicleAudio != null)
        {
            m_vehicleAudio.OnKlaxonAudioIndex -= OnKlaxonAudioIndex;
        }

        EventManager.RemoveListener<GameplayEvent.RouteSceneEndFadeOut>(OnRouteSceneEndFadeOut);
        EventManager.RemoveListener<GameplayEvent.SceneLoaded>(OnSceneLoaded);
        EventManager.RemoveListener<UIEvent.LiveryReported>(OnLiveryReported);
        EventManager.RemoveListener<GameplayEvent.GraphicQualityChanged>(OnGraphicQualityChanged);

        // Stops pending livery waits and streaming, so their callbacks do not run after
        // destruction.
        StopAllCoroutines();
    }

    /// <summary>
    /// Moves a remote copy toward the received pose, then updates its visibility and join history.
    /// The owner's car skips all of this and only moves dummyPos.
    /// </summary>
    public void FixedUpdate()
    {
        if (PhotonNetwork.connected && PhotonNetwork.inRoom)
        {
            TimeSpan timeSpan = System.DateTime.Now.Subtract(lastReceivedData);

            // Requires a remote copy, a pause component, at least one packet and a newest packet
            // no older than 500 ms. Stale copies stay where they are.
            if (!photonView.isMine && m_rigidBodyPause != null && timeSpan.TotalMilliseconds <= elapsedTimeOffset && dataReceivedCount >= 1)
            {
                float distance = Vector3.Distance(carObject.transform.position, correctPlayerPos);

                // Example: a copy 7 units from the received position (7 > 5) is teleported there,
                // lifted 0.05 above the received height, with velocity cleared so physics does not
                // carry it on. A paused rigidbody is also snapped.
                if (distance > blinkDistanceOffset || m_rigidBodyPause.pause)
                {
                    carObject.transform.position = new Vector3(correctPlayerPos.x, correctPlayerPos.y + 0.05f, correctPlayerPos.z);
                    carObject.transform.rotation = correctPlayerRot;
                    m_rigidBody.velocity = Vector3.zero;
                }
                else if (distance > 0.2f)
                {
                    // Example: received at x = 100 with velocity (10, 0, 0) and 0.1 s since that
                    // packet, the target is x = 101. Lerp by a 0.02 s step moves 2% of the gap per
                    // call, and gaps of 0.2 or less are left alone.
                    Vector3 extrapolatedPosition = correctPlayerPos + currentVelocity * (Time.time - updateTime);
                    carObject.transform.position = Vector3.Lerp(carObject.transform.position, extrapolatedPosition, Time.deltaTime);
                    carObject.transform.rotation = Quaternion.Lerp(carObject.transform.rotation, correctPlayerRot, Time.deltaTime);
                }

                // Visibility and history are refreshed only while fresh packets keep arriving.
                ActivateCarObject();
                UpdateHistoryInPlayerQueuer();
            }

            // Dummy position
            if (dummyPos != null)
            {
                // Runs for owner and remote copies alike; on the owner's car correctPlayerPos is
                // never read from the stream, so the marker stays at its last value.
                dummyPos.transform.position = correctPlayerPos;
            }
        }
    }

    /// <summary>
    /// Only activity changes of this view's owner matter here; other players' changes only reach
    /// the log line.
    /// </summary>
    public override void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer)
    {
        if (otherPlayer == null)
        {
            return;
        }

        if (otherPlayer.UserId == photonView.owner.UserId)
        {
            // Before the first scene loads, an owner changing activity removes the copy entirely;
            // afterwards the copy stays and ActivateCarObject hides it while the owner is
            // inactive.
            if (!BOGameObjectHandler.Instance.IsFirstSceneLoaded)
            {
                Destroy(gameObject);
            }
            else
            {
                this.isInactive = otherPlayer.IsInactive;
            }
        }

        Debug.Log("Activity changed: " + otherPlayer.NickName + " is inactive :" + otherPlayer.IsInactive);
    }

    #endregion

    #region PHOTON
    /// <summary>
    /// Photon calls this on every serialization tick. The owner writes and every other client
    /// reads, so both sides must list the values in exactly the same order and with the same types.
    /// </summary>
    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // Nothing is written until SetComponents has finished. After that every packet carries
            // four inputs, position, rotation, velocity, track index and nine state values.
            if (isComponentSet)
            {
                if (m_CarInput != null)
                {
                    stream.SendNext(m_CarInput.steerInput);
                }
                else
                {
                    stream.SendNext(0);
                }

                if (m_CarInput != null)
                {
                    stream.SendNext(m_CarInput.throttleInput);
                }
                else
                {
                    stream.SendNext(0);
                }

                if (m_CarInput != null)
                {
                    stream.SendNext(m_CarInput.brakeInput);
                }
                else
                {
                    stream.SendNext(0);
                }

                if (m_CarInput != null)
                {
                    stream.SendNext(m_CarInput.handbrakeInput);
                }
                else
                {
                    stream.SendNext(0);
                }

                if (carObject != null)
                {
                    // Each axis is rounded to two decimals before sending, e.g. 12.3456 becomes
                    // 12.35, so the sent position is off by at most 0.005 per axis.
                    playerPosSend.x = (float)Math.Round(carObject.transform.position.x, 2);
                    playerPosSend.y = (float)Math.Round(carObject.transform.position.y, 2);
                    playerPosSend.z = (float)Math.Round(carObject.transform.position.z, 2);
                    stream.SendNext(playerPosSend);
                }
                else
                {
                    stream.SendNext(Vector3.zero);
                }

                if (m_CarInput != null)
                {
                    stream.SendNext(carObject.transform.rotation);
                }
                else
                {
                    stream.SendNext(Quaternion.identity);
                }

                if (m_rigidBody != null)
                {
                    stream.SendNext(m_rigidBody.velocity);
                }
                else
                {
                    stream.SendNext(Vector3.zero);
                }

                // The sender's track index, or 0 when no scene is current. ActivateCarObject
                // compares it with the receiver's own track index.
                if (GameController.Instance.sceneController != null && GameController.Instance.sceneController.CurrentScene != null)
                {
                    stream.SendNext(GameController.Instance.sceneController.TrackIndex);
                }
                else
                {
                    stream.SendNext(0);
                }

                // States go out as ints from the Get methods below; the reader relies on these
                // ints matching the positions of the nested enums.
                stream.SendNext(GetSignalStates());
                stream.SendNext(GetRearStates());
                stream.SendNext(GetHeadLampStates());
                stream.SendNext(GetDoorStates());
                stream.SendNext(GetWiperStates());
                stream.SendNext(isReady);
                stream.SendNext(GetEngineStates());
                stream.SendNext(GetReverseStates());
                stream.SendNext(GetStrobeStates());
            }
        }
        else
        {
            // Read order mirrors the write order exactly; one value added or removed on only one
            // side shifts every later cast and throws an InvalidCastException.
            float steer = (float)stream.ReceiveNext();
            float accel = (float)stream.ReceiveNext();
            float deaccel = (float)stream.ReceiveNext();
            float handbrake = (float)stream.ReceiveNext();

            correctPlayerPos = (Vector3)stream.ReceiveNext();
            correctPlayerRot = (Quaternion)stream.ReceiveNext();
            currentVelocity = (Vector3)stream.ReceiveNext();
            currentTrackIndex = (int)stream.ReceiveNext();

            // Each receiver below changes the machine controller only when the value differs from
            // its current state.
            ReceiveSignalStates((SignalStates)stream.ReceiveNext());
            ReceiveRearStates((RearStates)stream.ReceiveNext());
            ReceiveHeadLampStates((MachineController.Headlamp)stream.ReceiveNext());
            ReceiveDoorStates((DoorStates)stream.ReceiveNext());
            ReceiveWiperStates((MachineController.Wiper)stream.ReceiveNext());
            this.isReady = (bool)stream.ReceiveNext();
            ReceiveEngineStates((EngineStates)stream.ReceiveNext());
            ReceiveReverseStates((ReverseStates)stream.ReceiveNext());
            ReceiveStrobeStates((StrobeStates)stream.ReceiveNext());

            // Game-time stamp used by FixedUpdate to extrapolate from correctPlayerPos.
            updateTime = Time.time;

            // Inputs go into the remote copy's input component, which local input no longer
            // controls after SetComponents.
            if (m_CarInput != null)
            {
                m_CarInput.steerInput = steer;
                m_CarInput.throttleInput = accel;
                m_CarInput.brakeInput = deaccel;
                m_CarInput.handbrakeInput = handbrake;
            }

            // Wall-clock receipt time, checked against the 500 ms window in FixedUpdate.
            lastReceivedData = System.DateTime.Now;
            this.dataReceivedCount++;
        }
    }

    /// <summary>
    /// Rounded copy of the owner's position, written just before it is sent.
    /// </summary>
    private Vector3 playerPosSend = new Vector3();

    /// <summary>
    /// Not ready or owner inactive: hidden. Otherwise hidden when the sender's track index differs
    /// from this client's and shown when it matches or when there is no scene controller.
    /// </summary>
    private void ActivateCarObject()
    {
        if (this.isReady)
        {
            if (isInactive)
            {
                carObject.SetActive(false);
            }
            else
            {
                // On hiding an active car because of a track mismatch, SetEngineState(ENGINE_ON,
                // false) is called on its controller as well.
                if (GameController.Instance.sceneController != null && currentTrackIndex != GameController.Instance.sceneController.TrackIndex)
                {
                    if (carObject.activeSelf)
                    {
                        carObject.SetActive(false);
                        m_machineController.SetEngineState(VehicleState.ENGINE_ON, false);
                    }
                }
                else
                {
                    if (!carObject.activeSelf)
                    {
                        carObject.SetActive(true);
                    }
                }
            }
        }
        else
        {
            carObject.SetActive(false);
        }
    }

    /// <summary>
    /// Copies this copy's latest route, state, track and pose into the player's entry in the join
    /// history.
    /// </summary>
    private void UpdateHistoryInPlayerQueuer()
    {
        PlayerPosModel playerPosModel = null;
        for (int i = 0; i < BOPlayerQueuer.Instance.joinedPlayerHistory.Count; i++)
        {
            // Linear search that stops at the first entry with the owner's UserId; a player with
            // no entry gets no update.
            if (BOPlayerQueuer.Instance.joinedPlayerHistory[i].UserId == player.np.UserId)
            {
                playerPosModel = BOPlayerQueuer.Instance.joinedPlayerHistory[i];
                break;
            }
        }
        if (playerPosModel != null)
        {
            playerPosModel.gameplayRoute = gameplayRoute;
            playerPosModel.gameplayState = gameplayState;
            playerPosModel.trackIndex = currentTrackIndex;
            playerPosModel.position = correctPlayerPos;
            // Stored as Euler angles in degrees, not as a quaternion.
            playerPosModel.rotation = correctPlayerRot.eulerAngles;
            playerPosModel.BusId = player.busId;
        }
    }

    /// <summary>
    /// Editor only: a red sphere of radius 1 at the debug marker.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (dummyPos != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(dummyPos.transform.position, 1f);
        }
    }

    #endregion

    #region EVENT_LISTENER
    /// <summary>
    /// Has no effect on the owner's car, because SetLightBasedOnQuality returns early for it.
    /// </summary>
    private void OnGraphicQualityChanged(GameplayEvent.GraphicQualityChanged eve)
    {
        SetLightBasedOnQuality(eve.GraphicQuality);
    }

    /// <summary>
    /// A report against this car's owner switches the copy back to the bus's default livery;
    /// SetImage also ignores further chunks from reported players.
    /// </summary>
    private void OnLiveryReported(UIEvent.LiveryReported eve)
    {
        if (eve.reportedPhotonUserId == player.np.UserId)
        {
            SetLiveryToDefault();
        }
    }

    #endregion

    /// <summary>
    /// Fired by LiveryImage when a texture is set; it only clears the default flag.
    /// </summary>
    private void LiveryImage_OnTextureSet(byte[] imageData, string userId)
    {
        this.isLiveryDefault = false;
    }

    #region EVENT_LISTENER

    /// <summary>
    /// Only the owner sets readiness here; remote copies take isReady from each packet.
    /// </summary>
    private void OnSceneLoaded(GameplayEvent.SceneLoaded eve)
    {
        if (photonView.isMine)
        {
            this.isReady = true;
        }
    }

    private void OnRouteSceneEndFadeOut(GameplayEvent.RouteSceneEndFadeOut eve)
    {
        SetRouteAndState();
    }

    #endregion

    #region OTHER
    /// <summary>
    /// Loads "Textures/" plus the bus's default livery name from Resources into LiveryImage and
    /// puts it on every BusTexture.
    /// </summary>
    private void SetLiveryToDefault()
    {
        Bus bus = Database.GetBus(player.busId);
        string filePath = "Textures/" + bus.defaultLivery;
        this.LiveryImage.LoadTextureFromResources(filePath);
        for (int i = 0; i < m_busTexture.Length; i++)
        {
            m_busTexture[i].CloneMaterials();
            m_busTexture[i].SetLiveryTexture(this.LiveryImage.finalTex);
        }
        this.isLiveryDefault = true;
    }

    /// <summary>
    /// Serializes the game mode's last route and state to JSON and sends them with
    /// AllBufferedViaServer, so every client including the sender receives them, and players who
    /// join later get the buffered call too.
    /// </summary>
    private void SetRouteAndState()
    {
        Debug.Log("Set route and state");
        string routeJSON = JsonUtility.ToJson(GameController.Instance.gameMode.LastRoute);
        string stateJSON = JsonUtility.ToJson(GameController.Instance.gameMode.LastState);
        this.photonView.RPC("SetRouteAndStateRPC", PhotonTargets.AllBufferedViaServer, photonView.owner.UserId, routeJSON, stateJSON);
    }

    /// <summary>
    /// Calls whose UserId does not match this view's owner are ignored, so another car's route
    /// never overwrites this one.
    /// </summary>
    [PunRPC]
    private void SetRouteAndStateRPC(string UserId, string gameplayRouteJSON, string gameplayStateJSON)
    {
        if (photonView.owner.UserId == UserId)
        {
            Debug.Log("received update route and state:" + UserId);
            this.gameplayRoute = JsonUtility.FromJson<JsonDatabase.GameplayRoute>(gameplayRouteJSON);
            this.gameplayState = JsonUtility.FromJson<JsonDatabase.GameplayState>(gameplayStateJSON);
        }
    }

    /// <summary>
    /// Maps the controller's signal state to the SignalStates position; a state that matches none
    /// of the five is sent as 0, off.
    /// </summary>
    private int GetSignalStates()
    {
        if (m_machineController.signalStates == VehicleState.SIGNAL_OFF)
        {
            return 0;
        }
        else if (m_machineController.signalStates == VehicleState.SIGNAL_LEFT)
        {
            return 1;
        }
        else if (m_machineController.signalStates == VehicleState.SIGNAL_RIGHT)
        {
            return 2;
        }
        else if (m_machineController.signalStates == VehicleState.SIGNAL_HAZARD)
        {
            return 3;
        }
        else if (m_machineController.signalStates == VehicleState.SIGNAL_REVERSE)
        {
            return 4;
        }

        return 0;
    }

    /// <summary>
    /// Each case assigns and calls Enter only when the controller is in a different state, so the
    /// same value arriving every tick does not re-run the state's entry logic.
    /// </summary>
    private void ReceiveSignalStates(SignalStates signal)
    {
        if (m_machineController == null)
        {
            return;
        }
        currentSignalState = signal;
        bool signalChanged = false;
        switch (signal)
        {
            case SignalStates.SIGNAL_OFF:
                {
                    if (m_machineController.signalStates != VehicleState.SIGNAL_OFF)
                    {
                        m_machineController.signalStates = VehicleState.SIGNAL_OFF;
                        signalChanged = true;
                    }
                }
                break;
            case SignalStates.SIGNAL_LEFT:
                {
                    if (m_machineController.signalStates != VehicleState.SIGNAL_LEFT)
                    {
                        m_machineController.signalStates = VehicleState.SIGNAL_LEFT;
                        signalChanged = true;
                    }
                }
                break;
            case SignalStates.SIGNAL_RIGHT:
                {
                    if (m_machineController.signalStates != VehicleState.SIGNAL_RIGHT)
                    {
                        m_machineController.signalStates = VehicleState.SIGNAL_RIGHT;
                        signalChanged = true;
                    }
                }
                break;
            case SignalStates.SIGNAL_HAZARD:
                {
                    if (m_machineController.signalStates != VehicleState.SIGNAL_HAZARD)
                    {
                        m_machineController.signalStates = VehicleState.SIGNAL_HAZARD;
                        signalChanged = true;
                    }
                }
                break;
            case SignalStates.SIGNAL_REVERSE:
                {
                    if (m_machineController.signalStates != VehicleState.SIGNAL_REVERSE)
                    {
                        m_machineController.signalStates = VehicleState.SIGNAL_REVERSE;
                        signalChanged = true;
                    }
                }
                break;
            default:
                break;
        }

        if (signalChanged)
        {
            m_machineController.signalStates.Enter(m_machineController);
        }
    }

    /// <summary>
    /// Rear state as 0 brake, 1 city, 2 off; any other state is sent as brake.
    /// </summary>
    private int GetRearStates()
    {
        if (m_machineController.rearStates == VehicleState.REAR_BRAKE)
        {
            return 0;
        }
        else if (m_machineController.rearStates == VehicleState.REAR_CITY)
        {
            return 1;
        }
        else if (m_machineController.rearStates == VehicleState.REAR_OFF)
        {
            return 2;
        }

        return 0;
    }

    /// <summary>
    /// Same change-only pattern as the signal receiver: assign, then Enter once.
    /// </summary>
    private void ReceiveRearStates(RearStates rearState)
    {
        if (m_machineController == null)
        {
            return;
        }
        currentRearState = rearState;
        bool rearChanged = false;
        switch (rearState)
        {
            case RearStates.REAR_BRAKE:
                {
                    if (m_machineController.rearStates != VehicleState.REAR_BRAKE)
                    {
                        m_machineController.rearStates = VehicleState.REAR_BRAKE;
                        rearChanged = true;
                    }
                }
                break;
            case RearStates.REAR_CITY:
                {
                    if (m_machineController.rearStates != VehicleState.REAR_CITY)
                    {
                        m_machineController.rearStates = VehicleState.REAR_CITY;
                        rearChanged = true;
                    }
                }
                break;
            case RearStates.REAR_OFF:
                {
                    if (m_machineController.rearStates != VehicleState.REAR_OFF)
                    {
                        m_machineController.rearStates = VehicleState.REAR_OFF;
                        rearChanged = true;
                    }
                }
                break;
            default:
                break;
        }

        if (rearChanged)
        {
            m_machineController.rearStates.Enter(m_machineController);
        }
    }

    /// <summary>
    /// Reverse light on is 1; off or any other state is 0.
    /// </summary>
    private int GetReverseStates()
    {
        if (m_machineController.reverseStates == VehicleState.REVERSE_ON)
        {
            return 1;
        }
        else if (m_machineController.reverseStates == VehicleState.REVERSE_OFF)
        {
            return 0;
        }

        return 0;
    }

    /// <summary>
    /// Enter runs only when the reverse state actually changes.
    /// </summary>
    private void ReceiveReverseStates(ReverseStates reverseState)
    {
        if (m_machineController == null)
        {
            return;
        }
        currentReverseState = reverseState;
        bool reverseChanged = false;
        switch (reverseState)
        {
            case ReverseStates.REVERSE_ON:
                {
                    if (m_machineController.reverseStates != VehicleState.REVERSE_ON)
                    {
                        m_machineController.reverseStates = VehicleState.REVERSE_ON;
                        reverseChanged = true;
                    }
                }
                break;
            case ReverseStates.REVERSE_OFF:
                {
                    if (m_machineController.reverseStates != VehicleState.REVERSE_OFF)
                    {
                        m_machineController.reverseStates = VehicleState.REVERSE_OFF;
                        reverseChanged = true;
                    }
                }
                break;
            default:
                break;
        }

        if (reverseChanged)
        {
            m_machineController.reverseStates.Enter(m_machineController);
        }
    }

    /// <summary>
    /// Engine on is 1; off or any other state is 0.
    /// </summary>
    private int GetEngineStates()
    {
        if (m_machineController.engineState == VehicleState.ENGINE_OFF)
        {
            return 0;
        }
        else if (m_machineController.engineState == VehicleState.ENGINE_ON)
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Enter runs only when the engine state actually changes.
    /// </summary>
    private void ReceiveEngineStates(EngineStates engineState)
    {
        if (m_machineController == null)
        {
            return;
        }
        currentEngineState = engineState;
        bool engineChanged = false;
        switch (engineState)
        {
            case EngineStates.ENGINE_OFF:
                {
                    if (m_machineController.engineState != VehicleState.ENGINE_OFF)
                    {
                        m_machineController.engineState = VehicleState.ENGINE_OFF;
                        engineChanged = true;
                    }
                }
                break;
            case EngineStates.ENGINE_ON:
                {
                    if (m_machineController.engineState != VehicleState.ENGINE_ON)
                    {
                        m_machineController.engineState = VehicleState.ENGINE_ON;
                        engineChanged = true;
                    }
                }
                break;
            default:
                break;
        }

        if (engineChanged)
        {
            m_machineController.engineState.Enter(m_machineController);
        }
    }

    /// <summary>
    /// Sends the controller's Headlamp enum value directly, so both sides must share the same
    /// MachineController.Headlamp definition.
    /// </summary>
    private int GetHeadLampStates()
    {
        return (int)m_machineController.headlamp;
    }

    /// <summary>
    /// Maps each Headlamp value to its VehicleState and calls Enter only on change; values outside
    /// the four cases are ignored.
    /// </summary>
    private void ReceiveHeadLampStates(MachineController.Headlamp headlampState)
    {
        if (m_machineController == null)
        {
            return;
        }

        currentHeadlamp = headlampState;
        bool headlampChanged = false;

        switch (headlampState)
        {
            case MachineController.Headlamp.Dim:
                {
                    if (m_machineController.currentHeadlampStates != VehicleState.HEADLAMP_DIM)
                    {
                        m_machineController.currentHeadlampStates = VehicleState.HEADLAMP_DIM;
                        headlampChanged = true;
                    }
                }
                break;

            case MachineController.Headlamp.Far:
                {
                    if (m_machineController.currentHeadlampStates != VehicleState.HEADLAMP_FAR)
                    {
                        m_machineController.currentHeadlampStates = VehicleState.HEADLAMP_FAR;
                        headlampChanged = true;
                    }
                }
                break;

            case MachineController.Headlamp.Near:
                {
                    if (m_machineController.currentHeadlampStates != VehicleState.HEADLAMP_NEAR)
                    {
                        m_machineController.currentHeadlampStates = VehicleState.HEADLAMP_NEAR;
                        headlampChanged = true;
                    }
                }
                break;

            case MachineController.Headlamp.Off:
                {
                    if (m_machineController.currentHeadlampStates != VehicleState.HEADLAMP_OFF)
                    {
                        m_machineController.currentHeadlampStates = VehicleState.HEADLAMP_OFF;
                        headlampChanged = true;
                    }
                }
                break;

            default: break;
        }

        if (headlampChanged)
        {
            m_machineController.currentHeadlampStates.Enter(m_machineController);
        }
    }

    /// <summary>
    /// A closed door is 1 and an open door 0; any other state is sent as open.
    /// </summary>
    private int GetDoorStates()
    {
        if (m_machineController.doorStates == VehicleState.DOOR_CLOSE)
        {
            return 1;
        }
        else if (m_machineController.doorStates == VehicleState.DOOR_OPEN)
        {
            return 0;
        }

        return 0;
    }

    /// <summary>
    /// No Enter call here: a change calls ToggleDoors(true) for a closed door and
    /// ToggleDoors(false) for an open one, and currentDoorState is only updated on change.
    /// </summary>
    private void ReceiveDoorStates(DoorStates doorState)
    {
        if (m_machineController == null)
        {
            return;
        }

        switch (doorState)
        {
            case DoorStates.DOOR_CLOSE:
                {
                    if (m_machineController.doorStates != VehicleState.DOOR_CLOSE)
                    {
                        m_machineController.doorStates = VehicleState.DOOR_CLOSE;
                        currentDoorState = doorState;
                        m_machineController.vVisualEffects.ToggleDoors(true);
                    }
                }
                break;
            case DoorStates.DOOR_OPEN:
                {
                    if (m_machineController.doorStates != VehicleState.DOOR_OPEN)
                    {
                        m_machineController.doorStates = VehicleState.DOOR_OPEN;
                        currentDoorState = doorState;
                        m_machineController.vVisualEffects.ToggleDoors(false);
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sends the controller's Wiper enum value directly, so both sides must share the same
    /// MachineController.Wiper definition.
    /// </summary>
    private int GetWiperStates()
    {
        return (int)m_machineController.wiperMode;
    }

    /// <summary>
    /// Enter is called inside each case and only when the wiper state changes; unknown values are
    /// ignored.
    /// </summary>
    private void ReceiveWiperStates(MachineController.Wiper wiperMode)
    {
        if (m_machineController == null)
        {
            return;
        }

        switch (wiperMode)
        {
            case MachineController.Wiper.Intermittent:
                {
                    if (m_machineController.wiperState != VehicleState.WIPER_INTERMITTENT)
                    {
                        m_machineController.wiperState = VehicleState.WIPER_INTERMITTENT;
                        currentWiperMode = wiperMode;
                        m_machineController.wiperState.Enter(m_machineController);
                    }
                }
                break;

            case MachineController.Wiper.Medium:
                {
                    if (m_machineController.wiperState != VehicleState.WIPER_MEDIUM)
                    {
                        m_machineController.wiperState = VehicleState.WIPER_MEDIUM;
                        currentWiperMode = wiperMode;
                        m_machineController.wiperState.Enter(m_machineController);
                    }
                }
                break;

            case MachineController.Wiper.Off:
                {
                    if (m_machineController.wiperState != VehicleState.WIPER_OFF)
                    {
                        m_machineController.wiperState = VehicleState.WIPER_OFF;
                        currentWiperMode = wiperMode;
                        m_machineController.wiperState.Enter(m_machineController);
                    }
                }
                break;

            default: break;
        }
    }

    /// <summary>
    /// Strobes on is 1; off or any other state is 0.
    /// </summary>
    private int GetStrobeStates()
    {
        if (m_machineController.currentStrobesStates == VehicleState.STROBES_OFF)
        {
            return 0;
        }
        else if (m_machineController.currentStrobesStates == VehicleState.STROBES_ON)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Enter runs only when the strobe state actually changes.
    /// </summary>
    private void ReceiveStrobeStates(StrobeStates strobeState)
    {
        if (m_machineController == null)
        {
            return;
        }
        currentStrobeState = strobeState;
        bool strobeChanged = false;
        switch (strobeState)
        {
            case StrobeStates.STROBES_OFF:
                {
                    if (m_machineController.currentStrobesStates != VehicleState.STROBES_OFF)
                    {
                        m_machineController.currentStrobesStates = VehicleState.STROBES_OFF;
                        strobeChanged = true;
                    }
                }
                break;
            case StrobeStates.STROBES_ON:
                {
                    if (m_machineController.currentStrobesStates != VehicleState.STROBES_ON)
                    {
                        m_machineController.currentStrobesStates = VehicleState.STROBES_ON;
                        strobeChanged = true;
                    }
                }
                break;
            default: break;
        }

        if (strobeChanged)
        {
            m_machineController.currentStrobesStates.Enter(m_machineController);
        }
    }

    /// <summary>
    /// Sends the horn clip index to every other client together with the local player, so receivers
    /// can check which car it belongs to.
    /// </summary>
    private void OnKlaxonAudioIndex(int clipIndex)
    {
        photonView.RPC("PlayKlaxon", PhotonTargets.Others, PhotonNetwork.player, clipIndex);
    }

    /// <summary>
    /// The RPC reaches every client's copy of this view; it plays only when the view's owner is the
    /// player named in the call.
    /// </summary>
    [PunRPC]
    private void PlayKlaxon(PhotonPlayer player, int clipIndex)
    {
        if (photonView.owner.ID == player.ID)
        {
            m_vehicleAudio.DoKlaxonAudio(clipIndex);
        }
    }

    /// <summary>
    /// Receives one chunk of the owner's livery bytes. Chunks are merged by LiveryImage.SetByte,
    /// and OnSetImage fires once the whole image is there.
    /// </summary>
    [PunRPC]
    private void SetImage(byte[] image, string userId, int startIndex, int endIndex, int totalByte, PhotonMessageInfo info)
    {
        // Rejects calls whose sender is not this view's owner, and calls that arrive before an
        // owner or sender is known.
        if (info.sender == null || photonView.owner == null || info.sender.ID != photonView.owner.ID)
        {
            return;
        }
        if (BOGameObjectHandler.Instance.reportedLiveryPhotonUserIds.Contains(this.player.np.UserId))
        {
            return;
        }
        // The user id must belong to this car's owner and not to the local player, and the view
        // must be a remote copy.
        if (userId != PhotonNetwork.player.UserId && this.player.np.UserId == userId && !photonView.isMine && photonView.owner.UserId == userId)
        {
            // Start, end and total all zero means the owner has no livery; subscribers are told
            // with null and nothing is stored.
            if (startIndex == 0 && endIndex == 0 && totalByte == 0)
            {
                if (OnSetImage != null)
                {
                    OnSetImage(null);
                }
                return;
            }
            this.LiveryImage.SetByte(image, startIndex, endIndex, totalByte, () => {
                isLiveryDefault = false;
            });
            // Textures are reapplied after every chunk, using whatever finalTex LiveryImage holds
            // at that point.
            if (m_busTexture != null)
            {
                for (int i = 0; i < m_busTexture.Length; i++)
                {
                    m_busTexture[i].CloneMaterials();
                    m_busTexture[i].SetLiveryTexture(this.LiveryImage.finalTex);
                }
            }
            if (this.OnSetImage != null)
            {
                Debug.Log("Processing set image");
                // Subscribers are called once, with the finished texture, and then cleared;
                // SubscribeSetImage handles later subscribers.
                if (LiveryImage.IsByteComplete)
                {
                    Debug.Log("Bytes completed!");
                    this.OnSetImage(this.LiveryImage.finalTex);
                    OnSetImage = null;
                }
                else
                {
                    Debug.Log("Bytes isn't complete");
                }
            }
        }
    }

    #endregion

    #region PRIVATE_METHOD
    /// <summary>
    /// Owner only: publishes its livery through the configured send method, but only while the
    /// first scene has not yet loaded.
    /// </summary>
    private void SendLiveryImage()
    {
        Resources.UnloadUnusedAssets();
        if (BOGameObjectHandler.Instance.IsFirstSceneLoaded)
        {
            return;
        }
        if (player != null)
        {
            if (BOLiveryManager.Instance.sendMethod == BOLiveryManager.SendMethod.PHOTON_RPC)
            {
                float sendLiveryDelay = GameController.Instance.database.gameConfig.multiplayer.livery.sendLiveryDelay;
                // The PHOTON_RPC path streams the image through imageStreamer after the configured
                // delay; when the texture is ready, it is kept locally, cached under the owner's
                // id and passed to subscribers.
                StartCoroutine(imageStreamer.loadImageRoutine(this.photonView, false, sendLiveryDelay, delegate (Texture2D x)
                {
                    this.LiveryImage.SetTexture(x);
                    BOLiveryManager.Instance.Add(player.np.UserId, x);
                    if (OnSetImage != null)
                    {
                        OnSetImage(x);
                    }
                }));
            }
            else if (BOLiveryManager.Instance.sendMethod == BOLiveryManager.SendMethod.BUSSID_SERVER)
            {
                Debug.LogWarning("set livery using bussid server");
                // The server path does not stream; it uses the pre-resized texture from
                // BOImageHolder locally and caches it under the owner's id.
                Texture2D resizedTex = BOImageHolder.Instance.resizedTex;
                this.LiveryImage.SetTexture(resizedTex);
                BOLiveryManager.Instance.Add(player.np.UserId, resizedTex);
                if (OnSetImage != null)
                {
                    OnSetImage(resizedTex);
                }
            }
        }
    }

    /// <summary>
    /// Fetches the owner's livery by UserId and applies and caches it. Every path, including early
    /// exit, success and error, ends by calling onFinish.
    /// </summary>
    private void DownloadLiveryImage(Action onFinish)
    {
        // The owner's "b_lvry" property set to false skips the request and tells subscribers null;
        // a missing key still lets the request go ahead.
        if (this.photonView.owner.CustomProperties.ContainsKey("b_lvry"))
        {
            bool hasLivery = (bool)this.photonView.owner.CustomProperties["b_lvry"];
            if (!hasLivery)
            {
                onFinish();
                if (OnSetImage != null)
                {
                    OnSetImage(null);
                }
                return;
            }
        }
        BusSimulator.Modules.BussidAPI.GetRequest request = new BusSimulator.Modules.BussidAPI.GetRequest();
        request.playfabId = this.player.np.UserId;
        BusSimulator.Modules.BussidAPI.Instance.Get(request, result =>
        {
            // The copy may have been destroyed or deactivated while the request was pending; then
            // only onFinish runs.
            if (this == null || this.gameObject == null || !this.gameObject.activeInHierarchy)
            {
                onFinish();
                return;
            }
            Debug.Log("Loaded livery");
            ApplyLivery(result.image);
            BOLiveryManager.Instance.Add(player.np.UserId, result.image);
            if (OnSetImage != null)
            {
                Debug.Log("Processing set image");
                if (LiveryImage.IsByteComplete)
                {
                    Debug.Log("Bytes completed!");
                    this.OnSetImage(this.LiveryImage.finalTex);
                    OnSetImage = null;
                }
                else
                {
                    Debug.Log("Bytes isn't complete");
                }
            }
            if (OnSetImage != null)
            {
                OnSetImage(result.image);
            }
            onFinish();
        }
        , () =>
        {
            // On failure subscribers get null and onFinish still runs, so callers waiting on it
            // are not left hanging.
            if (OnSetImage != null)
            {
                OnSetImage(null);
            }
            Debug.LogError("Error download livery image");
            onFinish();
        }
        );
    }

    /// <summary>
    /// Subscribers receive the finished livery texture, or null when the owner has none or the
    /// download fails.
    /// </summary>
    public delegate void _OnSetImage(Texture2D texture);
    public _OnSetImage OnSetImage;

    /// <summary>
    /// Calls back right away if the image is already complete; otherwise the callback is queued on
    /// OnSetImage until SetImage or a download delivers it.
    /// </summary>
    public void SubscribeSetImage(_OnSetImage onNext)
    {
        if (LiveryImage.IsByteComplete)
        {
            onNext(LiveryImage.finalTex);
        }
        else
        {
            OnSetImage += onNext;
        }
    }

    /// <summary>
    /// Loads each default horn from "Sounds/" into PlayerAudio slot i and copies it into
    /// customKlaxonAudio[i]; that array must be at least as long as defaultHorns or an
    /// IndexOutOfRangeException is thrown.
    /// </summary>
    private void LoadDefaultHorns()
    {
        Debug.Log("Load default horn", this.gameObject);
        Database database = GameController.Instance.database;
        for (int i = 0; i < database.defaultHorns.Length; i++)
        {
            string defaultAudioResource = "Sounds/" + database.defaultHorns[i];
            m_playerAudio.LoadAudio(i, defaultAudioResource, PlayerAudio.FileSource.RESOURCE, null);
            Debug.Log("index: " + i + " of length " + m_vehicleAudio.klaxon.customKlaxonAudio.Length);
            this.m_vehicleAudio.klaxon.customKlaxonAudio[i] = m_playerAudio.GetAudioClip(i);
        }
    }

    /// <summary>
    /// Remote copies only: destroys the GameObject of the first GreedyNativeTrigger found among
    /// active children.
    /// </summary>
    private void RemoveGreedyNativeTrigger()
    {
        GreedyNativeTrigger t = carObject.GetComponentInChildren<GreedyNativeTrigger>();
        if (t != null)
        {
            Destroy(t.gameObject);
        }
    }

    private void PrepareLightReference()
    {
        // Nearlight
        if ((m_visualEffects.nearLight != null) && meshNearLight == null)
        {
            this.realtimeNearLight = m_visualEffects.nearLight;
            Vector3 position = m_visualEffects.nearLight.transform.position;
            Quaternion rotation = m_visualEffects.nearLight.transform.rotation;
            // Each prefab instance is parented beside the original, then given the original's
            // world position and rotation so it sits where the real light is.
            GameObject gameObject = Instantiate(Resources.Load("LightMesh/LampuDekat") as GameObject);
            gameObject.transform.parent = m_visualEffects.nearLight.transform.parent;
            gameObject.transform.position = position;
            gameObject.transform.rotation = rotation;
            this.meshNearLight = gameObject;
        }

        // Farlight
        if ((m_visualEffects.farLight != null) && meshFarLight == null)
        {
            this.realtimeFarLight = m_visualEffects.farLight;
            Vector3 position = m_visualEffects.farLight.transform.position;
            Quaternion rotation = m_visualEffects.nearLight.transform.rotation;
            GameObject gameObject = Instantiate(Resources.Load("LightMesh/LampuJauh") as GameObject);
            gameObject.transform.parent = m_visualEffects.farLight.transform.parent;
            gameObject.transform.position = position;
            gameObject.transform.rotation = rotation;
            this.meshFarLight = gameObject;
        }
    }

    /// <summary>
    /// Points the visual effects at the chosen light set and deactivates the other. Both sets must
    /// already exist from PrepareLightReference.
    /// </summary>
    private void SetLightType(PlayerLightType lightType)
    {
        if (this.photonView == null)
        {
            return;
        }

        if (lightType == PlayerLightType.MESH)
        {
            m_visualEffects.nearLight = this.meshNearLight;
            m_visualEffects.farLight = this.meshFarLight;

            this.realtimeNearLight.SetActive(false);
            this.realtimeFarLight.SetActive(false);
        }
        else if (lightType == PlayerLightType.REALTIME)
        {
            m_visualEffects.nearLight = this.realtimeNearLight;
            m_visualEffects.farLight = this.realtimeFarLight;

            this.meshNearLight.SetActive(false);
            this.meshFarLight.SetActive(false);
        }
        // Re-enters the current headlamp state so the newly selected objects take on the lamp
        // setting already in force.
        if (m_machineController != null && m_machineController.currentHeadlampStates != null)
        {
            m_machineController.currentHeadlampStates.Enter(m_machineController);
        }
    }

    /// <summary>
    /// Reads the graphic setting from the local player's settings.
    /// </summary>
    private void SetLightBasedOnQuality()
    {
        int quality = GameController.Instance.player.settings.graphic;
        SetLightBasedOnQuality(quality);
    }

    /// <summary>
    /// Remote copies only. Example: a room whose "maxplyrcount" is 6 (6 ≥ 4) always uses mesh
    /// lights; below 4 the graphic setting decides.
    /// </summary>
    private void SetLightBasedOnQuality(int quality)
    {
        if (photonView.isMine)
        {
            return;
        }

        if (PhotonNetwork.room.CustomProperties.ContainsKey("maxplyrcount"))
        {
            int maxplayercount = (int)PhotonNetwork.room.CustomProperties["maxplyrcount"];
            if (maxplayercount >= 4)
            {
                SetLightType(PlayerLightType.MESH);
                return;
            }
        }
        // Settings 1 and 3 choose mesh lights and 5 chooses realtime; any other value leaves the
        // current light type as it is.
        switch (quality)
        {
            case 1:
                SetLightType(PlayerLightType.MESH);
                break;

            case 3:
                SetLightType(PlayerLightType.MESH);
                break;

            case 5:
                SetLightType(PlayerLightType.REALTIME);
                break;
        }
    }

    /// <summary>
    /// Remote copies only: destroys the GameObject of the first PlayerSignsController found among
    /// active children.
    /// </summary>
    private void RemovePlayerSign()
    {
        PlayerSignsController playerSignsController = carObject.GetComponentInChildren<PlayerSignsController>();
        if (playerSignsController != null)
        {
            Destroy(playerSignsController.gameObject);
        }
    }

    private void SetAffectedByLightLayers()
    {
        Transform[] transforms = GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < transforms.Length - 1; i++)
        {
            Transform transform = transforms[i];
        }
    }

    /// <summary>
    /// Light components found under the realtime light objects, collected by ConfigureLightMask.
    /// </summary>
    private Light[] rtFarLights;
    private Light[] rtNearLights;

    /// <summary>
    /// Collects the Light components under the active realtime light objects. The owner's own
    /// lights drop the "Player" layer from their culling mask, while remote copies' lights add it.
    /// </summary>
    private void ConfigureLightMask()
    {
        rtFarLights = realtimeFarLight.GetComponentsInChildren<Light>();
        rtNearLights = realtimeNearLight.GetComponentsInChildren<Light>();

        if (rtFarLights == null || rtNearLights == null)
            return;

        if (photonView.isMine)
        {
            RemoveCullMask("Player", ref rtFarLights);
            RemoveCullMask("Player", ref rtNearLights);
        }
        else
        {
            AddCullMask("Player", ref rtFarLights);
            AddCullMask("Player", ref rtNearLights);
        }
    }

    /// <summary>
    /// Example: if "Player" were layer 8, 1 &lt;&lt; 8 is 256, and OR-ing sets that one bit on
    /// every light without touching the others.
    /// </summary>
    private void AddCullMask(string layerName, ref Light[] lights)
    {
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].cullingMask |= 1 << LayerMask.NameToLayer(layerName);
        }
    }

    /// <summary>
    /// Clears the same single bit with AND NOT, e.g. a mask of 0b1_0000_0001 with bit 8 removed
    /// becomes 0b1.
    /// </summary>
    private void RemoveCullMask(string layerName, ref Light[] lights)
    {
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].cullingMask &= ~(1 << LayerMask.NameToLayer(layerName));
        }
    }

    #endregion

    /// <summary>
    /// Signature of the one-shot DONDestroy callback, which receives the car being destroyed.
    /// </summary>
    public delegate void _DONDestroy(NetworkCar networkCar);
    public Texture2D otherTex;
    public string testFilePath;

}
