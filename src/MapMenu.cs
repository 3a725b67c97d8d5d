/*
 * Builds the route map. Start places one marker per database city at a named position under
 * PositionHolder, and choosing source and destination markers drives route drawing. DrawRoute asks
 * the world map for the city path between the two chosen cities. GetDetailTrack then expands that
 * path into MapTrack stops, marker positions for the line renderer, StopStation rows for the
 * scroll view and a list of minimap ids. These results live in shared lists that are cleared and
 * refilled on each call. Start must run before any selection or drawing, because it fills
 * citiesLookup and the position table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


using City = BusSimulator.Core.City;
using AreaType = BusSimulator.Core.AreaType;

public class MapMenu : MonoBehaviour {
    [Header("UI")]
    [SerializeField] RouteScrollView routeScrollView;
    public RouteSelectionMenuV2 routeMenu;
    public UILineRenderer UILineRenderer;
    public GameObject cityPrefab;
    public GameObject mapContent;

    [Header("Positions")]
    public Transform PositionHolder;

    /// <summary>
    /// One stop on the detailed route, which is either a city (IsInBetween false) or an
    /// intermediate track point between two cities (IsInBetween true). HasGate is set after
    /// construction, and Distance is only set for cities that have a next city.
    /// </summary>
    [Serializable]
    public class MapTrack {
        private string _name;
        private string _label;
        private AreaType _areaType;
        private bool _isInbetween;
        private string _station;
        private string _gate;
        private Vector3 _position;
        private int _distance;
        private bool _hasGate;
        private string _vehicleGroupId;

        /// <summary>
        /// Location keeps x and y with z fixed at 0. The gateId argument is exposed as GateId and
        /// station as StationName.
        /// </summary>
        public MapTrack(string name, string label, AreaType areaType, bool isInbetween, string gateId, string station, float x, float y, string vehicleGroupId) {
            _name = name;
            _label = label;
            _areaType = areaType;
            _isInbetween = isInbetween;
            _gate = gateId;
            _station = station;
            _position = new Vector3(x, y, 0);
            _vehicleGroupId = vehicleGroupId;
        }

        public string Name {
            get { return _name; }
        }

        public string Label {
            get { return _label; }
        }

        public bool HasGate {
            get { return _hasGate; }
            set { _hasGate = value; }
        }

        public AreaType AreaType {
            get { return _areaType; }
            set { _areaType = value; }
        }

        public bool IsInBetween {
            get { return _isInbetween; }
            set { _isInbetween = value; }
        }

        public string StationName {
            get { return _station; }
        }

        public string GateId {
            get { return _gate; }
        }

        public int Distance {
            get { return _distance; }
            set { _distance = value; }
        }

        public Vector3 Location {
            get { return _position;}
            set { _position = value; }
        }

        public string vehicleGroupId {
            get { return _vehicleGroupId; }
            set { _vehicleGroupId = value; }
        }
    }

    /// <summary>
    /// One row per consecutive city pair in the route. DistanceFromOrigin is the single edge weight
    /// between those two cities, not a running total from the first city.
    /// </summary>
    [Serializable]
    public class StopStation {
        public string OriginCityId;
        public string DestinationCityId;
        public string OriginCityName;
        public string DestinationCityName;
        public string OriginStationName;
        public string DestinationStationName;
        public int DistanceFromOrigin;
    }

    private Database _dbase;

    public delegate void _OnCityChanged(CityOnMap city);

    /// <summary>
    /// Raised after the selection has changed and the new city, which may be null, has been
    /// switched on.
    /// </summary>
    public _OnCityChanged OnSourceCityChanged;
    public _OnCityChanged OnDestinationCityChanged;

    private CityOnMap _sourceCity;
    private CityOnMap _destinationCity;

    private Dictionary<string, RectTransform> positionsDictionary = new Dictionary<string, RectTransform>();

    public Dictionary<string, CityOnMap> citiesLookup = new Dictionary<string, CityOnMap>();
    private List<Vector3> _routeList = new List<Vector3>();
    private List<CityOnMap> cities = new List<CityOnMap>();
    private List<Vector3> _currentTrackPos = new List<Vector3>();
    private List<StopStation> _stopStations = new List<StopStation>();
    private List<String> _shortestPath = new List<string>();
    private List<MapTrack> _currentTrack = new List<MapTrack>();
    private List<String> _currentMinimapList = new List<string>();

    /// <summary>
    /// Assigning the current city again does nothing. Otherwise the old city is switched off, the
    /// new one is switched on, and OnSourceCityChanged receives the new value.
    /// </summary>
    public CityOnMap SourceCity {
        get { return _sourceCity; }
        set {
            if (value != _sourceCity) {
                if(_sourceCity != null)
                    _sourceCity.SwitchState(false); ;

                _sourceCity = value;

                if(_sourceCity != null)
                    _sourceCity.SwitchState(true);

                if (OnSourceCityChanged != null) {
                    OnSourceCityChanged(_sourceCity);
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as SourceCity, applied to the destination marker and OnDestinationCityChanged.
    /// </summary>
    public CityOnMap DestinationCity {
        get { return _destinationCity; }
        set {
            if (value != _destinationCity) {
                if(_destinationCity != null)
                    _destinationCity.SwitchState(false); ;

                _destinationCity = value;

                if (_destinationCity != null)
                    _destinationCity.SwitchState(true);

                if (OnDestinationCityChanged != null) {
                    OnDestinationCityChanged(_destinationCity);
                }
            }
        }
    }

    /// <summary>
    /// SelectedTrack and SelectedMinimapList return the very lists that GetDetailTrack clears and
    /// refills, so a held reference changes with the next route. ShortestPath is replaced by a new
    /// list on each DrawRoute, so a held reference keeps the old path.
    /// </summary>
    public List<String> ShortestPath {
        get {
            return _shortestPath;
        }
    }

    public List<MapTrack> SelectedTrack {
        get {
            return _currentTrack;
        }
    }

    public List<String> SelectedMinimapList {
        get {
            return _currentMinimapList;
        }
    }

	// Use this for initialization
	void Start () {
        // Reads the database from GameController.Instance, so that instance must exist by the time
        // Start runs.
        _dbase = GameController.Instance.database;

        // Positions are loaded first because placing a city looks up its mapPoint by name in that
        // table.
        PopulatePositions();
        GenerateCityOnMap();

	}

    // Code For Populate Positions

    private void PopulatePositions() {
        // The result includes PositionHolder's own RectTransform. Names are the keys, so for a
        // repeated name only the first object is kept and the rest are logged.
        RectTransform[] poses = PositionHolder.GetComponentsInChildren<RectTransform>();
        for (int i = 0, len = poses.Length; i < len; i++) {
            if (!positionsDictionary.ContainsKey(poses[i].name)) {
                positionsDictionary.Add(poses[i].name, poses[i]);
            } else {
                Debug.LogError("Position dictionary already contain " + poses[i].name);
            }
        }

    }

    private RectTransform GetPos(string id) {
        if (positionsDictionary.ContainsKey(id)) {
            return positionsDictionary[id];
        } else {
            return null;
        }
    }

	// Code to Generate City on Map

    private void GenerateCityOnMap() {
        bool shouldDeactivate = false;
        // mapContent is switched on for the duration and switched back off only if it was off
        // before, leaving its visibility as it was found.
        if (!mapContent.activeInHierarchy) {
            shouldDeactivate = true;
            mapContent.gameObject.SetActive(true);
        }
        citiesLookup.Clear();
        foreach (City city in _dbase.cities) {
            GameObject instance = GameObject.Instantiate(cityPrefab, mapContent.transform, false);
            CityOnMap cityOnMap = instance.GetComponent<CityOnMap>();

            RectTransform positions = GetPos(city.mapPoint);
            
            if (positions == null) {
                Debug.LogError("No map point named " + city.mapPoint);
            }
            
            // City markers take the world position of the named point, whereas track points in
            // GetDetailTrack take localPosition.
            Vector2 location = new Vector2(positions.position.x, positions.position.y);
            cityOnMap.Location = location;

            cityOnMap.ID = city.id;
            cityOnMap.Name = city.name;
            cityOnMap.station = city.station;
            cityOnMap.mapMenu = this;

            cities.Add(cityOnMap);
            // Dictionary.Add throws on a repeated key, so city ids in the database must be unique.
            citiesLookup.Add(city.id, cityOnMap);

            Debug.Log(city.id);
        }

        if (shouldDeactivate) {
            mapContent.gameObject.SetActive(false);
        }

    }

	// Code to Draw route

    public void DrawRoute() {
        bool shouldDeactivate = false;
        if (!mapContent.activeInHierarchy) {
            shouldDeactivate = true;
            mapContent.gameObject.SetActive(true);
        }
        _routeList.Clear();
        // Nothing is recalculated unless both cities are chosen, and in that case the earlier
        // track lists stay as they were.
        if (SourceCity != null && _destinationCity != null) {
            _shortestPath = _dbase.worldMap.shortest_path(DestinationCity.ID, SourceCity.ID);
            GetDetailTrack(_shortestPath);
        
            // The line is drawn only when the renderer is active in the hierarchy, but the track
            // lists and the scroll view data are refreshed either way.
            if (UILineRenderer.gameObject.activeInHierarchy) {
                UILineRenderer.Draw(_currentTrackPos);
            }

            routeScrollView.SetData(_stopStations);
        }

        if (shouldDeactivate) {
            mapContent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Example for path [A, B, C]: A adds its own mapId, a StopStation A to B, a city MapTrack
    /// entering by the fixed first gate, each track point of the A to B neighbor and that
    /// neighbor's mapId. B does the same toward C, except its own mapId is not added, and it enters
    /// by the A to B neighbor's enterFrom. C, the last city, adds only a city MapTrack entering by
    /// the B to C neighbor's enterFrom, with Distance left at 0.
    /// </summary>
    public void GetDetailTrack(List<string> cityList) {
        _currentTrack.Clear();
        _currentTrackPos.Clear();
        _stopStations.Clear();
        _currentMinimapList.Clear();

        string prevGetIn = string.Empty;
        // An empty path leaves all four lists empty. A one-city path gives its mapId and a single
        // city MapTrack whose gate id is the empty string.
        for (int i = 0, len = cityList.Count; i < len; i++) {

            City city = Database.GetCity(cityList[i]);
            City nextCity = null;
            if(i < cityList.Count - 1)
                nextCity = Database.GetCity(cityList[i + 1]);

            if (i == 0) {
                _currentMinimapList.Add(city.mapId);
            }

            if (nextCity != null) {
                int distance = 0;
                Dictionary<string, int> cityConnect = null;
                // A missing vertex or edge leaves distance at 0 instead of failing.
                if (_dbase.worldMap.Vertices.TryGetValue(city.id, out cityConnect)) {
                    cityConnect.TryGetValue(nextCity.id, out distance);
                }
                
                AddStopStation(city, nextCity, distance);

                string getInDest = city.station;
                string nextEnterFrom = string.Empty;
                // prevGetIn is still empty for the first city, so a fixed gate id is used there
                // instead.
                if (i == 0) {
                    // default gate the first city starts from
                    nextEnterFrom = "S-01";
                } else {
                    nextEnterFrom = prevGetIn;
                }

                CityOnMap cityOnMap = citiesLookup[city.id];
                MapTrack town = new MapTrack(city.id, city.name, city.areaType, false, nextEnterFrom, getInDest, cityOnMap.GetCityLocation().x, cityOnMap.GetCityLocation().y, city.vehicleGroupId);
                town.HasGate = city.hasGate;
                town.Distance = distance;

                _currentTrack.Add(town);
                _currentTrackPos.Add(town.Location);

                // neighborLookup must contain the next city or the indexer throws. Its enterFrom
                // becomes the entry gate of the next city's MapTrack.
                City.Neighbor neighbor = city.neighborLookup[nextCity.id];

                prevGetIn = neighbor.enterFrom;
                if (neighbor.tracks != null) {
                    for (int k = 0, len3 = neighbor.tracks.Length; k < len3; k++) {
                        City.Track track = neighbor.tracks[k];
                        _currentMinimapList.Add(track.mapId);

                        RectTransform position = GetPos(track.mapPoint);
                        if (position == null) {
                            Debug.LogError("No map point named" + track.mapPoint);
                        }
                        Vector2 trackPos = position.localPosition;
                        // Track points carry no station name and take their gate from the track's
                        // own enterFrom.
                        town = new MapTrack(track.name, track.label, track.areaType, true, track.enterFrom, null, trackPos.x, trackPos.y, track.vehicleGroupId);
                        town.HasGate = track.hasGate;
                        _currentTrack.Add(town);
                        _currentTrackPos.Add(town.Location);
                    }
                }
                _currentMinimapList.Add(neighbor.mapId);
            } else {
                CityOnMap cityOnMap = citiesLookup[city.id];
                MapTrack town = new MapTrack(city.id, city.name, city.areaType, false, prevGetIn, city.station, cityOnMap.GetCityLocation().x, cityOnMap.GetCityLocation().y, city.vehicleGroupId);
                town.HasGate = city.hasGate;
                _currentTrack.Add(town);
                _currentTrackPos.Add(town.Location);
            }
        }
    }

    private void AddStopStation(City originCity, City destinationCity, int distance) {
        StopStation stopStation = new StopStation();
        stopStation.OriginCityId = originCity.id;
        stopStation.OriginCityName = originCity.name;
        stopStation.OriginStationName = originCity.station;

        stopStation.DestinationCityId = destinationCity.id;
        stopStation.DestinationCityName = destinationCity.name;
        stopStation.DestinationStationName = destinationCity.station;

        stopStation.DistanceFromOrigin = distance;

        _stopStations.Add(stopStation);
    }

    public void ClearLine() {
        // Only the renderer object is passed to GameController.ClearChildren; the computed track
        // lists are left untouched.
        GameController.Instance.ClearChildren(UILineRenderer.gameObject, true);
    }

    public void SetSourceCity(string cityId) {
        // The id must be in citiesLookup, which Start fills, or the indexer throws. Assigning
        // through the SourceCity setter updates marker states and raises the change callback.
        this.SourceCity = citiesLookup[cityId];
    }

    public void SetDestinationCity(string cityId) {
        // Same lookup rule as SetSourceCity, going through the DestinationCity setter.
        this.DestinationCity = citiesLookup[cityId];
    }

}
