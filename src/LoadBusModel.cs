using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic; 
using BusSimulator.Core;

/// <summary>
/// Keeps one preview instance per bus under busPosition, inactive until shown. Textures, accessory
/// controllers, pins and container IDs are cached by bus ID.
/// </summary>
public class LoadBusModel : MonoBehaviour {

	[Header("Object References")]
	/// <summary>
    /// An instance of the currently active bus.
    /// </summary>
	public GameObject busPosition;
	public GameObject busInGarage;
    public GameObject garage;
    private GameObject _currentActiveBus;
    public GameObject CurrentActiveBus {
        get { return _currentActiveBus; }
    }

    private string _currentActiveBusId;
    public string CurrentActiveBusId {
        get { return _currentActiveBusId; }
    }

    /// <summary>
    /// A dictionary of the texture with the outer key as the bus ID and the inner key as the type of 
    /// accessory, which value would be the list of container IDs.
    /// </summary>
    private Dictionary<string, Dictionary<int, List<string>>> containerIDListDictionaryByBusID = new Dictionary<string, Dictionary<int,List<string>>>();
    public Dictionary<string, Dictionary<int,List<string>>> ContainerIDListDictionaryByBusID {
        get { return containerIDListDictionaryByBusID; }
    }

    /// <summary>
    /// A dictionary of which the key is the bus ID, the value is a list of all pins in the dash
    /// board.
    /// </summary>
    private Dictionary<string, List<InteractablePin>> pinListByBusID = new Dictionary<string, List<InteractablePin>>();
    public Dictionary<string, List<InteractablePin>> PinListByBusID {
        get { return pinListByBusID; }
    }

    private Dictionary<string, VehicleAccessoryController> vAccessoryControllerByBusID = new Dictionary<string, VehicleAccessoryController>();
    public Dictionary<string, VehicleAccessoryController> VAccessoryControllerByBusID {
        get { return vAccessoryControllerByBusID; }
    }

    Dictionary<string, GameObject> busObjectCache = new Dictionary<string, GameObject>();
    Dictionary<string, BusTexture> busTextureCache = new Dictionary<string, BusTexture>();

    PlayerTextureCache _texCache;
    BusTexture _currentActiveBusTexture;

    private Coroutine loadBusRoutine = null;
    private PlayerAudio _playerAudio;


	/// <summary>
	/// Needs GameController.Instance to exist already. If garage is not assigned, a child named
	/// "garage" must exist.
	/// </summary>
	public void Awake () {

        EventManager.AddListener<UIEvent.LoadUI>(LoadAllBus);
        EventManager.AddListener<UIEvent.SetPlayerDataUI>(SetUIListener);

        // Persistent objects
		_texCache = GameController.Instance.TextureCache;
        _playerAudio = GameController.Instance.PlayerAudio;

        if (garage == null) {
            garage = this.gameObject.transform.Find ("garage").gameObject;
        }
	}


    void OnDestroy(){
        EventManager.RemoveListener<UIEvent.LoadUI>(LoadAllBus);
        EventManager.RemoveListener<UIEvent.SetPlayerDataUI>(SetUIListener);
    }

    /// <summary>
    /// Player-data updates that carry only the name or only the currency leave the shown bus alone.
    /// </summary>
    void SetUIListener(UIEvent.SetPlayerDataUI e){
        if(!e.NameOnly && !e.CurrencyOnly){
            this.ShowBus(Database.GetBus(GameController.Instance.player.selectedBusID).id, null);
        }
    }

    /// <summary>
    /// Loads the prefab "PreviewBus/&lt;busID&gt;" from Resources. Returns null for an empty ID or
    /// a missing prefab. The instance is named after the ID and starts inactive.
    /// </summary>
    public GameObject LoadBus(string busID) {
        if (busID != string.Empty && Resources.Load("PreviewBus/"+busID) != null) {
            var obj = Instantiate (Resources.Load("PreviewBus/"+busID), this.busPosition.transform, false) as GameObject;
            obj.transform.SetParent (this.busPosition.transform);
            obj.transform.name = busID;
            obj.SetActive (false);
            return obj;
        }

        return null;
    }

