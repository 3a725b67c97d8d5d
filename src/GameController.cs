/*
 * Keeps one controller alive across scenes; it owns the player's session objects and shared
 * services. Awake makes it the Instance, loads the language table, and wipes the free and career
 * saves when the stored game version differs from the running one. PrepareGamev2 runs once after a
 * scene loads and builds the session: scene controller, time-of-day controller, the bus through
 * SpawnPlayer, a passenger controller in career, and the UI. EndGame snapshots the session into
 * gameMode before loading the menu scene, losing focus mid-game saves it too, and ClearGameResidue
 * destroys what the session made.
 */
using BusSimulator.Core;
using BusSimulator.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using static MapMenu;
using static Menus;
using CodeStage.AntiCheat.ObscuredTypes;
using Fabric.Answers;
using PlayFab.ClientModels;
using BusSimulator.CustomEVP;

public class GameController : MonoBehaviour
{
    public BackendListener backendListener;
    public GreedyManager greedyManager;
    public Database database;

    public int gameVersion;
    public bool firstLoginExecuted;
    [System.NonSerialized]
    public UserAccountInfo userAccountInfo;
    public bool showFullScreenLoading;
    public GameStatus lastGameStatus;
    public Dictionary<string, string> language;
    public Player player;

    private GameState _gameState;
    private PlayerTextureCache _textureCache;
    private Texture2D _currentActiveTexture;
    private PlayerAudio _playerAudio;
    public List<Bus> defaultBusLivery = new List<Bus>();

    public static GameController Instance
    {
        get; set;
    }

    /// <summary>
    /// Assigning the current state again does nothing. A new state's Enter receives the UI
    /// controller and the bus's BUSSIDRigidbodyPause component, or null when no bus exists, as
    /// before SpawnPlayer or after ClearGameResidue.
    /// </summary>
    public GameState GameState
    {
        get { return _gameState; }
        set
        {
            if (_gameState != value)
            {
                _gameState = value;

                if (playerBus != null)
                    _gameState.Enter(uiController, playerBus.GetComponent<BUSSIDRigidbodyPause>());
                else
                    _gameState.Enter(uiController, null);

            }
        }
    }

    /// <summary>
    /// Created on first access, then reused for the controller's lifetime.
    /// </summary>
    public PlayerTextureCache TextureCache
    {
        get
        {
            if (_textureCache == null)
            {
                _textureCache = new PlayerTextureCache();
            }
            return _textureCache;
        }
    }

    public Texture2D CurrentActiveTexture
    {
        get { return _currentActiveTexture; }
        set { _currentActiveTexture = value; }
    }

    public PlayerAudio PlayerAudio
    {
        get
        {
            if (_playerAudio == null)
            {
                _playerAudio = new PlayerAudio();
            }

            return _playerAudio;
        }
    }

    /// <summary>
    /// Reset to false at each offline session start in PrepareGamev2.
    /// </summary>
    public bool isPlayerInCounty { get; set; }

    [HeaderAttribute("Gameplay Prefabs")]
    public GameObject uiControllerPrefab;
    public GameObject todControllerPrefab;

    public GameObject playerBus { get; set; }
    public GameObject playerSpawner { get; set; }
    public PlayerTeleport playerTeleport { get; set; }

    public UIController uiController { get; set; }
    public DayNightController todController { get; set; }

    public bool isCrane { get; set; }
    public List<MapTrack> playerTracks { get; set; }
    public List<string> minimapIDs { get; set; }
    public MenuState menuState { get; set; }
    /// <summary>
    /// Holds one of the GameMode static instances, and code checks the mode by reference against
    /// them.
    /// </summary>
    public GameMode gameMode;
    public RouteSceneController sceneController { get; set; }
    public PassengerController passengerController { get; set; }

    [HeaderAttribute("ITS Settings")]
    public string majorStreamerName;
    Streamer majorStreamer;
    public string[] streamersName;
    Streamer[] streamers;

    [HideInInspector]
    public int mapLoadingCounter;
    int sceneLoadCounter;

    #region Development Function
    public bool checkState;
    public bool checkCareerToken;
    public bool clearData;

