/*
 * Holds game reference data as Unity-serialized arrays and turns it into JSON. It also declares
 * the plain data classes used for saved gameplay state and backend replies. Each Convert method
 * wraps one array in its matching wrapper class, serializes it with PlayFab's JsonWrapper and
 * overwrites JsonData, so only the last conversion survives. The gameplay classes share
 * GameplayData's -99 sentinels, and each constructor calls Reset, so a new instance and a reset
 * one start from the same values.
 */
using System;
using System.Collections.Generic;

using BusSimulator.Core;
using BusSimulator.Shop;


using UnityEngine;



public class JsonDatabase : MonoBehaviour {

	public Reward[] rewardData;
    public Transaction[] transactions;
    public SDK[] sdks;

	public ExternalLink[] externalLinks;
    public Fare[] fares;

    public Database Source;

    /// <summary>
    /// Excluded from Unity serialization, so it is not stored with the component and has no value
    /// until a Convert method runs.
    /// </summary>
    [NonSerialized]
    public string JsonData;



    /// <summary>
    /// Wraps rewardData in RewardData, so the JSON is an object whose rewards field holds the array
    /// rather than a bare array. The result replaces whatever JsonData held before.
    /// </summary>
    public void ConvertRewardToJson(bool PrettyPrint)
    {
        RewardData rd = new RewardData(rewardData);
        JsonData = PlayFab.Json.JsonWrapper.SerializeObject(rd);
    }
    /// <summary>
    /// Populates the <see cref="JsonData"/> with the given <see cref="transactions"/> and converts it to json foramt.
    /// </summary>
    public void ConvertTransactionDataToJson(bool PrettyPrint)
    {
        TransactionData td = new TransactionData(transactions);
        JsonData = PlayFab.Json.JsonWrapper.SerializeObject(td);
    }

    /// <summary>
    /// Populates the <see cref="JsonData"/> with the given <see cref="sdks"/> and converts it to json foramt.
    /// </summary>
    public void ConvertSDKDataToJson(bool PrettyPrint)
    {
        SDKData sd = new SDKData(sdks);
        JsonData = PlayFab.Json.JsonWrapper.SerializeObject(sd);
    }

    /// <summary>
	/// Populates the <see cref="JsonData"/> with the given <see cref="externalLinks"/> and converts it to json foramt.
	/// </summary>
	public void ConvertLinkDataToJson(bool PrettyPrint)
    {
		ExternalLinkData ld = new ExternalLinkData(externalLinks);
        JsonData = PlayFab.Json.JsonWrapper.SerializeObject(ld);
    }

	#region JsonData

	//Fuels
	[Serializable]
    public class FuelData {
        public Fuel[] fuels;

        public FuelData() {
            fuels = new Fuel[] { };
        }

        public FuelData(Fuel[] fuels) {
            this.fuels = fuels;
        }
    }

    //Gameplay data
    public class GameplayData {
        /// <summary>
        /// -99 marks a value as not set, so that 0, which is a valid index or time, stays distinct
        /// from unset. The Reset methods below assign these sentinels.
        /// </summary>
        public static int EMPTY_INT = -99;
        public static float EMPTY_FLOAT = -99f;
        public GameplayData() {
        }
    }

    [Serializable]
    public class GameplayRoute : GameplayData {
        /// <summary>
        /// Source city
        /// </summary>
        public string sourceCity;
        /// <summary>
        /// Destination city
        /// </summary>
        public string destinationCity;
        /// <summary>
        /// Track index
        /// </summary>
        public int trackIndex;
        /// <summary>
        /// Enter gate
        /// </summary>
        public string[] enterGate;
        /// <summary>
        /// exit gate
        /// </summary>
        public string[] exitGate;

        public List<string> visitedStations;
        
        public GameplayRoute() {
            Reset();
        }
        /// <summary>
        /// Gates become null rather than empty arrays. visitedStations is replaced with a new list,
        /// so a reference to the old list taken earlier keeps its old contents.
        /// </summary>
        public void Reset() {
            sourceCity = string.Empty;
            destinationCity = string.Empty;
            trackIndex = JsonDatabase.GameplayData.EMPTY_INT;
            enterGate = null;
            exitGate = null;
            visitedStations = new List<string>();
        }

        /// <summary>
        /// Appends without a duplicate check, so visiting the same station twice stores it twice.
        /// This does not change the result of IsStationVisited.
        /// </summary>
        public void VisitStation(string s)
        {
            visitedStations.Add(s);
        }

        /// <summary>
        /// Only the query is trimmed, so names should be stored already trimmed. After
        /// VisitStation(" A"), IsStationVisited(" A") looks up "A" and returns false. A null
        /// argument throws when Trim is called.
        /// </summary>
        public bool IsStationVisited(string s)
        {
            if (visitedStations.Contains(s.Trim()))
                return true;

            return false;
        }
    }

    [Serializable]
    public class GameplayState : GameplayData {
        /// <summary>
        /// World position
        /// </summary>
        public Vector3 worldPosition;
        /// <summary>
        /// World euler angles
        /// </summary>
        public Vector3 worldEulerAngles;
        /// <summary>
        /// Cycle time
        /// </summary>
        public float cycleTime;
        /// <summary>
        /// Travel duration
        /// </summary>
        public float travelDur;
        /// <summary>
        /// Avg speed
        /// </summary>
        public float avgSpeed;
        /// <summary>
        /// Max speed
        /// </summary>
        public float maxSpeed;

        public Vector3 restorePosition;

        public Vector3 restoreEulerAngles;

        public float fullDayDelta;