	/// <summary>
    /// The method listent to LoadUI event, it loads all bus based on the Database data
    /// </summary>
    /// <param name="e">LoadUI event</param>
	void LoadAllBus (UIEvent.LoadUI e) {

        // Reset cached objects
        foreach (var keyVal in busObjectCache){
            Destroy(keyVal.Value);
        }

        busObjectCache.Clear();

        foreach(var keyVal in busTextureCache){
            Destroy(keyVal.Value);
        }

        busTextureCache.Clear();

        foreach(var keyVal in vAccessoryControllerByBusID){
            Destroy(keyVal.Value);
        }
        vAccessoryControllerByBusID.Clear();

        pinListByBusID.Clear();
        containerIDListDictionaryByBusID.Clear();

        _currentActiveBus = null;
        _currentActiveBusTexture = null;


		// When the database has no buses, every prefab under PreviewBus is loaded and its asset
		// name is used as the bus ID.
		Bus[] buses = Database.GetAllBus();
		if (buses.Length > 0) {
            for (int i = 0; i < buses.Length; ++i) {
                
                var busObj = LoadBus (buses [i].id);
                if (busObj != null)
                {
                    // A bus ID listed twice in the database throws here.
                    busObjectCache.Add(buses[i].id, busObj);
                }
                else
                {
                    continue;
                }

                var btexture = busObj.GetComponentInChildren<BusTexture>();
                if(btexture != null){
                    busTextureCache.Add(buses[i].id, btexture);
                }

                var vAccessoryController = busObj.GetComponentInChildren<VehicleAccessoryController>();
                if(vAccessoryController != null){
                    vAccessoryControllerByBusID.Add(buses[i].id, vAccessoryController);
                }

                StorePins(buses[i].id, busObj);
            }
        }
        else{
            UnityEngine.Object[] resources = Resources.LoadAll ("PreviewBus/");
            for (int i = 0; i < resources.Length; ++i) {
                var busObj = LoadBus (resources[i].name);
                if (busObj != null)
                {
                    busObjectCache.Add(resources[i].name, busObj);
                }
                else
                {
                    continue;
                }

                var btexture = busObj.GetComponentInChildren<BusTexture>();
                if(btexture != null){
                    busTextureCache.Add(resources[i].name, btexture);
                }

                var vAccessoryController = busObj.GetComponentInChildren<VehicleAccessoryController>();
                if(vAccessoryController != null){
                    vAccessoryControllerByBusID.Add(resources[i].name, vAccessoryController);
                }

                StorePins(resources[i].name, busObj);
            }
        }

        
        // Show default bus
        ShowBus (GameController.Instance.player.selectedBusID, null);
	}

	/// <summary>
    /// Shows the bus based on the bus id.
    /// </summary>
    /// <param name="BusID">Bus ID</param>
	public void ShowBus (string BusID, Action onFinish, bool defaultCosmetic = false) {

		// Without busPosition nothing happens, and onFinish is not called either.
		if (busPosition == null) {
			return;
		}

        // A request that arrives while another show is running is dropped. Its onFinish still runs
        // at once, so callers cannot assume the bus has switched.
        if(!isShowingBus){
		    loadBusRoutine = StartCoroutine(IEShowBus(BusID, onFinish, defaultCosmetic));
        }
        else{
            if(onFinish != null){
                onFinish();
            }
        }
	}

    /// <summary>
    /// True only while IEShowBus runs. It keeps two show coroutines from overlapping.
    /// </summary>
    private bool isShowingBus = false;

