/*
 * Places waiting passengers in a career-mode city when a scene finishes loading, and records how
 * many each spawner got, keyed by scene name, so a later load of the same city restores them. On
 * SceneLoaded, Initialize decides whether the city gets passengers. SetupSpawners picks the
 * spawners tied to the gate last visited and splits them into one station spawner and a pool of
 * street spawners. It then either replays the stored counts from
 * PassengerController.passengerSpawnerState or spreads a per-track quota at random and stores the
 * result. RoadTripInfo counts passengers per source and destination pair, keyed by TripDetail
 * objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassengerSpawnerController : MonoBehaviour
{
    PassengerController passengerController;
    List<PassengerSpawner> streetSpawners = new List<PassengerSpawner>();
    PassengerSpawner stationSpawner;
    PassengerSpawner[] spawners;

    [SerializeField] GameObject dropArea;

    /// <summary>
    /// Street spawners get 2 to 4 passengers each. The station spawner gets 3 to 5, because
    /// Random.Range with ints excludes its upper bound.
    /// </summary>
    int minPassengerSpawned = 2;
    int maxPassengerSpawned = 4;

    private void Awake()
    {
        EventManager.AddListener<GameplayEvent.SceneLoaded>(Initialize);
    }

    private void OnDestroy()
    {
        EventManager.RemoveListener<GameplayEvent.SceneLoaded>(Initialize);
    }

    void Initialize(GameplayEvent.SceneLoaded e)
    {
        spawners = FindObjectsOfType<PassengerSpawner>();

        // Outside career mode, every spawner and the drop area are hidden.
        if (GameController.Instance.gameMode == BusSimulator.Modules.GameMode.CAREER_MODE)
        {
            passengerController = FindObjectOfType<PassengerController>();
            RouteSceneData sceneData = GameObject.FindWithTag("SceneData").GetComponent<RouteSceneData>();

            // The destination city gets no passengers; its spawners are hidden instead.
            if (GameController.Instance.sceneController.CurrentScene != GameController.Instance.sceneController.DestinationCity)
            {
                SetupSpawners();
            }
            
            //don't spawn passengers in destinationCity
            if (GameController.Instance.sceneController.CurrentScene == GameController.Instance.sceneController.DestinationCity)
            {
                HidePassengerSpawners(spawners);
            }

            //hide drop area dari source city gate
            if (GameController.Instance.sceneController.CurrentScene == GameController.Instance.sceneController.SourceCity ||
                passengerController.visitedCityTerminals.Contains(GameController.Instance.sceneController.CurrentScene.Name))
            {
                // The drop area is switched off in the source city and in any city already listed
                // in visitedCityTerminals.
                if (dropArea != null)
                    dropArea.SetActive(false);
            }
        }
        //hide semua passenger spawner kalo tidak dalam career mode
        else
        {
            if (dropArea != null)
                dropArea.SetActive(false);
            HidePassengerSpawners(spawners);
        }
    }

    void HidePassengerSpawners(PassengerSpawner[] spawners)
    {
        for(int i=0; i < spawners.Length; i++)
        {
            spawners[i].gameObject.SetActive(false);
        }
    }

    public void SetupSpawners()
    {
        for (int i = 0; i < spawners.Length; i++)
        {
            // Only spawners tied to the gate the player last came through are used. If several
            // station spawners qualify, the last one found wins.
            if (!spawners[i].Contains(GameController.Instance.sceneController.GateVisited.GetLastVisited(true).id))
                continue;

            if (spawners[i].spawnLocation == PassengerSpawner.Type.Station)
                stationSpawner = spawners[i];
            else
                streetSpawners.Add(spawners[i]);
        }

        // Toll tracks are removed from a copy so the quota is spread over road tracks only.
        // Example: PassengerPerRoute 12 with 5 non-toll tracks gives round(12 / (5 - 1)) = 3 per
        // track.
        List<MapMenu.MapTrack> tempPlayerTracks = new List<MapMenu.MapTrack>(GameController.Instance.playerTracks);
        //remove all toll
        for (int j = tempPlayerTracks.Count - 1; j >= 0; j--)
        {
            if (tempPlayerTracks[j].AreaType == BusSimulator.Core.AreaType.TOLL)
                tempPlayerTracks.RemoveAt(j);
        }
        int numberPassengerPerTrack = Mathf.RoundToInt((float)passengerController.PassengerPerRoute / (float)(tempPlayerTracks.Count - 1));

        // A saved entry means this city was set up before. Each spawner re-spawns its stored
        // count, matched by GameObject name, and unlisted spawners stay empty.
        if (passengerController.passengerSpawnerState.TryGetValue(GameController.Instance.sceneController.CurrentScene.Name, out List<PassengerSpawnerInfo> _state))
        {
            for (int i = 0; i < spawners.Length; i++)
            {
                if (!spawners[i].Contains(GameController.Instance.sceneController.GateVisited.GetLastVisited(true).id))
                    continue;

                foreach (PassengerSpawnerInfo state in _state)
                {
                    if (spawners[i].name == state.name)
                    {
                        //kalo spawn di station tapi passenger list count 0, disable collider
                        if (spawners[i].spawnLocation == PassengerSpawner.Type.Station && state.passengerAmount <= 0)
                        {
                            // A station saved with zero passengers has the GameObject holding its
                            // first child BoxCollider switched off.
                            spawners[i].GetComponentInChildren<BoxCollider>().gameObject.SetActive(false);
                        }
                        spawners[i].Spawn(state.passengerAmount, passengerController);
                        break;
                    }
                }
            }
        }
        //spawn passengers
        else
        {
            SpawnPassenger(numberPassengerPerTrack);
        }
    }

    void SpawnPassenger(int passengerPerTrack)
    {
        if (passengerPerTrack <= 0)
            return;

        // Asks for quota / 2 + 1 street spawners, which is enough to place the quota at the
        // minimum of 2 each. Example: a quota of 7 requests 4.
        PassengerSpawner[] streetSpawnersCopy = ChooseSet((passengerPerTrack / minPassengerSpawned) + 1);
        int minusPass = passengerPerTrack;

        // The station fills first and may use up the whole quota. minusPass can go negative, which
        // ends the street loop.
        if (stationSpawner != null)
        {
            int spawnRandPass = Random.Range(minPassengerSpawned + 1, maxPassengerSpawned + 2);
            stationSpawner.Spawn(spawnRandPass, passengerController);
            minusPass -= spawnRandPass;
        }

        for (int i = 0; minusPass > 0 && streetSpawnersCopy.Length > i; i++)
        {
            int spawnRandPass = Random.Range(minPassengerSpawned, maxPassengerSpawned + 1);
            // The last spawner only gets what is left. Example: quota 7 and the station takes 4,
            // leaving 3; a street roll of 4 then spawns 3, and minusPass becomes -1.
            if (spawnRandPass > minusPass)
            {
                streetSpawnersCopy[i].Spawn(minusPass, passengerController);
            }
            else
            {
                streetSpawnersCopy[i].Spawn(spawnRandPass, passengerController);
            }
            minusPass -= spawnRandPass;
        }

        //start save passenger in track data

        List<PassengerSpawnerInfo> list = new List<PassengerSpawnerInfo>();

        // Street spawners are stored only if they received passengers, but the station is stored
        // even with zero, which triggers the collider switch-off on a later visit.
        for (int i = 0; i < streetSpawnersCopy.Length; i++)
        {
            if (streetSpawnersCopy[i].passengerList.Count > 0)
            {
                list.Add(new PassengerSpawnerInfo { name = streetSpawnersCopy[i].name, passengerAmount = streetSpawnersCopy[i].passengerList.Count });
            }
        }

        if (stationSpawner != null)
        {
            list.Add(new PassengerSpawnerInfo { name = stationSpawner.name, passengerAmount = stationSpawner.passengerList.Count });
        }

        // Add is reached only when TryGetValue found no entry for this city, so the key is new.
        passengerController.passengerSpawnerState.Add(GameController.Instance.sceneController.CurrentScene.Name, list);
    }

    /// <summary>
    /// Selection sampling over streetSpawners from the last index down. Each candidate is taken
    /// with probability (still needed) / (still left), so the result holds min(numRequired, Count)
    /// distinct spawners, each equally likely, in reverse index order. Example: for 2 of 4, the
    /// first candidate is taken with 2/4, and if taken, the next with 1/3.
    /// </summary>
    private PassengerSpawner[] ChooseSet(int numRequired)
    {
        List<PassengerSpawner> returnSet = new List<PassengerSpawner>();
        int haveSelected = 0;
        for (int toChooseFrom = streetSpawners.Count; toChooseFrom > 0; toChooseFrom--)
        {
            float prob = ((float)(numRequired - haveSelected) / (float)toChooseFrom);
            if (Random.value <= prob)
            {
                haveSelected++;
                returnSet.Add(streetSpawners[toChooseFrom - 1]);
                if (haveSelected == numRequired) break;
            }
        }
        return returnSet.ToArray();
    }
}

public class RoadTripInfo
{
    public Dictionary<TripDetail, int> passengerLookup;

    /// <summary>
    /// Creates one zero counter for each pair whose source comes later in routes than its
    /// destination. Example: routes A, B, C give (C,B), (C,A) and (B,A), each with its
    /// shortest_path from the world map.
    /// </summary>
    public RoadTripInfo(string[] routes)
    {
        passengerLookup = new Dictionary<TripDetail, int>();

        for (int i = routes.Length - 1; i > 0; i--)
        {
            for (int j = i - 1; j >= 0; j--)
            {
                passengerLookup.Add(new TripDetail(routes[i], routes[j], GameController.Instance.database.worldMap.shortest_path(routes[i], routes[j]).ToArray()), 0);
            }
        }
    }

    /// <summary>
    /// Keys are separate TripDetail objects with no value equality, so lookup compares fields
    /// instead of hashing. Returns null when the pair was never created.
    /// </summary>
    public TripDetail GetDictKey(string source, string destination)
    {
        foreach (TripDetail key in passengerLookup.Keys)
        {
            if (key.sourceCity == source && key.destinationCity == destination)
            {
                return key;
            }
        }
        return null;
    }

    /// <summary>
    /// Passengers whose pair has no counter are not counted.
    /// </summary>
    public void RecordPassengerData(PassengerAI passenger)
    {
        TripDetail key = GetDictKey(passenger.SourceCity, passenger.DestinationCity);
        if (key != null)
        {
            passengerLookup[key]++;
        }
    }
}

public class TripDetail
{
    public string sourceCity;
    public string destinationCity;
    public string[] routePassed;

    public TripDetail(string sourceCity, string destinationCity, string[] routePassed)
    {
        this.sourceCity = sourceCity;
        this.destinationCity = destinationCity;
        this.routePassed = routePassed;
    }
}
