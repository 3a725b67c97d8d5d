/*
 * Defines the payload types that gameplay code raises through EventManager, each a nested class
 * deriving from GameEvent. GasStation in this document, for example, triggers PayFuel with the
 * amount it charged. Each constructor only copies its arguments into public fields. Lists,
 * dictionaries, delegates and object references are therefore stored by reference and nothing is
 * validated. Many events carry OnComplete and OnError delegates that a handler can invoke to
 * report its outcome back to the sender. Several events carry no fields at all, and the event type
 * alone is the signal.
 */
using System;
using System.Collections.Generic;
using BusSimulator.CustomEVP;
using BusSimulator.Modules;
using BusSimulator.Multiplayer;
using BusSimulator.UI;
using BusSimulator.Vehicle;
using UnityEngine;
using EVP;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

public class GameplayEvent
{
    /// <summary>
    /// Holds only a completion callback taking a TransactionResult and an error callback.
    /// </summary>
    public class CustomLivery : GameEvent
    {
        public Action<TransactionResult> OnComplete;
        public Action OnError;

        public CustomLivery(Action<TransactionResult> OnComplete, Action OnError)
        {
            // The parameters have the same names as the fields, so the this. qualifier is
            // required. Without it each line would assign the parameter to itself and the fields
            // would stay null.
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class CustomHorn : GameEvent
    {
        public Action<TransactionResult> OnComplete;
        public Action OnError;

        public CustomHorn(Action<TransactionResult> OnComplete, Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    /// <summary>
    /// Holds a bus id, two lists of accessories to purchase and to remove, and a list of price ids
    /// for each. Nothing here checks that the lists are non-null or that a price-id list matches
    /// its accessory list in length.
    /// </summary>
    public class BusAccessoriesPurchase : GameEvent
    {
        public string busID;
        public List<string> accessoriesToPurchase;
        public List<string> purchasePriceIDs;
        public List<string> accessoriesToRemove;
        public List<string> refundPriceIDs;

        /// <summary>
        /// Receives the BuyAccessoriesReturnData result rather than a TransactionResult.
        /// </summary>
        public Action<JsonDatabase.BuyAccessoriesReturnData> onComplete;
        public Action onError;

        public BusAccessoriesPurchase(string busID, List<string> accessoriesToPurchase, List<string> purchasePriceIDs, List<string> accessoriesToRemove, List<string> refundPriceIDs, Action<JsonDatabase.BuyAccessoriesReturnData> onComplete, Action onError)
        {
            this.busID = busID;
            this.accessoriesToPurchase = accessoriesToPurchase;
            this.purchasePriceIDs = purchasePriceIDs;
            this.accessoriesToRemove = accessoriesToRemove;
            this.refundPriceIDs = refundPriceIDs;
            this.onComplete = onComplete;
            this.onError = onError;
        }
    }

    /// <summary>
    /// Carries no callbacks, so the sender gets no completion or error signal through this object.
    /// </summary>
    public class BusAccessoriesSave : GameEvent
    {
        public string busID;
        public List<string> purchasedAccessories;
        public List<string> removedAccessories;
        /// <summary>
        /// Typed custom text, colour and strobe colour entries from the accessory classes, kept as
        /// the caller's list instances.
        /// </summary>
        public List<BusAccessoryText.CustomText> customTexts;
        public List<BusAccessoryColor.CustomColor> customColors;
        public List<BusStrobeColor.CustomColor> customStrobeColors;

        public BusAccessoriesSave(string busID, List<string> purchasedAccessories, List<string> removedAccessories, List<BusAccessoryText.CustomText> customTexts, List<BusAccessoryColor.CustomColor> customColors, List<BusStrobeColor.CustomColor> customStrobeColors)
        {
            this.busID = busID;
            this.purchasedAccessories = purchasedAccessories;
            this.removedAccessories = removedAccessories;
            this.customTexts = customTexts;
            this.customColors = customColors;
            this.customStrobeColors = customStrobeColors;
        }
    }

    public class OnAccessoriesLoaded : GameEvent
    {
        public VehicleAccessoryController accessoryController;

        public OnAccessoriesLoaded(VehicleAccessoryController accessoryController)
        {
            this.accessoryController = accessoryController;
        }
    }

    /// <summary>
    /// Same payload as OnAccessoriesLoaded plus the id of the user whose accessories were loaded.
    /// </summary>
    public class OnMultiplayerAccessoriesLoaded : GameEvent
    {
        public VehicleAccessoryController accessoryController;
        public string userId;

        public OnMultiplayerAccessoriesLoaded(VehicleAccessoryController accessoryController, string userId)
        {
            this.accessoryController = accessoryController;
            this.userId = userId;
        }
    }

    public class CranePlayerToPosition : GameEvent
    {
        /// <summary>
        /// A Vector3 copied by value, so later changes to the caller's vector do not affect the
        /// event.
        /// </summary>
        public Vector3 Position;
        public Action OnFinish;

        public CranePlayerToPosition(Vector3 position, Action onFinish)
        {
            Position = position;
            OnFinish = onFinish;
        }
    }

    /// <summary>
    /// Holds a completion callback and an error callback.
    /// </summary>
    public class CraneService : GameEvent
    {
        public Action<TransactionResult> OnComplete;
        public Action OnError;
        /// <summary>
        /// The constructor does not set craneLoader, so it stays null unless the sender assigns it
        /// after construction.
        /// </summary>
        public GameObject craneLoader;
        
        public CraneService(Action<TransactionResult> OnComplete, Action OnError)
        { 
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class PlayMultiplayerConvoy : GameEvent
    {
        public Action<TransactionResult> OnComplete;
        public Action OnError;

        public PlayMultiplayerConvoy(Action<TransactionResult> OnComplete, Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class PlayMultiplayerLodger : GameEvent 
    {
        public Action<TransactionResult> OnComplete;
        public Action OnError;

        public PlayMultiplayerLodger(Action<TransactionResult> OnComplete, Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class RepairBus : GameEvent
    {
        public Action<TransactionResult> OnComplete;
        public Action OnError;

        public RepairBus(Action<TransactionResult> OnComplete, Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    /// <summary>
    /// Unlike most callback events, OnComplete here takes no result argument.
    /// </summary>
    public class FuelRunOut : GameEvent
    {
        public Action OnComplete;
        public Action OnError;

        public FuelRunOut(Action OnComplete, Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    /// <summary>
    /// GasStation builds this with the refuel cost truncated to an int.
    /// </summary>
    public class PayFuel : GameEvent
    {
        public int TotalPaid;

        public PayFuel(int totalPaid)
        {
            this.TotalPaid = totalPaid;
        }
    }

    /// <summary>
    /// Constructor order is totalPaid, tollGateId, userId, which differs from the field order.
    /// Callers must pass the arguments in that order.
    /// </summary>
    public class TollPaid : GameEvent
    {
        public string UserId;
        public int TotalPaid;
        public string TollGateId;

        public TollPaid(int totalPaid, string tollGateId, string userId)
        {
            this.TotalPaid = totalPaid;
            this.TollGateId = tollGateId;
            UserId = userId;
        }
    }

    /// <summary>
    /// Constructor order is tollGateId then userId.
    /// </summary>
    public class OpenTollGate : GameEvent
    {
        public string UserId;
        public string TollGateId;
        
        public OpenTollGate(string tollGateId, string userId)
        {
            this.TollGateId = tollGateId;
            UserId = userId;
        }
    }

    public class GameOver : GameEvent
    {
        public Action<TransactionResult> OnComplete;
        public Action OnError;

        /// <summary>
        /// This overload leaves OnComplete and OnError null, so a handler must null-check them
        /// before invoking.
        /// </summary>
        public GameOver()
        {

        }

        public GameOver(Action<TransactionResult> OnComplete, Action OnError)
        {
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class HUDChanged : GameEvent
    {
        /// <summary>
        /// Despite its name, this field holds the MachineController passed to the constructor, not
        /// a VehicleState value.
        /// </summary>
        public MachineController vehicleState;
        public HUDChanged(MachineController state)
        {
            this.vehicleState = state;
        }
    }
    
    public class GraphicQualityChanged : GameEvent
    {
        /// <summary>
        /// Passed through as given; no range is checked here.
        /// </summary>
        public int GraphicQuality;

        public GraphicQualityChanged(int graphicQuality)
        {
            this.GraphicQuality = graphicQuality;
        }
    }

    public class ScreenshotTaken : GameEvent
    {
        /// <summary>
        /// Stores the texture reference itself, so its lifetime stays with whoever created it.
        /// </summary>
        public Texture2D screenshot;
        public Action<TransactionResult> OnComplete;
        public Action OnError;

        public ScreenshotTaken(Texture2D ss, Action<TransactionResult> OnComplete, Action OnError)
        {
            this.screenshot = ss;
            this.OnComplete = OnComplete;
            this.OnError = OnError;
        }
    }

    public class PassengerOnBoard : GameEvent
    {
        public PassengerAI passenger;
        public PassengerSpawner owner;
        /// <summary>
        /// With this overload owner stays null, so handlers must allow for a passenger with no
        /// spawner.
        /// </summary>
        public PassengerOnBoard(PassengerAI passenger)
        {
            this.passenger = passenger;
        }
        public PassengerOnBoard(PassengerAI passenger, PassengerSpawner owner)
        {
            this.passenger = passenger;
            this.owner = owner;
        }
    }

    public class PickupArea : GameEvent
    {
        public GameObject triggerObject;
        public PickupArea(GameObject triggerObject)
        {
            this.triggerObject = triggerObject;
        }
    }

    public class DropArea : GameEvent
    {
        public GameObject triggerObject;
        /// <summary>
        /// Stored as given; no bounds check is made against any track list.
        /// </summary>
        public int trackIndex;
        public DropArea(int trackIndex, GameObject triggerObject)
        {
            this.trackIndex = trackIndex;
            this.triggerObject = triggerObject;
        }
    }
    public class BuyFuel : GameEvent
    {
        public Action<JsonDatabase.BuyFuelReturnData> OnComplete;
        public Action OnError;
        public string fuelId;
        /// <summary>
        /// Holds the current amount and the amount to buy as floats, plus a flag choosing whether
        /// money is used. All are passed through unchecked.
        /// </summary>
        public float currentFuelAmount;
        public float fuelAmount;
        public bool useMoney;
        public BuyFuel(string fuelId, float currentFuelAmount, float fuelAmount, bool useMoney, Action<JsonDatabase.BuyFuelReturnData> onComplete, Action onError)
        {
            this.fuelId = fuelId;
            this.currentFuelAmount = currentFuelAmount;
            this.fuelAmount = fuelAmount;
            this.useMoney = useMoney;
            OnComplete = onComplete;
            OnError = onError;
        }
    }
    public class MoneyExchangeEmptyFuel : GameEvent
    {
        /// <summary>
        /// Reports a bool outcome instead of a TransactionResult.
        /// </summary>
        public Action<bool> OnComplete;
        public Action OnError;
        public MoneyExchangeEmptyFuel(Action<bool> onComplete, Action onError)
        {
            OnComplete = onComplete;
            OnError = onError;
        }
    }

    public class FarePayment : GameEvent
    {
        public Action<int> OnComplete;
        public Action OnError;
        public string careerToken;
        public bool bonusTaken;
        /// <summary>
        /// The caller's dictionary instance, mapping each TripDetail to an int. Changes the caller
        /// makes after triggering are visible to the handler.
        /// </summary>
        public Dictionary<TripDetail, int> tripRecords;

        /// <summary>
        /// The result is delivered as a single int through OnComplete.
        /// </summary>
        public FarePayment(Dictionary<TripDetail, int> info, bool bonus, string careerToken, Action<int> onComplete, Action onError)
        {
            this.tripRecords = info;
            this.bonusTaken = bonus;
            this.careerToken = careerToken;

            this.OnComplete = onComplete;
            this.OnError = onError;
        }
    }

    /// <summary>
    /// Pairs a payment id with an integer multiplier, and returns a TollPaymentResult through
    /// OnComplete.
    /// </summary>
    public class TollPayment : GameEvent
    {
        public Action<TollPaymentResult> OnComplete;
        public Action OnError;
        public string PaymentId;
        public int PaymentMultiplier;

        public TollPayment(string paymentId, int paymentMultiplier, Action<TollPaymentResult> onComplete, Action onError)
        {
            OnComplete = onComplete;
            OnError = onError;
            PaymentId = paymentId;
            PaymentMultiplier = paymentMultiplier;
        }
    }

    /// <summary>
    /// Has a completion callback but no error callback. isEnd comes from the endStation argument.
    /// </summary>
    public class ArrivedAtStation : GameEvent
    {
        public Action<TransactionResult> OnComplete;
        public bool isEnd;

        public ArrivedAtStation(bool endStation, Action<TransactionResult> onComplete)
        {
            this.isEnd = endStation;
            this.OnComplete = onComplete;
        }
    }

    public class VehicleCameraChanged : GameEvent
    {
        /// <summary>
        /// A camera mode value from BUSSIDVehicleCameraController.
        /// </summary>
        public BUSSIDVehicleCameraController.Mode mode;

        public VehicleCameraChanged(BUSSIDVehicleCameraController.Mode mode)
        {
            this.mode = mode;
        }
    }

    public class PlayTelolet : GameEvent
    {
        public AudioClip playedTelolet;

        public PlayTelolet(AudioClip telolet)
        {
            this.playedTelolet = telolet;
        }
    }

    public class GiveDim : GameEvent
    {
        public bool IsOn;
        public GiveDim(bool isOn)
        {
            this.IsOn = isOn;
        }
    }

    /// <summary>
    /// No payload; handlers react to the type alone.
    /// </summary>
    public class ToggleBuildings : GameEvent
    {
        public ToggleBuildings()
        {

        }
    }

    /// <summary>
    /// No payload; only the type matters.
    /// </summary>
    public class ToggleITS : GameEvent
    {
        public ToggleITS()
        {

        }
    }

    /// <summary>
    /// Passes the container GameObject as given.
    /// </summary>
    public class TSTrafficSpawnerInitialized : GameEvent
    {
        public GameObject TrafficCarsContainer;

        public TSTrafficSpawnerInitialized(GameObject trafficCarsContainer)
        {
            TrafficCarsContainer = trafficCarsContainer;
        }
    }

    public class SceneLoaded : GameEvent
    {
        public string SceneName;

        public SceneLoaded(string sceneName)
        {
            SceneName = sceneName;
        }
    }

    /// <summary>
    /// No payload; only the type matters.
    /// </summary>
    public class AllPlayerReady : GameEvent
    {
        public AllPlayerReady()
        {
            
        }
    }

    public class PlayerSpawnedOnPortal : GameEvent
    {
        /// <summary>
        /// A struct, so Properties holds a copy made when the constructor is called. Edits to the
        /// caller's struct afterwards do not reach the event.
        /// </summary>
        public struct SpawnAreaProperties
        {
            public string CurrentTrackLabel;
            public string PortalId;
            public string CurrentCityLabel;
            public string PrevCityLabel;
            public string NextCityLabel;
            public string CurrentStationLabel;
            public string NextTollLabel;
            public string PrevTollLabel;

            public bool HasGate;
        }   
        
        public SpawnAreaProperties Properties;

        public PlayerSpawnedOnPortal(SpawnAreaProperties properties)
        {
            Properties = properties;
        }
    }

    /// <summary>
    /// No payload; only the type matters.
    /// </summary>
    public class PlayerLoaded : GameEvent
    {
        public PlayerLoaded()
        { 
        }
    }

    /// <summary>
    /// No payload; only the type matters.
    /// </summary>
    public class HitRestorePoint : GameEvent
    {
        public HitRestorePoint()
        {

        }
    }

    /// <summary>
    /// No payload; only the type matters.
    /// </summary>
    public class ReloginSuccess : GameEvent
    {
        public ReloginSuccess()
        {
        }
    }

    public class RainDropped : GameEvent
    {
        public RainState rainState;
        public RainDropped(RainState rainState)
        {
            this.rainState = rainState;
        }
    }

    /// <summary>
    /// Carries a Transform plus a flag for entering or leaving.
    /// </summary>
    public class RoofAroundBody : GameEvent
    {
        public Transform target;
        public bool isEnter;

        public RoofAroundBody(Transform target, bool isEnter)
        {
            this.target=target;
            this.isEnter=isEnter;       
        }
    }

    public class RoofAroundWindshield : GameEvent
    {
        public bool isEnter;
        /// <summary>
        /// The isHit argument is stored in isEnter.
        /// </summary>
        public RoofAroundWindshield(bool isHit) {
            this.isEnter=isHit;
        }
    }

    /// <summary>
    /// No payload; only the type matters.
    /// </summary>
    public class MultiplayerRejoinedRoom : GameEvent
    {
        public MultiplayerRejoinedRoom()
        {
                
        }
    }

    /// <summary>
    /// The two fade-out events carry no data and differ only by type.
    /// </summary>
    public class RouteSceneEndFadeOut : GameEvent 
    {
        public RouteSceneEndFadeOut() { }
    }

    public class RouteSceneStartFadeOut : GameEvent 
    {
        public RouteSceneStartFadeOut() { }
    }

    public class LiveryReported : GameEvent 
    {
        public bool isSuccess;

        public LiveryReported(bool isSuccess) 
        {
            this.isSuccess = isSuccess;
        }
    }

    /// <summary>
    /// The value is stored as given; no clamping happens here.
    /// </summary>
    public class CarForceThrottle : GameEvent
    {
        public float forcedThrottle;

        public CarForceThrottle(float forcedThrottle)
        {
            this.forcedThrottle = forcedThrottle;
        }
    }

    /// <summary>
    /// No payload; only the type matters.
    /// </summary>
    public class ReleaseCarForceThrottle : GameEvent 
    {   
        public ReleaseCarForceThrottle() {}
    }
    
    /// <summary>
    /// Availability and unavailability are separate types that each carry only a string id.
    /// </summary>
    public class AdsObjectAvailable : GameEvent
    {
        public string id;

        public AdsObjectAvailable(string id)
        {
            this.id = id;
        }
    }
    
    public class AdsObjectUnavailable : GameEvent
    {
        public string id;

        public AdsObjectUnavailable(string id)
        {
            this.id = id;
        }
    }
}