    /// <summary>
    /// The IEnumerator of showing the bus
    /// </summary>
    /// <param name="BusID">Bus ID</param>
    /// <param name="isDefault">Will the bus be set to default livery.</param>
	private IEnumerator IEShowBus (string BusID, Action onFinish, bool isDefault) {

        // An unknown BusID changes nothing, but onFinish is still called.
        isShowingBus = true;

        if(busObjectCache.ContainsKey(BusID)){

            if (_currentActiveBus != null && _currentActiveBus != busObjectCache[BusID]){
                _currentActiveBus.SetActive (false);
            }

            BusTexture nextBusTexture;
            busTextureCache.TryGetValue(BusID, out nextBusTexture);
            if(_currentActiveBusTexture != null && _currentActiveBusTexture != nextBusTexture){
                // Waits for the old bus's livery to clear before the new bus is recorded as
                // active. A bus without a BusTexture entry records no active texture.
                yield return StartCoroutine(_currentActiveBusTexture.ClearLiveryTexture());
            }

            busInGarage = busObjectCache[BusID];
            busInGarage.SetActive(true);
            _currentActiveBus = busInGarage;
            _currentActiveBusId = BusID;
            _currentActiveBusTexture = nextBusTexture;

            // The default look skips horn loading.
            if (isDefault) {
                SetDefaultLivery (BusID);
                SetDefaultBusAccessories(BusID);
            }
            else{
                SetActiveLivery(BusID);
                SetBusAccessories(BusID);
                LoadPlayerHorn();
            }
        }

        isShowingBus = false;

        if(onFinish != null){
            onFinish();
        }

        yield return null;
	}
		
    /// <summary>
    /// Returns the transform of bus with the given id.
    /// </summary>
    /// <returns>The bus transform.</returns>
    /// <param name="busId">Bus ID.</param>
	private Transform GetBusTransform (string busId) {
		bool found = false;
		int i = 0;
		Transform t = null;
		while (!found) {
			Transform ot = this.busPosition.transform.GetChild (i) as Transform;
			if (ot.name.Equals (busId)) {
				found = true;
				t = ot;
			}

			++i;
		}

		return t;
	}

    /// <summary>
    /// Sets the active user livery.
    /// </summary>
    /// <param name="selectedBusId">Selected bus identifier. It is the currently
    /// shown bus if no parameter is specified.</param>
    public void SetActiveLivery (string selectedBusId = null) {
        
        // A null ID falls back to the player's selected bus. The ID only picks the livery data;
        // the texture always goes to busInGarage.
        if(selectedBusId == null){
            selectedBusId = GameController.Instance.player.selectedBusID;
        }

        if(busInGarage != null) {

            var selectedBus = Database.GetBus (selectedBusId);
            if(selectedBus == null){
                Debug.LogError("No bus data with id:" + GameController.Instance.player.selectedBusID);
                return;
            }
            
            // Get the bus texture component.
            var busTexture = busInGarage.GetComponentInChildren<BusTexture>();
            Texture2D tex = null;

			string texFile = String.Empty;
			BusLiveryModel liveryModel = this.GetBusLiveryModel(selectedBus.id);
			// A custom livery is read from persistentDataPath/livery/<liveryName> and cached under
			// liveryFile. The fallback is the Resources texture "Textures/<defaultLivery>".
			if(liveryModel != null && liveryModel.liveryName != String.Empty && liveryModel.liveryFile != String.Empty) {
				texFile = UnityEngine.Application.persistentDataPath + "/livery/"+liveryModel.liveryName;
				_texCache.LoadTexture(texFile, liveryModel.liveryFile, out tex, PlayerTextureCache.TexSourceType.DISK);
                _texCache.SetCache(liveryModel.liveryFile, tex);
			}

            // set to default texture if does not have any livery
            if(tex == null){
				string defaultTexFile = selectedBus.defaultLivery;
                texFile = "Textures/"+defaultTexFile;
				_texCache.LoadTexture(texFile, texFile, out tex, PlayerTextureCache.TexSourceType.RESOURCE);
                _texCache.SetCache(texFile, tex);
            }

            // The texture is stored both as the live livery and as the bus's default texture, and
            // it is published as the current active texture.
            GameController.Instance.CurrentActiveTexture = tex;
            if(busTexture != null){
                busTexture.SetLiveryTexture(tex);
                busTexture.SetDefaultTexture(tex);
            }
            Debug.Log("active texture:"+tex);
		}
    }

