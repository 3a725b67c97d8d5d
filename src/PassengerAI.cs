/*
 * Drives one passenger through a bus stop: idling, queuing behind others, walking to the nearer
 * bus door, boarding, and later getting off at its destination. FixedUpdate runs a per-state
 * method chosen by passengerState, while Update counts down the queue delay and copies the state
 * into Animator parameters. Initialize must run first, because it supplies the controller and
 * spawner and picks the source and destination cities. A DropArea event that matches the
 * destination puts the passenger on the controller's drop-off queue, and PrepareToLeaveBus,
 * StartOffBoardAnim and OffBoard then place it at a door and send it walking away. Trigger
 * callbacks keep a list of passengers in front, and while that list has entries the passenger
 * queues instead of walking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PassengerAI : MonoBehaviour
{
    public PassengerController passController;
    public PassengerSpawner passSpawner;

    private string _sourceCity;
    public string SourceCity {
        get { return _sourceCity; }
        set { _sourceCity = value; }
    }

    private string _destinationCity;
    public string DestinationCity
    {
        get { return _destinationCity; }
        set { _destinationCity = value; }
    }

    public PassengerAI.State passengerState;
    public PassengerAI.Phase passengerPhase;

    public float moveSpeed = 3f;
    public float walkDelay = .5f;
    /// <summary>
    /// Counts down only while queuing. It is reset to walkDelay each time the queue releases this
    /// passenger, so a passenger can leave the queue only after a full walkDelay of queuing.
    /// </summary>
    private float walkTimer;

    public delegate void TaskFinished();
    public TaskFinished OnTaskFinished;

    private Rigidbody rbody;
    private Animator anim;

    private float rayLength = 1f;
    private RaycastHit hitInfo;

    private GameObject targetDoor;
    private GameObject targetStairs;
    private Vector3 moveTarget;
    /// <summary>
    /// Set only to break a mutual block between two passengers (see Queue), so the closer one can
    /// walk through. Cleared in OnDisable.
    /// </summary>
    private bool ignorePeople = false;
    
    /// <summary>
    /// Passengers whose capsule collider is inside this trigger. passengersAhead holds those of
    /// them that lie within 50 degrees of this passenger's facing.
    /// </summary>
    private List<PassengerAI> passengersOnTrigger = new List<PassengerAI>();
    private List<PassengerAI> passengersAhead = new List<PassengerAI>();

    private bool waving = false;

    private float timer;
    private float randIdleEverySec;

    private void Awake()
    {
        rbody = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        walkTimer = walkDelay;

        // The inspector value acts as the upper bound, so the default of 3 gives a speed in the
        // range [1, 3].
        moveSpeed = Random.Range(1f, moveSpeed);

        // Added here and removed only in OnDestroy, so the handler still runs after
        // SetActive(false) hides a boarded passenger.
        EventManager.AddListener<GameplayEvent.DropArea>(OnDropArea);
    }

    void Start()
    {
        // The first idle variation comes after 5 to 15 seconds; RandomIdleAnim picks 10 to 20
        // seconds for each later one.
        randIdleEverySec = Random.Range(5f, 15f);
    }

    private int PseudoRandom(int min, int max)
    {
        return 0;
    }

    public void Initialize(PassengerController pc, PassengerSpawner ps, bool waving = false)
    {
        if (pc != null && ps != null)
        {
            passController = pc;
            passSpawner = ps;  
        }

        this.waving = waving;

        // Set Source and Destination Station
        List<string> possibleDest = new List<string>(pc.routes);
        // Removes every track up to and including the current TrackIndex, so only stops still
        // ahead remain as destinations. The last city removed, where the passenger boards, is the
        // source city.
        for(int i = 0; i <= GameController.Instance.sceneController.TrackIndex; i++)
        {
            if (possibleDest.Contains(GameController.Instance.playerTracks[i].Name))
            {
                _sourceCity = GameController.Instance.playerTracks[i].Name;
                possibleDest.Remove(_sourceCity);
            }
        }

        // Every remaining stop gets the same integer weight, so the pick is uniform. With three
        // stops left, each gets 100 / 3 = 33.
        List<float> probList = new List<float>();
        for (int i = 0; i < possibleDest.Count; i++)
            probList.Add(100 / possibleDest.Count);

        int randIndex = RandomFromDistribution.RandomChoiceFollowingDistribution(probList);

        _destinationCity = possibleDest[randIndex];

        // A waving passenger is turned 60 degrees about the vertical axis.
        if(waving)
            transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles + (Vector3.up * 60));
    }

    void Update()
    {
        if (walkTimer > 0 && passengerState == State.Queue)
            walkTimer -= Time.deltaTime;

        UpdateAnimation();
        DestroyOnFalling();
    }

    private void DestroyOnFalling()
    {
        if(transform.position.y <= -1000)
        {
            Destroy(gameObject);
        }
    }

    private void UpdateAnimation()
    {
        if(passengerState == State.Idle)
        {
            RandomIdleAnim();
        }
        else if(passengerState == State.Queue)
        {
            anim.SetInteger("idle_random", 0);
            anim.SetBool("waving", false);
        }
        else if(passengerState == State.Walking)
        {
            anim.SetInteger("idle_random", 0);
            anim.SetBool("waving", false);
            anim.SetFloat("walk_blend", moveSpeed);
        }

        // These are written every frame whatever the state, so getOn and getOff stay true only
        // while the matching state holds.
        anim.SetFloat("moveSpeed", passengerState == State.Walking ? moveSpeed : 0);
        anim.SetBool("getOn", passengerState == State.Boarding ? true : false);
        anim.SetBool("getOff", passengerState == State.OffBoarding ? true : false);
    }

    #region RANDOM IDLE ANIM

    private void RandomIdleAnim()
    {
        timer += Time.deltaTime;
        // The variation is set for a single frame only. On every other frame the else branch
        // resets idle_random to 0 and waving to false.
        if (timer >= randIdleEverySec)
        {
            if (waving)
            {
                anim.SetBool("waving", true);
            }
            else
            {
                // The integer overload excludes the maximum, so this gives 1, 2 or 3.
                int i = Random.Range(1, 4);
                anim.SetInteger("idle_random", i);
            }

            timer = 0;
            randIdleEverySec = Random.Range(10f, 20f);
        }
        else
        {
            anim.SetInteger("idle_random", 0);
            anim.SetBool("waving", false);
        }
    }

    #endregion

    void FixedUpdate()
    {
        switch (passengerState)
        {
            case State.Idle:
                Idle();
                break;

            case State.Queue:
                Queue();
                break;

            case State.Walking:
                Walk();
                break;

            case State.Boarding:
                GetOnTheBus();
                break;

            case State.OffBoarding:
                GetOffTheBus();
                break;
        }

        CheckPassengerCollision();
    }

    #region STATE FUNCTIONS

    private void Idle()
    {
        if(IsBusInRange() && !passController.IsBusMoving() && passController.IsBusDoorOpen())
        {
            DecideWhichDoor();
            transform.LookAt(new Vector3(moveTarget.x, transform.position.y, moveTarget.z));
            // Unlike Queue, Idle does not wait on walkTimer. It starts walking as soon as nobody
            // is ahead.
            if (passengersAhead.Count <= 0)
                passengerState = State.Walking;
        }
    }

    private void Queue()
    {
        switch (passengerPhase)
        {
            case Phase.PickedUp:
                if (IsBusInRange() && !passController.IsBusMoving() && passController.IsBusDoorOpen())
                {
                    DecideWhichDoor();
                    transform.LookAt(new Vector3(moveTarget.x, transform.position.y, moveTarget.z));
                    if (passengersAhead.Count <= 0)
                    {
                        if (walkTimer <= 0)
                        {
                            walkTimer = walkDelay;
                            passengerState = State.Walking;
                        }
                    }
                    else
                    {
                        // Two passengers can each list the other as ahead and block each other
                        // forever. The one nearer the door walks anyway, with ignorePeople set.
                        // For example, if A is 2 units from the door and B is 3, A walks.
                        for (int i = 0; i < passengersAhead.Count; i++)
                        {
                            if (passengersAhead[i].passengersAhead.Contains(this) && Vector3.Distance(transform.position, moveTarget) < Vector3.Distance(passengersAhead[i].transform.position, moveTarget))
                            {
                                ignorePeople = true;
                                passengerState = State.Walking;
                                break;
                            }
                        }
                    }
                }
                break;

            case Phase.DroppedOff:
                if (passengersAhead.Count <= 0)
                {
                    if (walkTimer <= 0)
                    {
                        walkTimer = walkDelay;
                        passengerState = State.Walking;
                    }
                }
                break;
        }
    }

    private void DecideWhichDoor()
    {
        float dist1 = Vector3.Distance(transform.position, passController.frontBusDoor.transform.position);
        float dist2 = Vector3.Distance(transform.position, passController.rearBusDoor.transform.position);

        // A tie goes to the front door.
        if (dist1 <= dist2)
        {
            moveTarget = passController.frontBusDoor.transform.position;
            targetStairs = passController.frontBusStairs;
        }
        else if (dist1 > dist2)
        {
            moveTarget = passController.rearBusDoor.transform.position;
            targetStairs = passController.rearBusStairs;
        }
    }

    private void Walk()
    {
        if (passengerPhase == Phase.PickedUp)
        {
            // If the bus leaves range, moves or closes its door, the boarding walker falls back to
            // Queue, unless it is breaking a block with ignorePeople set.
            if (!IsBusInRange() || passController.IsBusMoving() || !passController.IsBusDoorOpen())
            {
                if(!ignorePeople)
                    passengerState = State.Queue;
            }
        }

        transform.LookAt(new Vector3(moveTarget.x, transform.position.y, moveTarget.z));
        
        // Moves moveSpeed units per second along the facing set just above. Inside FixedUpdate,
        // Time.deltaTime is the fixed step.
        rbody.MovePosition(transform.position + transform.forward * Time.deltaTime * moveSpeed);

        // This check comes after the move, so the step is still taken on the frame that someone
        // appears ahead.
        if (passengersAhead.Count > 0 && !ignorePeople)
            passengerState = State.Queue;

        // Only the horizontal distance counts, within 0.3 units. A dropped-off passenger then goes
        // to None, which has no state method.
        if (Vector3.Distance(new Vector3(transform.position.x, 0, transform.position.z), new Vector3(moveTarget.x, 0, moveTarget.z)) <= .3f)
        {
            if(passengerPhase == Phase.PickedUp)
                passengerState = State.Boarding;

            else if (passengerPhase == Phase.DroppedOff)
                passengerState = State.None;
        }
        
    }

    private void GetOnTheBus()
    {
        // Boarding does not move the passenger. It only keeps it facing the stairs, and sends it
        // back to Queue if the bus stops being boardable.
        transform.LookAt(new Vector3(targetStairs.transform.position.x, transform.position.y, targetStairs.transform.position.z));
        if (!IsBusInRange() || passController.IsBusMoving() || !passController.IsBusDoorOpen())
        {
            passengerState = State.Queue;
        }
    }

    private void GetOffTheBus()
    {
    }

    #endregion

    /// <summary>
    /// Hides the passenger under the controller's container for its destination city. containers
    /// must hold a key for every destination, or this indexer throws.
    /// </summary>
    public void OnBoard()
    {
        EventManager.TriggerEvent(new GameplayEvent.PassengerOnBoard(this, passSpawner));
        transform.SetParent(passController.containers[_destinationCity].transform);
        gameObject.SetActive(false);
    }

    private void OnDropArea(GameplayEvent.DropArea e)
    {
        // Compares the name of the track at the event's index with this passenger's destination.
        if(GameController.Instance.playerTracks[e.trackIndex].Name == _destinationCity)
        {
            Debug.Log(gameObject.name + " | " + "GET OFF THE BUS");
            passController.dropOffQueue.Enqueue(this);
            passengerPhase = Phase.DroppedOff;
            passengerState = State.OffBoarding;
        }
    }

    public void PrepareToLeaveBus(int playerIndex)
    {
        // Even player indices use the front door and odd ones the rear door.
        if(playerIndex % 2 == 0)
        {
            targetStairs = passController.frontBusStairs;
            targetDoor = passController.frontBusDoor;
        }
        else
        {
            targetStairs = passController.rearBusStairs;
            targetDoor = passController.rearBusDoor;
        }

        // Placed on the stairs and turned 180 degrees from them. The walk target is 6 units behind
        // the new facing, shifted sideways by an integer from -5 to 4.
        transform.position = targetStairs.transform.position;
        transform.rotation = Quaternion.Euler(targetStairs.transform.rotation.eulerAngles + (Vector3.up * 180));
        Vector3 relativeOffSet = transform.right * (float)UnityEngine.Random.Range(-5, 5);
        Vector3 relativeFowardOffSet = -transform.forward * 6f;
        moveTarget = transform.position + relativeOffSet + relativeFowardOffSet;
        
        gameObject.SetActive(true);
    }

    public void OffBoard()
    {
        // Asks the controller to release the next queued passenger, then walks toward the
        // moveTarget set in PrepareToLeaveBus. The DroppedOff phase makes Walk ignore the bus
        // state.
        passController.DropPassengerOnQueue();
        transform.rotation = targetDoor.transform.rotation;
        passengerState = State.Walking;
    }

    #region TRIGGERS

    private void CheckPassengerCollision()
    {
        for (int i = 0; i < passengersOnTrigger.Count; i++)
        {
            // Removing an entry shifts the later indices, so the loop stops after one removal. The
            // remaining entries are checked on the next physics step.
            if(!passengersOnTrigger[i].gameObject.activeSelf)
            {
                passengersOnTrigger.Remove(passengersOnTrigger[i]);
                break;
            }

            Vector3 dir = passengersOnTrigger[i].transform.position - transform.position;
            float dotAngle = Vector3.Angle(dir, transform.forward);

            // Vector3.Angle gives 0 to 180 degrees, so this is a 100-degree cone centred on the
            // facing.
            if (dotAngle < 50)
            {
                if(!passengersAhead.Contains(passengersOnTrigger[i]))
                    passengersAhead.Add(passengersOnTrigger[i]);
            }
        }

        for(int i = 0; i < passengersAhead.Count; i++)
        {
            Vector3 dir = passengersAhead[i].transform.position - transform.position;
            float dotAngle = Vector3.Angle(dir, transform.forward);

            // Passengers that leave the cone or become inactive are dropped, one per physics step,
            // for the same index reason as above.
            if (dotAngle > 50 || !passengersAhead[i].gameObject.activeSelf)
            {
                passengersAhead.Remove(passengersAhead[i]);
                break;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // The check compares exact types, so only a passenger's CapsuleCollider counts and its
        // other colliders are ignored.
        if(other.tag == "Passenger" && other.GetType() == typeof(CapsuleCollider))
        {
            PassengerAI p = other.GetComponent<PassengerAI>();
            if(!passengersOnTrigger.Contains(p))
                passengersOnTrigger.Add(p);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Passenger" && other.GetType() == typeof(CapsuleCollider))
        {
            PassengerAI p = other.GetComponent<PassengerAI>();
            if (passengersOnTrigger.Contains(p))
            {
                passengersOnTrigger.Remove(p);
                if (passengersAhead.Contains(p))
                    passengersAhead.Remove(p);
            } 
        }
    }

    /// <summary>
    /// Runs when the passenger is hidden after boarding. Clearing the lists keeps neighbours from
    /// the pickup stop from blocking it once it reappears at the drop-off.
    /// </summary>
    private void OnDisable()
    {
        passengersOnTrigger.Clear();
        passengersAhead.Clear();
        ignorePeople = false;
    }

    #endregion

    private bool IsBusInRange()
    {
        // Distance is measured from the spawner, not from this passenger, so every passenger of
        // one stop gets the same answer. Either door within minDistBus is enough.
        if (Vector3.Distance(passSpawner.transform.position, passController.frontBusDoor.transform.position) <= passController.minDistBus ||
            Vector3.Distance(passSpawner.transform.position, passController.rearBusDoor.transform.position) <= passController.minDistBus)
        {
            return true;
        }
        else
            return false;
    }

    public void StartOffBoardAnim()
    {
        // Relies on targetDoor, which only PrepareToLeaveBus sets, so it must be called first.
        transform.position = targetDoor.transform.position;
    }

    private void OnDestroy()
    {
        EventManager.RemoveListener<GameplayEvent.DropArea>(OnDropArea);
    }

    public enum State
    {
        Idle,
        Queue,
        Walking,
        Waiting,
        Boarding,
        OffBoarding,
        None
    }

    public enum Phase
    {
        PickedUp,
        DroppedOff
    }
}