        public GameplayState() {
            Reset();
        }
        /// <summary>
        /// Positions go to Vector3.zero, which is also a real position, while the timing and speed
        /// floats take EMPTY_FLOAT. Only the floats can be told apart from a set value.
        /// </summary>
        public void Reset() {
            worldPosition = Vector3.zero;
            worldEulerAngles = Vector3.zero;
            cycleTime = JsonDatabase.GameplayData.EMPTY_FLOAT;
            travelDur = JsonDatabase.GameplayData.EMPTY_FLOAT;
            avgSpeed = JsonDatabase.GameplayData.EMPTY_FLOAT;
            maxSpeed = JsonDatabase.GameplayData.EMPTY_FLOAT;
            restorePosition = Vector3.zero;
            restoreEulerAngles = Vector3.zero;
            fullDayDelta = JsonDatabase.GameplayData.EMPTY_FLOAT;

        }
    }

    [Serializable]
    public class RainData : GameplayData {
        public BUSSIDRain.State targetState;
        public BUSSIDRain.State currentState;
        public float timeToRain;
        public float timeToChange;
        public float rainDuration;
        public bool isStorm;
        public float timeToLightning;
        public RainData() {
            Reset();
        }
        /// <summary>
        /// Both rain states return to Stop and isStorm to false, while the timers take the
        /// EMPTY_FLOAT sentinel.
        /// </summary>
        public void Reset() {
            targetState = BUSSIDRain.State.Stop;
            currentState = BUSSIDRain.State.Stop;
            timeToRain = JsonDatabase.GameplayData.EMPTY_FLOAT;
            timeToChange = JsonDatabase.GameplayData.EMPTY_FLOAT;
            rainDuration = JsonDatabase.GameplayData.EMPTY_FLOAT;
            isStorm = false;
            timeToLightning = JsonDatabase.GameplayData.EMPTY_FLOAT;

        }
    }

    [Serializable]
    public class PassengerData : GameplayData {
        /// <summary>
        /// These field initializers run before the constructor calls Reset, so Reset can Clear the
        /// collections without null checks.
        /// </summary>
        public List<PassengerState> passengerStates = new List<PassengerState>();
        public List<PassengerSpawnerState> passengerSpawnerStates = new List<PassengerSpawnerState>();
        /// <summary>
        /// List contains info about pesenger on this trip that have been dropped off and the city
        /// </summary>
        public Dictionary<string, string> passengerDroppedPerCity = new Dictionary<string, string>();
        /// <summary>
        /// List contains cities that this mode has reached during the current trip
        /// </summary>
        public List<string> visitedCityTerminals = new List<string>();

        public string careerToken;

        public PassengerData() {
            Reset();
        }
        /// <summary>
        /// Empties all four collections in place but leaves careerToken unchanged, so a token
        /// survives a reset.
        /// </summary>
        public void Reset() {
            visitedCityTerminals.Clear();
            passengerStates.Clear();
            passengerSpawnerStates.Clear();
            passengerDroppedPerCity.Clear();
        }
    }

    [Serializable]
    public class PassengerState : GameplayData {
        public string passengerName;
        public string sourceCity;
        public string destinationCity;
        public PassengerState() {
            Reset();
        }
        public void Reset() {
            passengerName = string.Empty;
            sourceCity = string.Empty;
            destinationCity = string.Empty;
        }
    }

    [Serializable]
    public class PassengerSpawnerState : GameplayData {
        public string city;
        public List<PassengerSpawnerInfo> spawnerInfo = new List<PassengerSpawnerInfo>();
        public PassengerSpawnerState() {
            Reset();
        }
        /// <summary>
        /// Clears spawnerInfo in place, so, unlike GameplayRoute.Reset, existing references to the
        /// list see it empty.
        /// </summary>
        public void Reset() {
            city = string.Empty;
            spawnerInfo.Clear();
        }
    }


    //Rewards
    [Serializable]
	public class RewardData {
		public Reward[] rewards;

		/// <summary>
		/// The parameterless constructor assigns an empty array, so a fresh RewardData holds zero
		/// rewards instead of a null field. TransactionData, SDKData and ExternalLinkData follow
		/// the same pattern.
		/// </summary>
		public RewardData() {
			rewards = new Reward[] { };
		}

		/// <summary>
		/// Stores the caller's array itself, so later edits to that array show up in the wrapper.
		/// </summary>
		public RewardData(Reward[] rewards) {
			this.rewards = rewards;
		}
	}

    //Report
    [Serializable]
	public class ReportInfos {
		public ReportReason[] reportReasons;
		public string secretKey;
	}

	[Serializable]
	public class TransactionData {
		public Transaction[] transaction;

		public TransactionData() {
			transaction = new Transaction[] { };
		}

		public TransactionData(Transaction[] transaction) {
			this.transaction = transaction;
		}
    }


    [Serializable]
    public class SDKData {
        public SDK[] SDK;

        public SDKData() {
            this.SDK = new SDK[] { };
        }

        public SDKData(SDK[] sdk) {
            this.SDK = sdk;
        }
    }

	[Serializable]
	public class ExternalLinkData {
		public ExternalLink[] Links;

		public ExternalLinkData() {
			Links = new ExternalLink[] { };
		}

		public ExternalLinkData(ExternalLink[] links) {
			Links = links;
		}
	}

    /// <summary>
    /// This and the two reply classes below are plain public-field holders without [Serializable],
    /// each pairing a success flag with the values its fields name.
    /// </summary>
    public class BuyFuelReturnData
    {
        public bool success;
        public float currentFuel;
        public int currentMoney;
    }

    /// <summary>
    /// Delivered to the OnComplete callback of BackendEvent.PlayCareer.
    /// </summary>
    public class PlayCareerReturnData
    {
        public bool success;
        public string careerToken;
    }

    public class BuyAccessoriesReturnData
    {
        public bool success;
        public int currentMoney;
    }

    #endregion

}