    private Texture2D LoadTextureFromDisk(string filePath){
        Debug.LogError("load texture from disk: "+filePath);
        var helper = new TextureHelper();
        return helper.LoadTextureFromDisk(filePath);
    }

    /// <summary>
    /// Sets the livery of the bus to the default livery of the bus defined in the Database.Bus[].defaultLivery.
    /// </summary>
    /// <param name="busId">Bus ID.</param>
	public void SetDefaultLivery (string busId) {
        SetLivery(busId, string.Empty, string.Empty, true);
	}

    /// <summary>
    /// Sets the livery of the bus according to the given path and file name.
    /// It will sets the default livery if no valid path is given, or the file does not exist.
    /// </summary>
    /// <param name="busId">Bus ID</param>
    /// <param name="liveryPath">Livery path.</param>
    /// <param name="key">The key of livery cache.</param>
    /// <param name="isDefault">Default livery flag.</param>
	public void SetLivery (string busId, string liveryPath, string key, bool isDefault = false) {

        // Unlike SetActiveLivery, this path adds no cache entry and leaves the default texture and
        // CurrentActiveTexture untouched. busId must exist in the Database whenever the fallback
        // runs.
        Texture2D tex = null;

		if(busInGarage != null) {

			var selectedBus = Database.GetBus (busId);

			// Get the bus texture component.
			var busTexture = busInGarage.GetComponentInChildren<BusTexture>();


            // A custom path is only tried when it is non-empty and isDefault is false. key names
            // its cache entry.
            if(liveryPath != string.Empty && !isDefault){
			    var texFile = UnityEngine.Application.persistentDataPath + "/livery/"+liveryPath;
                
			    _texCache.LoadTexture(texFile, key, out tex, PlayerTextureCache.TexSourceType.DISK);
            }
            // set to default texture if does not have any livery
            if(tex == null || isDefault){
				string defaultTexFile = selectedBus.defaultLivery;
                liveryPath = "Textures/"+defaultTexFile;
                _texCache.LoadTexture(liveryPath, liveryPath, out tex, PlayerTextureCache.TexSourceType.RESOURCE);
            }

            if(tex != null && busTexture != null){
                Debug.Log("Apply texture to bus:"+busId);
                busTexture.SetLiveryTexture(tex);
            }
		}
	}

    /// <summary>
    /// Sets the currently active bus texture with the given texture.
    /// </summary>
    /// <param name="tex">Tex.</param>
    public void ApplyTextureToCurentBus(Texture2D tex){
        
        // A bus must have been shown first, because _currentActiveBus is dereferenced here.
        Transform activeBusTr = _currentActiveBus.transform;
        if(activeBusTr != null){
            var busTexture = activeBusTr.GetComponentInChildren<BusTexture>();
            busTexture.SetLiveryTexture(tex);
        }
    }

    /// <summary>
    /// Resets the texture on the current bus back to the original one.
    /// </summary>
    public void ResetTextureOnCurrentBus(){
        Transform activeBusTr = _currentActiveBus.transform;
        if(activeBusTr != null){
            var busTexture = activeBusTr.GetComponentInChildren<BusTexture>();
            if(busTexture != null){
                busTexture.RevertTexture();
            }
        }
    }

    private BusLiveryModel GetBusLiveryModel(string busId) {

        // Returns null when the player has no custom livery settings.
        if (GameController.Instance.player.settings.customLivery != null) {
            return GameController.Instance.player.settings.customLivery.GetLivery (busId);
        }

        return null;
    }