    /// <summary>
    /// Inspector toggles: each is cleared as soon as it is seen, so ticking one acts once.
    /// clearData deletes every PlayerPrefs entry, including the stored game version.
    /// </summary>
    void Update()
    {
        if (checkState)
        {
            checkState = false;
            string logS = string.Empty;
            foreach (var state in GameState._olds)
            {
                logS += state.GetType().Name + "-";
            }

            Debug.Log("GameState:" + logS);
        }

        if (checkCareerToken)
        {
            checkCareerToken = false;
            // The reference test makes the cast valid.
            if (gameMode == GameMode.CAREER_MODE)
            {
                Debug.Log(((CareerMode)gameMode).LastPassengerData.careerToken);
            }
        }

        if (clearData)
        {
            clearData = false;
            PlayerPrefs.DeleteAll();
        }
    }

    [HideInInspector]
    public float speedMarkup = 1.3f;
    [HideInInspector]
    public bool testRefresh = true;
    #endregion

    void Awake()
    {
        DG.Tweening.DOTween.Init();

        // Turns off the default logger, so later Debug.Log calls print nothing.
        Debug.logger.logEnabled = false;

        // The first instance survives scene loads; a later copy destroys its own GameObject.
        if (Instance == null)
        {
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        // Keeps the screen from sleeping while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        player = new Player();
        LoadLanguage(Application.systemLanguage);
        database.SetWorldMap();

        // A missing key also counts as a mismatch, so a first run clears the free and career saves
        // before the current version is stored. Multiplayer data is not touched.
        string gameVer = PlayerPrefs.GetString("GameVersion");
        if (gameVer == string.Empty || gameVer == null || gameVer != Application.version)
        {
            Debug.Log("player prefs version is null");

            GameMode.FREE_MODE.ResetState();
            GameMode.CAREER_MODE.ResetState();

            PlayerPrefs.SetString("GameVersion", Application.version);
        }
    }

    /// <summary>
    /// Regaining focus cancels pending notifications. Losing it during ON_GOING or ON_PAUSED
    /// snapshots state and rain and saves them, without the route. The next stamina notification is
    /// scheduled on every focus loss.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            NotificationController.CancelAllNotification();
        }
        else
        {
            if (gameMode != null)
            {
                if (GameState == GameState.ON_GOING || GameState == GameState.ON_PAUSED)
                {
                    if (playerBus != null)
                    {
                        gameMode.SetState(sceneController, playerBus, todController, passengerController);
                        gameMode.SetRain(todController.rainManager.GetComponent<RainGenerator>());
                        gameMode.SaveState();
                    }
                }
            }
            NotificationController.PlantNextStaminaNotification();
        }
    }

    /// <summary>
    /// With destroyInactive true every child is destroyed; otherwise only children active in the
    /// hierarchy are. Destroy takes effect at the end of the frame, so the children still exist
    /// until then.
    /// </summary>
    public void ClearChildren(GameObject obj, bool destroyInactive = true)
    {
        if (obj != null && obj.transform != null)
        {
            foreach (Transform t in obj.transform)
            {
                if (destroyInactive)
                {
                    Destroy(t.gameObject);
                }
                else
                {
                    if (t.gameObject.activeInHierarchy)
                    {
                        Destroy(t.gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Blocks a nested EndGame while one is running. It is cleared at the end, so the next session
    /// can end normally.
    /// </summary>
    bool isEndingGame = false;
    public void EndGame(string menuSceneName)
    {
        if (isEndingGame)
            return;

        isEndingGame = true;

        // SetState and SetRestorePoint read sceneController and playerBus, so they run before
        // gameMode.Exit, whose ClearGameResidue destroys them in free and career mode. Exit also
        // writes the save.
        gameMode.SetState(sceneController, playerBus, todController, passengerController);
        gameMode.SetRestorePoint(sceneController, playerBus, sceneController.restorePoint);
        gameMode.SetRain(todController.rainManager.GetComponent<RainGenerator>());
        sceneController.enabled = false;
        gameMode.Exit();

        // Single mode replaces every loaded scene; this object survives through DontDestroyOnLoad.
        SceneManager.LoadScene(menuSceneName, LoadSceneMode.Single);

        isEndingGame = false;
    }

    /// <summary>
    /// Matches the sceneLoaded signature and removes itself first, so one subscription builds one
    /// session. The loaded scene must have objects tagged SceneStreamer and Spawner.
    /// </summary>
    public void PrepareGamev2(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= PrepareGamev2;

        sceneController = GameObject.FindGameObjectWithTag("SceneStreamer").GetComponent<RouteSceneController>();

        // In a Photon room, the time-of-day controller is also spawned through BOGameObjectHandler
        // and no passenger controller is made. Offline, the bus's TriggerMonitor is enabled and a
        // passenger controller is added only in career.
        if (PhotonNetwork.connected && PhotonNetwork.inRoom)
        {
            todController = Instantiate(todControllerPrefab).GetComponent<DayNightController>();
            BOGameObjectHandler.Instance.SpawnTimeOfDayController();

            SpawnPlayer(true);
        }
        else
        {
            todController = Instantiate(todControllerPrefab).GetComponent<DayNightController>();

            SpawnPlayer();
            isPlayerInCounty = false;
            playerBus.GetComponent<TriggerMonitor>().enabled = true;

            if (gameMode == GameMode.CAREER_MODE)
            {
                GameObject controller = new GameObject("PassengerController");
                passengerController = controller.AddComponent<PassengerController>();


                // Needs the bus, so it comes after SpawnPlayer.
                passengerController.Init(playerBus);
            }
        }

        // The UI and the camera target are set after the bus exists, in both branches. Camera.main
        // must carry BUSSIDVehicleCameraController.
        uiController = Instantiate(uiControllerPrefab).GetComponent<UIController>();
        Camera.main.GetComponent<BUSSIDVehicleCameraController>().target = playerBus.transform;

        CameraFade.Instance.CameraFadeAdd();
        CameraFade.Instance.CameraFadeTo(0f, 0.5f, null, null, null, false);
    }

    /// <summary>
    /// Replaces whatever is under the Spawner object with a bus loaded from Resources at "Bus/"
    /// plus the selected bus ID, placed at the spawner's origin. Both branches end by applying the
    /// current livery texture and raising PlayerLoaded.
    /// </summary>
    public void SpawnPlayer(bool multiplayerMode = false)
    {
        playerSpawner = GameObject.FindWithTag("Spawner");

        if (multiplayerMode)
        {
            ClearChildren(playerSpawner);

            Debug.LogError("busid:" + player.selectedBusID);
            playerBus = Instantiate(Resources.Load("Bus/"+player.selectedBusID)) as GameObject;
            playerBus.transform.SetParent(playerSpawner.transform);
            playerBus.transform.localPosition = Vector3.zero;
            playerBus.transform.localRotation = Quaternion.identity;


            BoxCollider adTrigger = playerBus.GetComponentInChildren<GreedyNativeTrigger>().gameObject.GetComponent<BoxCollider>();
            // The ad trigger gets a square footprint from the configured radius and a height of 3,
            // so a radius of 20 gives a 20×3×20 box.
            adTrigger.size = new Vector3(database.adSetting.greedygame.radius, 3, database.adSetting.greedygame.radius);

            NetworkCar networkCar = null;
            // Links the bus to the NetworkCar registered for the local user's ID, if one exists.
            if (BOGameObjectHandler.Instance.NetworkCarDictionary.TryGetValue(PhotonNetwork.player.UserId, out networkCar))
            {
                networkCar.SetComponents(playerBus);
            }

            playerBus.AddComponent<PlayerNetworkCar>();
            sceneController.OnPlayerLoaded.Invoke();
        }
        else
        {
            ClearChildren(playerSpawner);

            playerBus = Instantiate(Resources.Load("Bus/" + player.selectedBusID)) as GameObject;
            playerBus.transform.SetParent(playerSpawner.transform);
            playerBus.transform.localPosition = Vector3.zero;
            playerBus.transform.localRotation = Quaternion.identity;

            BoxCollider adTrigger = playerBus.GetComponentInChildren<GreedyNativeTrigger>().gameObject.GetComponent<BoxCollider>();
            adTrigger.size = new Vector3(database.adSetting.greedygame.radius, 3, database.adSetting.greedygame.radius);

            sceneController.OnPlayerLoaded.Invoke();
            // Only the offline branch tells the rain manager the player is loaded.
            todController.rainManager.OnPlayerLoaded.Invoke();

            NetworkCar networkCar = playerBus.GetComponent<NetworkCar>();
            PhotonView view = playerBus.GetComponent<PhotonView>();
            // Offline, the prefab's network components are removed. Destroy is deferred, so they
            // remain until the end of the frame.
            GameObject.Destroy(networkCar);
            GameObject.Destroy(view);

            VehicleAccessoryController accessoryController = playerBus.GetComponentInChildren<VehicleAccessoryController>();

            if (accessoryController != null)
            {
                accessoryController.SetBusAccessories();
            }
        }

        // The true argument also finds a BusTexture on an inactive child.
        BusTexture texture = playerBus.GetComponentInChildren<BusTexture>(true);
        texture.SetLiveryTexture(_currentActiveTexture);
        EventManager.TriggerEvent(new GameplayEvent.PlayerLoaded());
    }

    /// <summary>
    /// Lets code without its own MonoBehaviour run coroutines on this object, which persists across
    /// scene loads.
    /// </summary>
    public Coroutine StartChildCoroutine(System.Collections.IEnumerator coroutineMethod)
    {
        return StartCoroutine(coroutineMethod);
    }

    /// <summary>
    /// Unity stops the coroutine only when given the same enumerator instance that was started.
    /// </summary>
    public void StopChildCoroutine(System.Collections.IEnumerator coroutineMethod)
    {
        StopCoroutine(coroutineMethod);
    }

    public void StopChildCoroutine(Coroutine coroutine)
    {
        StopCoroutine(coroutine);
    }

    /// <summary>
    /// Reads lines of the form key=value from Lang/ plus the language name in Resources, falling
    /// back to English when that file is absent. The split is at the first '=', with no trimming,
    /// so "a = b=c" gives the key "a " and the value " b=c". A literal \n in a value becomes a
    /// newline. Lines starting with # or lacking '=' are skipped, and a repeated key keeps its
    /// first value.
    /// </summary>
    public void LoadLanguage(SystemLanguage lang)
    {
        if (language == null)
        {
            language = new Dictionary<string, string>();
        }
        else
        {
            language.Clear();
        }

        TextAsset content = (TextAsset)Resources.Load("Lang/" + lang);

        if (content == null)
        {
            content = (TextAsset)Resources.Load("Lang/" + SystemLanguage.English);
        }

        string text = string.Empty;

        text = content.text;

        string[] lines = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].IndexOf("=") >= 0 && !lines[i].StartsWith("#"))
            {
                string key = lines[i].Substring(0, lines[i].IndexOf("="));
                string val = lines[i].Substring(lines[i].IndexOf("=") + 1, lines[i].Length - lines[i].IndexOf("=") - 1);
                val = val.Replace("\\n", Environment.NewLine);

                if (!language.ContainsKey(key))
                {
                    language.Add(key, val);
                }
                else
                {
                    Debug.LogError("Double key of:" + key);
                }
            }
        }
    }

    /// <summary>
    /// Returns the key itself when it has no entry, so an untranslated key shows as it is. Returns
    /// null only when no table has been loaded.
    /// </summary>
    public string GetLanguage(string key)
    {
        if (language != null)
        {
            if (language.ContainsKey(key))
            {
                return language[key];
            }
            else
            {
                return key;
            }
        }

        return null;
    }

    /// <summary>
    /// Each object is destroyed only if present. The fields are nulled at once because Destroy is
    /// deferred; otherwise checks such as the GameState setter's playerBus != null would still pass
    /// until the frame ends. playerTracks and minimapIDs have to be assigned before this runs.
    /// </summary>
    public void ClearGameResidue()
    {
        if (playerBus != null)
            Destroy(playerBus);
        if (playerSpawner != null)
            Destroy(playerSpawner);
        if (playerTeleport != null)
            Destroy(playerTeleport);
        if (uiController != null)
            Destroy(uiController);
        if (todController != null)
            Destroy(todController);
        if (sceneController != null)
            Destroy(sceneController);
        if (passengerController != null)
            Destroy(passengerController);

        playerBus = null;
        playerSpawner = null;
        playerTeleport = null;
        uiController = null;
        todController = null;
        playerTracks.Clear();
        minimapIDs.Clear();
        sceneController = null;
        passengerController = null;
    }
}
