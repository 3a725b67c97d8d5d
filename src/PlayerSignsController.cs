/*
 * Makes AI traffic cars react to the player's horn, high beam and engine noise. A telolet event
 * turns on two trigger volumes for one second: same-direction cars entering the small one may pull
 * aside, and oncoming buses entering the large one may honk back after a random delay. While the
 * dim is on, outside multiplayer, each frame sphere-casts ahead to beam oncoming cars in or beside
 * the player's lane. The same frame walks up to LaneDimLength lane points from the player's
 * current point, crossing lane ends through EndPointTraverseLaneDim, and beams the first oncoming
 * car that has reserved one of them. A third, always-on trigger starts and stops engine audio on
 * passing oncoming cars by speed gap.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;


using BusSimulator.Core;
using BusSimulator.Modules;

using DG.Tweening;

using EVP;



using UnityEngine;

using Random = UnityEngine.Random;

public class PlayerSignsController : MonoBehaviour
{
    /// <summary>
    /// Awake reads BUSSIDPlayerFinder and EVP.VehicleController from this transform, so both must
    /// be on it; its rotation is also the reference for every IsOppositeDirection check.
    /// </summary>
    [Tooltip("Reference for player transform")]
    public Transform PlayerTransform;

    /// <summary>
    /// Enabled for one second per telolet; same-direction cars entering it may be told to move
    /// aside.
    /// </summary>
    [SerializeField] private PlayerSignTrigger KlaxonTrigger;
    /// <summary>
    /// Enabled with KlaxonTrigger; only oncoming buses that enter it react, by honking back.
    /// </summary>
    [SerializeField] private PlayerSignTrigger KlaxonLargeTrigger;
    /// <summary>
    /// Left active; its enter, stay and exit callbacks drive traffic engine audio.
    /// </summary>
    [SerializeField] private PlayerSignTrigger EngineAudioTrigger;
    /// <summary>
    /// Origin of the dim sphere cast, and its forward axis gives the cast direction.
    /// </summary>
    [SerializeField] private Transform DimRayStartPos;

    [Header("Ray Dim Properties")]
    [Tooltip("minimum rotation of opposite vehicle relative to player")]
    public float MinRotationTolerance;
    [Tooltip("maximum rotation of opposite vehicle relative to player")]
    public float MaxRotationTolerance = 90f;
    [Tooltip("radius of SphereCast shot from player")]
    public float CastRadius = 3f;
    [Tooltip("how far the SphereCast")]
    public float DimDistance = 100f;
    [Tooltip("Number of SphereCast shot from car")]
    public int RayCount = 5;
    [Tooltip("distance between spherecast horizontally. More far it is, more spread out the cast")]
    public float RayOffset = 0.2f;
    /// <summary>
    /// The traversal adds the starting point and then steps j from 1 while j &lt; LaneDimLength, so
    /// a value of 15 gives at most 15 points per frame.
    /// </summary>
    [Tooltip("how far dim using data point in lane")]
    public int LaneDimLength = 15;
    [Range(0f, 1f)]
    [Tooltip("probability opponent car would react to dim. 1 = always react, 0 = won't react")]
    public float DimProbability = 1f;

    /// <summary>
    /// A roll from Random.Range(0, 1) below this value makes the bus honk back; 0 disables it.
    /// </summary>
    [Header("Klaxon Back Properties")]
    [Range(0f, 1)]
    [Tooltip("probability opposite vehicle react to klaxon and klaxon back")]
    public float KlaxonBackProbability = 1f;
    /// <summary>
    /// The honk-back delay is drawn uniformly between KlaxonDelayMin and KlaxonDelayMax and passed
    /// to PlayKlaxon.
    /// </summary>
    [Tooltip("minimum random value opposite vehicle wait to klaxon back")]
    public float KlaxonDelayMin = 1f;
    [Tooltip("maximum random value opposite vehicle wait to klaxon back")]
    public float KlaxonDelayMax = 3f;

    [Header("Klaxon Aside Properties")]
    [Tooltip("probability vehicle in front of player would go aside")]
    [Range(0f, 1f)]
    public float KlaxonRespondProbability = 1f;

    /// <summary>
    /// Compared with the absolute gap between player and car speed: audio starts on enter when the
    /// gap is greater, and stops during stay when it is equal or less; e.g. player 20, car 15,
    /// threshold 3 gives a gap of 5, so audio starts.
    /// </summary>
    [Header("Overtake Properties")]
    public float minSpeedDifference = 3f;

    public class ChangeLaneEvent : GameEvent
    {
        public bool Left;

        public ChangeLaneEvent(bool left) => Left = left;
    }

    public class SetForcedThrottleEvent : GameEvent
    {
        public bool ForcedThrottle;

        public SetForcedThrottleEvent(bool forcedThrottle) => ForcedThrottle = forcedThrottle;
    }

    public class ClearReservedPoints : GameEvent
    {
    }



    /// <summary>
    /// Cars already beamed by the sphere cast, so SetBeamed(true) runs once per car until dim is
    /// switched off and the list is cleared.
    /// </summary>
    private List<BUSSIDTrafficCar> detectedCars = new List<BUSSIDTrafficCar>();
    /// <summary>
    /// Points visited by the latest traversal; rebuilt every frame, it also stops
    /// EndPointTraverseLaneDim from picking a point twice and feeds the gizmos.
    /// </summary>
    private List<TSPoints> laneDimList = new List<TSPoints>();

    private Coroutine colliderActiveRoutine;

    private BUSSIDPlayerFinder playerFinder;
    private EVP.VehicleController vehicleController;
    /// <summary>
    /// Set only by the GiveDim event; gates all per-frame dim work.
    /// </summary>
    private bool isDim;
    /// <summary>
    /// Last lane index reported by the player finder, matched against traffic car lanes in
    /// DetectCarRaycast.
    /// </summary>
    private int currentLane;
    /// <summary>
    /// Name of the last telolet played, handed to buses that honk back so they replay that sound.
    /// </summary>
    private string lastKlaxonName;

    /// <summary>
    /// Hooks the player finder, both gameplay events and the three triggers, then hides both klaxon
    /// triggers so they only act inside the window opened by OnPlayTelolet.
    /// </summary>
    private void Awake()
    {
        playerFinder = PlayerTransform.GetComponent<BUSSIDPlayerFinder>();
        playerFinder.onPointChanged += PlayerFinderOnPointChanged;

        vehicleController = PlayerTransform.GetComponent<EVP.VehicleController>();

        EventManager.AddListener<GameplayEvent.PlayTelolet>(OnPlayTelolet);
        EventManager.AddListener<GameplayEvent.GiveDim>(OnGiveDim);

        KlaxonTrigger.OnCarTriggerEnter += Klaxon_OnCarTriggerEnter;
        KlaxonTrigger.OnCarTriggerStay += Klaxon_OnCarTriggerStay;

        KlaxonLargeTrigger.OnCarTriggerEnter += KlaxonLarge_OnCarTriggerEnter;
        KlaxonLargeTrigger.OnCarTriggerStay += KlaxonLarge_OnCarTriggerStay;

        EngineAudioTrigger.OnCarTriggerEnter += EngineAudio_OnCarTriggerEnter;
        EngineAudioTrigger.OnCarTriggerStay += EngineAudio_OnCarTriggerStay;
        EngineAudioTrigger.OnCarTriggerExit += EngineAudio_OnCarTriggerExit;

        KlaxonTrigger.gameObject.SetActive(false);
        KlaxonLargeTrigger.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Guards the case where Awake failed before playerFinder was assigned.
        if (playerFinder != null)
        {
            playerFinder.onPointChanged -= PlayerFinderOnPointChanged;
        }

        EventManager.RemoveListener<GameplayEvent.PlayTelolet>(OnPlayTelolet);
        EventManager.RemoveListener<GameplayEvent.GiveDim>(OnGiveDim);

        KlaxonTrigger.OnCarTriggerEnter -= Klaxon_OnCarTriggerEnter;
        KlaxonTrigger.OnCarTriggerStay -= Klaxon_OnCarTriggerStay;

        KlaxonLargeTrigger.OnCarTriggerEnter -= KlaxonLarge_OnCarTriggerEnter;
        KlaxonLargeTrigger.OnCarTriggerStay -= KlaxonLarge_OnCarTriggerStay;
    }

    private void OnPlayTelolet(GameplayEvent.PlayTelolet eve)
    {
        // Stored before the triggers switch on, so a bus entering the large trigger right away
        // honks back with this sound.
        lastKlaxonName = eve.playedTelolet.name;

        SetColliderActive(KlaxonTrigger.gameObject, 1f);
        SetColliderActive(KlaxonLargeTrigger.gameObject, 1f);
    }

    /// <summary>
    /// Shows the object, waits activeTime seconds of scaled time, then hides it again.
    /// </summary>
    private IEnumerator SetColliderActiveRoutine(GameObject colliderObject, float activeTime)
    {
        colliderObject.SetActive(true);
        yield return new WaitForSeconds(activeTime);
        colliderObject.SetActive(false);
    }

    /// <summary>
    /// Each call starts its own coroutine, so the two klaxon triggers each get a separate
    /// one-second window.
    /// </summary>
    private void SetColliderActive(GameObject colliderObject, float activeTime)
    {
        if (colliderActiveRoutine != null) StopCoroutine(colliderActiveRoutine);

        StartCoroutine(SetColliderActiveRoutine(colliderObject, activeTime));
    }

    private void SetColliderActive(GameObject colliderObject, bool isActive)
    {
        colliderObject.SetActive(isActive);
    }

    /// <summary>
    /// Turning the dim off empties both lists, so a car beamed earlier can be added and beamed
    /// again the next time the dim comes on.
    /// </summary>
    private void OnGiveDim(GameplayEvent.GiveDim eve)
    {
        isDim = eve.IsOn;

        if (!eve.IsOn)
        {
            ReleaseDetectedCarRaycast();
            laneDimList.Clear();
        }
    }

    private void UpdateDim()
    {
        // In multiplayer mode neither the cast nor the lane walk runs, even with the dim on.
        if (GameController.Instance.gameMode == GameMode.MULTIPLAYER_MODE) return;

        if (isDim)
        {
            DetectCarRaycast();

            TraverseLaneDim();
        }
    }

    private void Update()
    {
        UpdateDim();
    }

    private void ReleaseDetectedCarRaycast()
    {
        if (detectedCars.Count > 0)
        {
            detectedCars.Clear();
        }
    }

    /// <summary>
    /// Accepts the first sphere-cast hit only when both the hit transform and its parent
    /// BUSSIDTrafficCar face opposite the player, and the car's lane or its left or right lane
    /// equals currentLane; e.g. player in lane 4 and a car in lane 5 whose left lane is 4 passes.
    /// </summary>
    private void DetectCarRaycast()
    {
        Vector3 dir = DimRayStartPos.transform.forward;

        // The debug ray is drawn only inside the editor.
        if (Application.isEditor)
        {
            Debug.DrawRay(DimRayStartPos.position, dir * DimDistance, Color.green);
        }

        RaycastHit hit;
        Physics.SphereCast(DimRayStartPos.position, CastRadius, dir * DimDistance, out hit, DimDistance);

        // hit.transform is null when the cast hits nothing, which ends the check here.
        if (hit.transform != null && IsOppositeDirection(hit.transform))
        {
            BUSSIDTrafficCar car = hit.transform.GetComponentInParent<BUSSIDTrafficCar>();
            if (car != null && IsOppositeDirection(car.transform))
            {
                if (car.itsNavigation.currentLane == currentLane || car.itsNavigation.GetLeftLane() == currentLane || car.itsNavigation.GetRightLane() == currentLane)
                {
                    if (!detectedCars.Contains(car))
                    {
                        detectedCars.Add(car);
                        car.SetBeamed(true);
                    }
                }
            }
        }
    }

    private void Klaxon_OnCarTriggerEnter(BUSSIDTrafficCar trafficCar)
    {
        // Only cars that are not facing opposite, i.e. driving the player's way, are asked to move
        // aside, and only when the roll is below KlaxonRespondProbability.
        float rand = Random.Range(0f, 1f);
        if (rand < KlaxonRespondProbability
            && !IsOppositeDirection(trafficCar.transform))
        {
            trafficCar.SetAside(PlayerTransform.gameObject);
        }
    }

    private void Klaxon_OnCarTriggerStay(BUSSIDTrafficCar trafficCar)
    {

    }

    private void KlaxonLarge_OnCarTriggerEnter(BUSSIDTrafficCar trafficCar)
    {
        // Honk-back is limited to BUS-type cars facing opposite the player.
        if (trafficCar.Type == BUSSIDTrafficCar.CarType.BUS && IsOppositeDirection(trafficCar.transform))
        {
            float rand = Random.Range(0f, 1f);
            if (rand < KlaxonBackProbability)
            {
                trafficCar.PlayKlaxon(lastKlaxonName, Random.Range(KlaxonDelayMin, KlaxonDelayMax));
            }
        }
    }

    private void KlaxonLarge_OnCarTriggerStay(BUSSIDTrafficCar trafficCar)
    {

    }

    private void EngineAudio_OnCarTriggerExit(BUSSIDTrafficCar car)
    {
        if (car.isPlayingEngineAudio())
        {
            car.StopEngineAudio();
        }
    }

    /// <summary>
    /// Stops audio once the speeds come within minSpeedDifference; nothing here restarts it, which
    /// only happens on a fresh enter.
    /// </summary>
    private void EngineAudio_OnCarTriggerStay(BUSSIDTrafficCar car)
    {
        if (car.isPlayingEngineAudio()
            && Mathf.Abs(vehicleController.speed - car.GetSpeed()) <= minSpeedDifference)
        {
            car.StopEngineAudio();
        }
    }

    private void EngineAudio_OnCarTriggerEnter(BUSSIDTrafficCar car)
    {
        // Starts audio only for oncoming cars that are silent and whose speed differs from the
        // player's by more than minSpeedDifference.
        if (IsOppositeDirection(car.transform)
            && car.isPlayingEngineAudio() == false
            && Mathf.Abs(vehicleController.speed - car.GetSpeed()) > minSpeedDifference)
        {
            car.PlayEngineAudio();
        }
    }

    /// <summary>
    /// Quaternion.Angle compares full rotations and yields 0 to 180 degrees; with 0 and 90 as
    /// tolerances, 45 returns false, 170 returns true, and exactly 90 returns true because the
    /// upper bound is exclusive.
    /// </summary>
    private bool IsOppositeDirection(Transform otherTransform)
    {
        float angle = Quaternion.Angle(PlayerTransform.rotation, otherTransform.rotation);

        if (MinRotationTolerance <= angle && angle < MaxRotationTolerance)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the lane is kept; connector and point index are not used here.
    /// </summary>
    private void PlayerFinderOnPointChanged(int lane, int connector, int pointIndex)
    {
        currentLane = lane;
    }

    /// <summary>
    /// At the end of a lane or connector, picks the nearest entry of startingPoint.nearbyPoints
    /// that was not visited, lies beyond startingPoint as seen from the player, and joins the
    /// current route. On success selectedPoint, selectedConnector and startingLaneIndex change;
    /// otherwise both outputs stay null and the lane index is kept.
    /// </summary>
    private void EndPointTraverseLaneDim(TSPoints startingPoint, TSLaneConnector startingConnector, bool wasConnector, bool wasLastPoint, ref int startingLaneIndex, out TSPoints selectedPoint, out TSLaneConnector selectedConnector)
    {
        selectedPoint = null;
        selectedConnector = null;

        // A null start, left by an earlier failed search, returns at once with null outputs.
        if (startingPoint == null) return;

        TSPoints res = null;
        // Sentinel on squared distance: candidates farther than about 1000 units, since the square
        // root of 999999 is about 1000, are never picked.
        float min = 999999;
        int connector = 0;
        int lane = 0;
        TSLaneConnector tslConnector = null;

        foreach (TSConnectorOtherPoints point in startingPoint.nearbyPoints)
        {
            // The candidate lies on connector point.connector of lane point.lane.
            if (point.connector != -1)
            {
                TSLaneConnector laneConnect = playerFinder.manager.lanes[point.lane].connectors[point.connector];
                TSPoints otherPoint = laneConnect.points[point.pointIndex];

                if (laneDimList.Contains(otherPoint)) continue;
                // The connector enters or leaves the lane being walked.
                bool isNext = laneConnect.previousLane == startingLaneIndex || laneConnect.nextLane == startingLaneIndex;
                bool isSameLane = false;

                // Two connectors count as the same route when they join the same previous and next
                // lanes.
                if (startingConnector != null)
                    isSameLane = (startingConnector.previousLane == laneConnect.previousLane && startingConnector.nextLane == laneConnect.nextLane);

                // && binds first, so this reads (wasLastPoint && startingConnector == null) ||
                // !wasLastPoint: at the lane's last point, connectors are only considered when
                // coming from a lane.
                if (wasLastPoint && startingConnector == null || !wasLastPoint)
                {
                    // From a lane, the connector must touch that lane; from a connector, it must
                    // join the same pair of lanes.
                    if ((!wasConnector && isNext) || (wasConnector && isSameLane))
                    {
                        Vector3 dir = PlayerTransform.position - startingPoint.point;
                        Vector3 dir2 = startingPoint.point - otherPoint.point;
                        // The dot is positive when the step from startingPoint to otherPoint
                        // points the same way as from the player to startingPoint, keeping the
                        // walk moving away from the player.
                        if (Vector3.Dot(dir, dir2) > 0)
                        {
                            // Squared distance keeps the same order as real distance without a
                            // square root.
                            float dist = (startingPoint.point - otherPoint.point).sqrMagnitude;

                            if (dist < min)
                            {
                                min = dist;
                                res = otherPoint;
                                connector = point.connector;
                                lane = point.lane;
                                tslConnector = laneConnect;
                            }
                        }
                    }
                }
            }
            else if (point.connector == -1)
            {
                // The candidate is a plain lane point.
                TSPoints otherPoint = playerFinder.manager.lanes[point.lane].points[point.pointIndex];

                if (laneDimList.Contains(otherPoint)) { continue; }

                bool isSameLane = false;
                // A lane matches when the starting connector enters or leaves it.
                if (startingConnector != null)
                    isSameLane = (startingConnector.previousLane == point.lane || startingConnector.nextLane == point.lane);

                // At the last point, lane points are only considered when coming from a connector,
                // the reverse of the connector case.
                if (wasLastPoint && startingConnector != null || !wasLastPoint)
                {
                    // From a connector, the lane must be one it joins; from a lane, it must be
                    // that same lane index.
                    if ((wasConnector && isSameLane) || (!wasConnector && point.lane == startingLaneIndex))
                    {
                        Vector3 dir = PlayerTransform.position - startingPoint.point;
                        Vector3 dir2 = startingPoint.point - otherPoint.point;
                        if (Vector3.Dot(dir, dir2) > 0)
                        {
                            float dist = (startingPoint.point - otherPoint.point).sqrMagnitude;

                            if (dist < min)
                            {
                                min = dist;
                                res = otherPoint;
                                // A connector of -1 and a null connector mark the choice as a lane
                                // point, so the caller clears prevWasConnector.
                                connector = -1;
                                lane = point.lane;
                                tslConnector = null;
                            }
                        }
                    }
                }
            }
        }

        if (res != null)
        {
            selectedPoint = res;
            startingLaneIndex = lane;
            selectedConnector = tslConnector;
        }
    }

    /// <summary>
    /// Needs playerFinder.currentPoint. It branches on whether the player stands on a lane or a
    /// connector, then walks forward or backward by index according to where this object faces.
    /// After adding the start point it steps along the same array and, past its end, through
    /// EndPointTraverseLaneDim. It stops early at the first point a car has reserved, handing that
    /// car to BeamCar.
    /// </summary>
    private void TraverseLaneDim()
    {
        if (playerFinder.currentPoint != null)
        {
            laneDimList.Clear();

            int curLaneIndex = 0;
            bool prevWasConnector = false;
            TSLaneConnector prevConnector = null;

            // A connectorFound of -1 means the player stands on the lane's own points.
            if (playerFinder.connectorFound == -1)
            {
                Vector3 currentPoint = playerFinder.manager.lanes[playerFinder.laneFound].points[playerFinder.pointFound].point;
                Vector3 nextPoint = Vector3.zero;
                Vector3 curDir = Vector3.zero;

                // The segment direction always points toward higher indices: next minus current,
                // or at the last index current minus previous.
                if (playerFinder.manager.lanes[playerFinder.laneFound].points.Length > playerFinder.pointFound + 1)
                {
                    nextPoint = playerFinder.manager.lanes[playerFinder.laneFound].points[playerFinder.pointFound + 1].point;
                    curDir = nextPoint - currentPoint;
                }
                else
                {
                    nextPoint = playerFinder.manager.lanes[playerFinder.laneFound].points[playerFinder.pointFound - 1].point;
                    curDir = currentPoint - nextPoint;
                }

                // This object's forward, not PlayerTransform's, decides the walk direction.
                Vector3 playerDir = transform.forward;
                float dot = Vector3.Dot(playerDir, curDir);
                int j = 0;
                bool hitEnemy = false;
                // A positive dot means the player heads toward higher indices, so the walk goes
                // forward; otherwise backward.
                if (dot > 0)
                {
                    var prevPoint = playerFinder.manager.lanes[playerFinder.laneFound].points[playerFinder.pointFound + j];
                    if (prevPoint != null)
                    {
                        laneDimList.Add(prevPoint);

                        prevConnector = null;
                        curLaneIndex = playerFinder.laneFound;
                        prevWasConnector = false;
                        j = 1;
                        for (; j < LaneDimLength && !hitEnemy; j++)
                        {
                            var point = prevPoint;
                            // E.g. 10 points, pointFound 7, LaneDimLength 15: j = 1 and 2 add
                            // indices 8 and 9; at j = 3, 10 equals 7 + 3, so the end search runs
                            // from index 9 with wasLastPoint true, and later steps pass false.
                            if (playerFinder.manager.lanes[playerFinder.laneFound].points.Length > playerFinder.pointFound + j)
                            {
                                point = playerFinder.manager.lanes[playerFinder.laneFound].points[playerFinder.pointFound + j];
                                laneDimList.Add(point);

                                prevPoint = point;
                                prevConnector = null;
                                curLaneIndex = playerFinder.laneFound;
                                prevWasConnector = false;
                            }
                            else
                            {
                                // curLaneIndex is updated by ref, so the next search tests
                                // topology against the lane just entered.
                                EndPointTraverseLaneDim(prevPoint, prevConnector, prevWasConnector, playerFinder.manager.lanes[playerFinder.laneFound].points.Length == playerFinder.pointFound + j, ref curLaneIndex, out prevPoint, out prevConnector);
                                laneDimList.Add(prevPoint);

                                // Records whether the walk now stands on a connector, which
                                // selects the rules of the next end search.
                                if (prevConnector != null)
                                {
                                    prevWasConnector = true;
                                }
                                else
                                {
                                    prevWasConnector = false;
                                }
                            }

                            // A reserved point ends the walk after BeamCar, which beams the car
                            // only if it is oncoming.
                            if (prevPoint != null && point.carwhoReserved != null)
                            {
                                BeamCar(point.carwhoReserved);
                                hitEnemy = true;
                            }
                        }
                    }
                }
                else
                {
                    // j is still 0 here, so this is the player's own point.
                    var prevPoint = playerFinder.manager.lanes[playerFinder.laneFound].points[playerFinder.pointFound - j];
                    if (prevPoint != null)
                    {
                        laneDimList.Add(prevPoint);

                        prevConnector = null;
                        curLaneIndex = playerFinder.laneFound;
                        prevWasConnector = false;
                        j = 1;
                        for (; j < LaneDimLength && !hitEnemy; j++)
                        {
                            var point = prevPoint;
                            if (playerFinder.pointFound - j >= 0)
                            {
                                point = playerFinder.manager.lanes[playerFinder.laneFound].points[playerFinder.pointFound - j];
                                laneDimList.Add(point);

                                prevPoint = point;
                                prevConnector = null;
                                curLaneIndex = playerFinder.laneFound;
                                prevWasConnector = false;
                            }
                            else
                            {
                                EndPointTraverseLaneDim(prevPoint, prevConnector, prevWasConnector, playerFinder.pointFound - j == 0, ref curLaneIndex, out prevPoint, out prevConnector);
                                laneDimList.Add(prevPoint);

                                if (prevConnector != null)
                                {
                                    prevWasConnector = true;
                                }
                                else
                                {
                                    prevWasConnector = false;
                                }
                            }

                            // This branch checks the reservation on prevPoint, which is the point
                            // just reached.
                            if (prevPoint != null && prevPoint.carwhoReserved != null)
                            {
                                BeamCar(prevPoint.carwhoReserved);
                                hitEnemy = true;
                            }

                        }

                    }


                }

            }
            else
            {
                // Same four-step pattern as the lane branch, but indices run over the connector's
                // points array.
                Vector3 currentPoint = playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound].points[playerFinder.pointFound].point;
                Vector3 nextPoint = Vector3.zero;
                Vector3 curDir = Vector3.zero;

                if (playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound].points.Length > playerFinder.pointFound + 1)
                {
                    nextPoint = playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound].points[playerFinder.pointFound + 1].point;
                    curDir = nextPoint - currentPoint;
                }
                else
                {
                    nextPoint = playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound].points[playerFinder.pointFound - 1].point;
                    curDir = currentPoint - nextPoint;
                }
                Vector3 playerDir = transform.forward;
                float dot = Vector3.Dot(playerDir, curDir);
                int j = 0;
                bool hitEnemy = false;
                if (dot > 0)
                {
                    var prevPoint = playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound].points[playerFinder.pointFound + j];
                    laneDimList.Add(prevPoint);

                    // The start is treated as a connector point, so the first end search requires
                    // a connector joining the same lanes or a lane this connector joins.
                    prevConnector = playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound];
                    prevWasConnector = true;
                    curLaneIndex = playerFinder.laneFound;
                    j = 1;
                    for (; j < LaneDimLength && !hitEnemy; j++)
                    {
                        var point = prevPoint;
                        if (playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound].points.Length > playerFinder.pointFound + j)
                        {
                            point = playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound].points[playerFinder.pointFound + j];
                            laneDimList.Add(point);

                            prevPoint = point;
                            prevConnector = playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound];
                            prevWasConnector = true;
                            curLaneIndex = playerFinder.laneFound;
                        }
                        else
                        {
                            // wasLastPoint is true only on the first step past the connector's
                            // last index.
                            EndPointTraverseLaneDim(prevPoint, prevConnector, prevWasConnector, playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound].points.Length == playerFinder.pointFound + j, ref curLaneIndex, out prevPoint, out prevConnector);
                            laneDimList.Add(prevPoint);

                            if (prevConnector != null)
                            {
                                prevWasConnector = true;
                            }
                            else
                            {
                                prevWasConnector = false;
                            }
                        }

                        if (point != null && point.carwhoReserved != null)
                        {
                            BeamCar(point.carwhoReserved);
                            hitEnemy = true;
                        }
                    }
                }
                else
                {
                    // Backward walk over the connector, starting at the player's own point since j
                    // is 0.
                    var prevPoint = playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound].points[playerFinder.pointFound - j];
                    laneDimList.Add(prevPoint);

                    prevConnector = playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound];
                    prevWasConnector = true;
                    curLaneIndex = playerFinder.laneFound;
                    j = 1;
                    for (; j < LaneDimLength && !hitEnemy; j++)
                    {
                        var point = prevPoint;
                        if (playerFinder.pointFound - j >= 0)
                        {
                            point = playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound].points[playerFinder.pointFound - j];
                            laneDimList.Add(point);

                            prevPoint = point;
                            prevConnector = playerFinder.manager.lanes[playerFinder.laneFound].connectors[playerFinder.connectorFound];
                            prevWasConnector = true;
                            curLaneIndex = playerFinder.laneFound;
                        }
                        else
                        {
                            EndPointTraverseLaneDim(prevPoint, prevConnector, prevWasConnector, playerFinder.pointFound - j == 0, ref curLaneIndex, out prevPoint, out prevConnector);
                            laneDimList.Add(prevPoint);

                            if (prevConnector != null)
                            {
                                prevWasConnector = true;
                            }
                            else
                            {
                                prevWasConnector = false;
                            }
                        }

                        if (point != null && point.carwhoReserved != null)
                        {
                            BeamCar(point.carwhoReserved);
                            hitEnemy = true;
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Beams only when the car's forward opposes this object's forward (dot below 0, angle over 90
    /// degrees); e.g. a car heading straight back gives -1 and is beamed, one heading the same way
    /// gives 1 and is skipped.
    /// </summary>
    private void BeamCar(TSTrafficAI trafficAI)
    {
        if (trafficAI != null)
        {
            BUSSIDTrafficCar trafficCar = trafficAI.GetComponent<BUSSIDTrafficCar>();
            if (trafficCar != null)
            {
                float dot = Vector3.Dot(trafficCar.transform.forward, transform.forward);
                if (dot < 0)
                {
                    trafficCar.SetBeamed(true);
                }
            }
        }
    }

    private void OnDrawGizmos()
    {
        // Runs only in play mode; traversed points are drawn green, with null entries from failed
        // end searches skipped, and the finder's current point is drawn red.
        if (!Application.isPlaying) return;

        for (int i = 0; i < laneDimList.Count; i++)
        {
            Gizmos.color = Color.green;
            if (laneDimList[i] != null)
                Gizmos.DrawWireSphere(laneDimList[i].point, 1.3f);
        }

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(playerFinder.currentPoint.point, 2);
    }
}