    /// <summary>
    /// Load the player's horn.
    /// </summary>
    public void LoadPlayerHorn (Action onComplete = null) {
        
        // Fills one audio slot per default horn. A saved horn is read from
        // persistentDataPath/horn/<selectedBusID>/<fileName>, otherwise "Sounds/<defaultHorn>" is
        // loaded from Resources. Both use the player's selected bus, not the bus on show.
        // onComplete is handed to every LoadAudio call.
        Database gameDB = GameController.Instance.database;
        string selectedBusId = GameController.Instance.player.selectedBusID;

        for(int i = 0; i < gameDB.defaultHorns.Length; ++i){
            
            string filePath = string.Empty;
            BusHornModel busHornModel = GetBusHorn(i);
            if (busHornModel != null) {
                filePath = UnityEngine.Application.persistentDataPath + "/horn/" + selectedBusId + "/" + busHornModel.fileName;
                _playerAudio.LoadAudio(i, filePath, PlayerAudio.FileSource.DISK, onComplete);
            }
            else{
        		filePath = "Sounds/"+gameDB.defaultHorns[i];
                _playerAudio.LoadAudio(i, filePath, PlayerAudio.FileSource.RESOURCE, onComplete);
            }            
        }
    }

    /// <summary>
    /// Checks if there is any saved horn for the current bus.
    /// </summary>
    /// <returns>The bus horn.</returns>
    private BusHornModel GetBusHorn (int index) {

        // Returns null when the player has no custom horn settings.
        if (GameController.Instance.player.settings.customHorn != null) {
            string selectedBusId = GameController.Instance.player.selectedBusID;
            return GameController.Instance.player.settings.customHorn.GetBusHornModelAt(selectedBusId, index);
        }

        return null;
    }

    /// <summary>
    /// Stores all the pins attached to the object to object attached to this script
    /// </summary>
    public void StorePins(string busID, GameObject busObject) {
        // busID must not already be stored, because Add throws on a duplicate.
        if (busObject == null)
        {
            Debug.LogError("busObject is null");
            return;
        }
        InteractablePin[] interactablePins = busObject.GetComponentsInChildren<InteractablePin>();

        pinListByBusID.Add(busID, interactablePins.ToList());

        // Maps each accessory type to the distinct container IDs that accept it. Example: pins A
        // (types 1,2, container "c1"), B (type 1, "c1") and C (type 1, "c2") give {1: ["c1","c2"],
        // 2: ["c1"]}.
        Dictionary<int, List<string>> cachedContainerIDsByType = new Dictionary<int, List<string>>();

        // Mapping of container IDS to accessory
        for (int i = 0; i < interactablePins.Length; ++i) {
            for (int j = 0; j < interactablePins[i].accessoryTypes.Length; ++j) {
                int type = interactablePins[i].accessoryTypes[j];
                if (interactablePins[i].container != null) {
                    string cID = interactablePins[i].container.ID;
                    List<string> containerIDs;
                    if (cachedContainerIDsByType.TryGetValue(type, out containerIDs)){
                        if (containerIDs.Contains(cID) == false) {
                            containerIDs.Add(cID);
                        }
                    }
                    else {
                        cachedContainerIDsByType.Add(type, new List<string> (){cID});
                    }
                }
                else {
                    // A pin without a container is logged and left out of the map.
                    Debug.LogError(interactablePins[i].name + " is null!", interactablePins[i].gameObject);
                }
            }
        }

        // The indexer replaces an existing entry instead of throwing.
        containerIDListDictionaryByBusID[busID] = cachedContainerIDsByType;
    }

    public void SetBusAccessories(string busID)
    {
        VehicleAccessoryController vehicleAccessoryController;
        // A bus without an accessory controller is silently skipped.
        if(vAccessoryControllerByBusID.TryGetValue(busID, out vehicleAccessoryController))
        {
            vehicleAccessoryController.SetBusAccessories();
        }
    }

    public void SetDefaultBusAccessories(string busID)
    {
        VehicleAccessoryController vehicleAccessoryController;
        if(vAccessoryControllerByBusID.TryGetValue(busID, out vehicleAccessoryController))
        {
            vehicleAccessoryController.SetDefaultBusAccessories();
        }
    }
}
