using System.IO;
using System.Linq;
using BusSimulator.CustomEVP;
using BusSimulator.Modules;
using Host;
using TMPro;
using UnityEngine;
using Xunit;
using static TestScene;

public class WorldTests
{
    /// <summary>
    /// The persistent GameController (its Database holding the scene's lists from data/) on a fresh
    /// data folder, in free mode; with a DayNightSettings asset, also the scene's time-of-day object:
    /// DayNightController with its lightning child and its rain child (BUSSIDRain, RainGenerator,
    /// audio, the Core/Additional/Wave particles), a Sun light and a skybox.
    /// </summary>
    static GameController Game(string name, DayNightSettings settings = null)
    {
        StartEngine(name);
        GameObject controllerObject = new GameObject("GameController");
        controllerObject.SetActive(false);
        GameController gc = controllerObject.AddComponent<GameController>();
        gc.database = controllerObject.AddComponent<Database>();
        JsonUtility.FromJsonOverwrite(File.ReadAllText(MainScene.DataFile("database.json")), gc.database);
        gc.database.accessoryList = StandIn.LoadAsset<VehicleAccessoryList>(File.ReadAllText(MainScene.DataFile("accessories.json")));
        Wire(controllerObject);
        controllerObject.SetActive(true);
        gc.gameMode = GameMode.FREE_MODE;
        if (settings == null) return gc;

        RenderSettings.skybox = new Material((Shader)null);
        new GameObject("Sun").AddComponent<Light>().gameObject.AddComponent<Sun>();
        GameObject tod = new GameObject("TimeOfDayController");
        tod.SetActive(false);
        DayNightController controller = tod.AddComponent<DayNightController>();
        controller.settings = settings;
        GameObject lightning = new GameObject("Lightning");
        lightning.transform.SetParent(tod.transform);
        lightning.AddComponent<AudioSource>();
        controller.lightningManager = lightning.AddComponent<BUSSIDLightning>();
        controller.lightningManager.level = new[] { new Lightning { id = "storm", enabled = true, randomTimeMin = 60, randomTimeMax = 60, groupMaxOccurance = 1, sounds = new[] { Resources.Load<AudioClip>("Sounds/thunder") } } };
        GameObject rain = new GameObject("Rain");
        rain.transform.SetParent(tod.transform);
        rain.AddComponent<AudioSource>();
        controller.rainManager = rain.AddComponent<BUSSIDRain>();
        controller.rainManager.target = tod.transform;
        controller.rainManager.rainCores = new[] { "Core", "Additional", "Wave" }.Select(n =>
        {
            GameObject core = new GameObject(n);
            core.transform.SetParent(rain.transform);
            core.AddComponent<ParticleSystemRenderer>();
            return core.AddComponent<ParticleSystem>();
        }).ToArray();
        foreach (Rain level in new Rain[] { controller.rainManager.rainLight, controller.rainManager.rainMedium, controller.rainManager.rainHeavy })
        {
            level.lightningLevel = new string[0];
            level.transitionSpeed = 0.5f;
            level.sound = Resources.Load<AudioClip>("Sounds/rain");
        }
        controller.rainManager.rainStop.transitionSpeed = 0.5f;
        controller.rainManager.rainHeavy.lightningLevel = new[] { "storm" };
        rain.AddComponent<RainGenerator>();
        gc.todController = controller;
        tod.SetActive(true);
        return gc;
    }

    static Gradient Gradient(Color from, Color to, params float[] alphaTimeValue)
    {
        Gradient gradient = new Gradient();
        GradientAlphaKey[] alpha = alphaTimeValue.Length == 0 ? new[] { new GradientAlphaKey(1f, 0f) }
            : Enumerable.Range(0, alphaTimeValue.Length / 2).Select(i => new GradientAlphaKey(alphaTimeValue[2 * i + 1], alphaTimeValue[2 * i])).ToArray();
        gradient.SetKeys(new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) }, alpha);
        return gradient;
    }

    /// <summary>
    /// Day time settings as the scene's asset holds them: ambient from black (00:00) to white
    /// (24:00), night lights and night sky on before 06:00 and after 19:12.
    /// </summary>
    static DayNightSettings Settings(int dayHour, float timeSpeed)
    {
        DayNightSettings settings = ScriptableObject.CreateInstance<DayNightSettings>();
        settings.initialDayHour = dayHour;
        settings.timeSpeed = timeSpeed;
        float[] night = { 0f, 1f, 0.25f, 1f, 0.3f, 0f, 0.75f, 0f, 0.8f, 1f };
        settings.citySettings = new DayNightSettings.GradientSettings
        {
            ambientColorGradient = Gradient(Color.black, Color.white),
            sunColorGradient = Gradient(new Color(1f, 0.9f, 0.5f), new Color(1f, 0.9f, 0.5f)),
            nightLightsGradient = Gradient(Color.white, Color.white, night),
            fogColorGradient = Gradient(new Color(0.5f, 0.6f, 0.7f), new Color(0.5f, 0.6f, 0.7f)),
            rainFog = new Color(0.4f, 0.4f, 0.4f),
            backgroundNightGradient = Gradient(Color.white, Color.white, night),
        };
        settings.countySettings = settings.citySettings;
        return settings;
    }

    static void AssertColor(Color expected, Color actual)
    {
        Assert.Equal(expected.r, actual.r, 3);
        Assert.Equal(expected.g, actual.g, 3);
        Assert.Equal(expected.b, actual.b, 3);
    }

    /// <summary>
    /// The day clock runs with the frames from the morning hour into the evening: ambient, fog,
    /// sun and sky follow the settings' gradients, and at nightfall the city's emission and the
    /// street lights come on; the HUD clock shows the cycle's hour and minute.
    /// </summary>
    [Fact]
    public void DayTurnsToNightWithTheFramesAndTheStreetLightsComeOn()
    {
        GameController gc = Game(nameof(DayTurnsToNightWithTheFramesAndTheStreetLightsComeOn), Settings(16, 60f));
        DayNightController tod = gc.todController;
        GameObject[] lamps = Enumerable.Range(0, 2).Select(i => new GameObject("Lamp") { tag = TagManager.StreetLight }).ToArray();
        new GameObject("StreetLights").AddComponent<StreetLightController>();
        GameObject clockObject = new GameObject("WorldClock");
        clockObject.SetActive(false);
        WorldClock clock = clockObject.AddComponent<WorldClock>();
        Wire(clockObject);
        TextMeshProUGUI hour = clockObject.transform.Find("hourText").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI minute = clockObject.transform.Find("minuteText").GetComponent<TextMeshProUGUI>();
        clockObject.SetActive(true);
        StandIn.RunFrames(2);
        EventManager.TriggerEvent(new GameplayEvent.SceneLoaded("jakarta"));
        EventManager.TriggerEvent(new GameplayEvent.RouteSceneStartFadeOut());

        float start = tod.currentCycleTime;
        Assert.InRange(start, 16 * 60f, 16 * 60f + 5f);
        Assert.False(tod.IsLightTurnedOn);
        Assert.All(lamps, l => Assert.False(l.activeSelf));
        StandIn.RunSeconds(1f);
        Assert.InRange(tod.currentCycleTime - start, 59f, 61f);
        Assert.False(tod.IsLightTurnedOn);

        Assert.True(StandIn.RunUntil(() => tod.IsLightTurnedOn, 120));
        float delta = tod.fullDayDelta;
        Assert.InRange(delta, 0.75f, 0.76f);
        Assert.Equal(tod.currentCycleTime / 1440f, delta, 4);
        Assert.All(lamps, l => Assert.True(l.activeSelf));
        AssertColor(new Color(delta, delta, delta), RenderSettings.ambientLight);
        AssertColor(new Color(0.5f, 0.6f, 0.7f), RenderSettings.fogColor);
        AssertColor(new Color(1f, 0.9f, 0.5f), Sun.instance.GetComponent<Light>().color);
        float night = (delta - 0.75f) / 0.05f;
        Assert.Equal(night, RenderSettings.skybox.GetFloat("_Blend"), 3);
        Assert.Equal(night, Shader.GetGlobalFloat("_PL_INTENSITY"), 3);
        int minutes = (int)tod.currentCycleTime;    // a day of 1440: one cycle unit a minute
        Assert.Equal((minutes / 60).ToString("D2"), hour.text);
        Assert.Equal((minutes % 60).ToString("D2"), minute.text);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// A resumed trip starts from its saved clock; with the time cycle switched off the lighting
    /// holds that time and the HUD clock hides. Rain pulls fog, sun and sky toward the rain look
    /// over 5 s.
    /// </summary>
    [Fact]
    public void ResumedTripHoldsItsSavedTimeAndRainDarkensTheDay()
    {
        GameController gc = Game(nameof(ResumedTripHoldsItsSavedTimeAndRainDarkensTheDay), Settings(10, 60f));
        gc.player.settings.timeCycle = false;
        gc.gameMode.LastState.worldPosition = new Vector3(5f, 0f, 5f);
        gc.gameMode.LastState.cycleTime = 720f;
        gc.gameMode.LastRoute.trackIndex = 0;
        gc.todController.rainManager.state = BUSSIDRain.State.RainLight;
        GameObject clock = new GameObject("WorldClock");
        clock.AddComponent<WorldClock>();
        Wire(clock);

        StandIn.RunSeconds(6f);

        DayNightController tod = gc.todController;
        Assert.False(clock.activeSelf);
        Assert.Equal(0.5f, tod.fullDayDelta);
        Assert.InRange(tod.currentCycleTime, 1075f, 1085f);
        Assert.False(tod.rainManager.hasStopped);
        AssertColor(new Color(0.5f, 0.5f, 0.5f), RenderSettings.ambientLight);
        AssertColor(new Color(0.4f, 0.4f, 0.4f), RenderSettings.fogColor);
        AssertColor(new Color(0.3f, 0.27f, 0.15f), Sun.instance.GetComponent<Light>().color);
        Assert.Equal(1f, RenderSettings.skybox.GetFloat("_Blend2"));
        Assert.Equal(0f, RenderSettings.skybox.GetFloat("_Blend"));
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// A fresh trip's rain generator waits for its first rain time on the day clock, rains up to
    /// the level it drew (the particles and the rain sound come on after the level's transition),
    /// stops when the duration has passed and schedules the next rain (here past midnight); out of
    /// the driver's view the rain no longer collides with the bus.
    /// </summary>
    [Fact]
    public void RainComesAtItsTimeReachesItsLevelAndStops()
    {
        GameController gc = Game(nameof(RainComesAtItsTimeReachesItsLevelAndStops), Settings(10, 60f));
        BUSSIDRain rain = gc.todController.rainManager;
        RainGenerator generator = rain.GetComponent<RainGenerator>();
        generator.isGenerating = true;
        generator.firstRandomTimeMin = generator.firstRandomTimeMax = 30f;
        generator.durationMin = generator.durationMax = 60f;
        generator.randomTimeMin = generator.randomTimeMax = 800f;
        int drops = 0;
        EventManager.AddListener<GameplayEvent.RainDropped>(e => drops++);

        Assert.True(StandIn.RunUntil(() => rain.state != BUSSIDRain.State.Stop, 120));
        Assert.InRange(gc.todController.currentCycleTime, 628f, 632f);
        Assert.NotEqual(BUSSIDRain.State.Stop, generator.TargetState);
        Assert.True(StandIn.RunUntil(() => rain.state == generator.TargetState, 60));
        StandIn.RunFrames(31);
        Assert.True(drops > 0);
        Assert.False(rain.hasStopped);
        Assert.True(rain.rainCores[0].gameObject.activeSelf);
        AudioSource sound = rain.GetComponent<AudioSource>();
        Assert.True(sound.isPlaying && sound.clip.name == "rain");

        EventManager.TriggerEvent(new GameplayEvent.VehicleCameraChanged(BUSSIDVehicleCameraController.Mode.DriverView));
        Assert.All(rain.rainCores, c => Assert.True(c.trigger.enabled));
        EventManager.TriggerEvent(new GameplayEvent.VehicleCameraChanged(BUSSIDVehicleCameraController.Mode.FollowTop));
        Assert.All(rain.rainCores, c => Assert.False(c.trigger.enabled));

        Assert.True(StandIn.RunUntil(() => rain.state == BUSSIDRain.State.Stop, 60));
        Assert.InRange(gc.todController.currentCycleTime, 685f, 692f);
        Assert.InRange(generator.timeToRain, 45f, 52f);      // past midnight
        StandIn.RunFrames(31);
        Assert.True(rain.hasStopped);
        Assert.False(rain.rainCores[0].gameObject.activeSelf);
        Assert.Equal(0f, sound.volume);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// A trip resumed in a heavy storm keeps its storm (the wave particles come on) and its saved
    /// lightning time: the sky flashes then and the thunder plays; when the rain stops at its
    /// saved stop time, the lightning stops with it.
    /// </summary>
    [Fact]
    public void ResumedStormKeepsItsLightningTimeAndStopsAtItsSavedTime()
    {
        GameController gc = Game(nameof(ResumedStormKeepsItsLightningTimeAndStopsAtItsSavedTime), Settings(10, 60f));
        gc.gameMode.LastState.worldPosition = new Vector3(5f, 0f, 5f);
        gc.gameMode.LastState.cycleTime = 600f;
        gc.gameMode.LastRoute.trackIndex = 0;
        JsonDatabase.RainData saved = gc.gameMode.LastRainData;
        saved.currentState = saved.targetState = BUSSIDRain.State.RainHeavy;
        saved.timeToChange = 680f;
        saved.timeToLightning = 650f;
        saved.isStorm = true;
        BUSSIDRain rain = gc.todController.rainManager;
        RainGenerator generator = rain.GetComponent<RainGenerator>();
        generator.isGenerating = true;
        generator.randomTimeMin = generator.randomTimeMax = 500f;
        BUSSIDLightning lightning = gc.todController.lightningManager;

        StandIn.RunFrames(35);
        Assert.Equal(BUSSIDRain.State.RainHeavy, rain.state);
        Assert.True(rain.rainHeavy.withStorm);
        Assert.True(rain.rainCores[2].gameObject.activeSelf);
        Assert.Equal(650f, lightning.timeToSpawnLightning);

        Assert.True(StandIn.RunUntil(() => RenderSettings.ambientLight == Color.white, 60));
        Assert.InRange(gc.todController.currentCycleTime, 648f, 652f);
        StandIn.RunFrames(5);
        AudioSource thunder = lightning.GetComponent<AudioSource>();
        Assert.True(thunder.isPlaying && thunder.clip.name == "thunder");
        Assert.InRange(lightning.timeToSpawnLightning, 708f, 715f);

        Assert.True(StandIn.RunUntil(() => rain.state == BUSSIDRain.State.Stop, 60));
        Assert.InRange(gc.todController.currentCycleTime, 678f, 682f);
        Assert.False(StandIn.RunUntil(() => lightning.ambientFlash > 0f, 60));
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The multiplayer time-of-day object as BOGameObjectHandler spawns it (view 5, Init at once),
    /// once the local player is in a room with another player; the game is under way.
    /// </summary>
    static BODayNightController MultiplayerClock(bool master)
    {
        PhotonNetwork.ConnectToRegion(CloudRegionCode.eu, "1");
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.connectedAndReady, 60));
        if (master)
        {
            PhotonNetwork.CreateRoom("convoy", new RoomOptions(), null);
        }
        else
        {
            PhotonStandIn.CreateRemoteRoom("convoy", new RoomOptions(), null, "host", "host-id");
            PhotonNetwork.JoinRoom("convoy");
        }
        Assert.True(StandIn.RunUntil(() => PhotonNetwork.inRoom, 60));
        if (master) PhotonStandIn.AddRemotePlayer("guest", "guest-id");
        GameController.Instance.GameState = GameState.ON_GOING;
        GameObject clock = new GameObject("TimeOfDayController_Multiplayer");
        clock.AddComponent<PhotonView>();
        BODayNightController controller = clock.AddComponent<BODayNightController>();
        controller.Init();
        clock.GetComponent<PhotonView>().viewID = 5;
        return controller;
    }

    /// <summary>
    /// On the master the day clock runs at speed 1 on its own copy of the settings (the scene's
    /// asset keeps its speed) and the clock and rain are streamed to the others.
    /// </summary>
    [Fact]
    public void MultiplayerMasterRunsTheClockAtSpeedOneAndStreamsIt()
    {
        DayNightSettings asset = Settings(10, 60f);
        GameController gc = Game(nameof(MultiplayerMasterRunsTheClockAtSpeedOneAndStreamsIt), asset);
        MultiplayerClock(true);

        StandIn.RunSeconds(2f);

        DayNightController tod = gc.todController;
        Assert.Equal(60f, asset.timeSpeed);
        Assert.Equal(1f, tod.settings.timeSpeed);
        Assert.InRange(tod.currentCycleTime, 601f, 603f);
        object[] sent = PhotonStandIn.Written[5];
        Assert.Equal(10, sent.Length);
        Assert.Equal(tod.rainManager.state, sent[4]);
        Assert.Equal(1440f, sent[6]);
        Assert.Equal(24, sent[7]);
        Assert.Equal(1f, sent[8]);
        Assert.InRange((float)sent[9], 600.5f, tod.currentCycleTime);
        Assert.Equal((float)sent[9] / 1440f, (float)sent[0], 4);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// A guest's clock snaps to the master's streamed time and then runs at the streamed speed;
    /// the streamed rain level is entered, and the guest's own generator stops drawing rain.
    /// </summary>
    [Fact]
    public void MultiplayerGuestFollowsTheStreamedClockAndRain()
    {
        GameController gc = Game(nameof(MultiplayerGuestFollowsTheStreamedClockAndRain), Settings(10, 60f));
        MultiplayerClock(false);
        StandIn.RunFrames(2);
        PhotonStandIn.Serialize(PhotonNetwork.masterClient, 5, 0.75f, 2000f, 1200f, 100f, BUSSIDRain.State.RainMedium, 1150f, 1440f, 24, 2f, 1080f);

        StandIn.RunFrames(3);
        DayNightController tod = gc.todController;
        Assert.InRange(tod.currentCycleTime, 1080f, 1081f);
        Assert.Equal(BUSSIDRain.State.RainMedium, tod.rainManager.state);
        Assert.False(tod.rainManager.GetComponent<RainGenerator>().isGenerating);
        StandIn.RunSeconds(1f);
        Assert.True(tod.settings.runTime);
        Assert.Equal(2f, tod.settings.timeSpeed);
        Assert.InRange(tod.currentCycleTime, 1081.5f, 1082.5f);
        Assert.True(tod.IsLightTurnedOn);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// A free-mode route scene in Jakarta (vehicle group "city"): the scene streamer with its
    /// TrafficController and TrafficAutomater, the iTS spawner/unspawner prefabs, traffic car
    /// prefabs named Sedan and CityBus, the main camera, the player's bus with its lane finder,
    /// and the area's iTS manager; the game is under way.
    /// </summary>
    static TrafficController TrafficScene(GameController gc)
    {
        gc.playerTracks = new System.Collections.Generic.List<MapMenu.MapTrack> { new MapMenu.MapTrack("jakarta", "Jakarta", BusSimulator.Core.AreaType.INBETWEEN, false, "", "Terminal Jakarta", 0f, 0f, "city") };
        gc.minimapIDs = new System.Collections.Generic.List<string> { "jakarta" };
        new GameObject("Photon").AddComponent<BOMultiplayerAuth>();
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        GameObject spawner = new GameObject("iTSSpawner"), unspawner = new GameObject("iTSUnspawner");
        spawner.AddComponent<TSTrafficSpawner>().cars = new[] { new TSTrafficSpawner.TSSpawnVehicles() };
        unspawner.AddComponent<TSTrafficUnspawner>();
        gc.playerBus = new GameObject("Bus");
        gc.playerBus.AddComponent<BUSSIDPlayerFinder>().enabled = false;

        GameObject streamer = new GameObject("SceneStreamer") { tag = "SceneStreamer" };
        streamer.SetActive(false);
        RouteSceneController route = streamer.AddComponent<RouteSceneController>();
        route.MinimapCameraUI = new GameObject("MinimapCameraUI").AddComponent<MinimapUI>();
        route.MinimapCameraUI.transform.SetParent(new GameObject("Minimap").transform);
        GameObject trafficObject = new GameObject("Traffic");
        trafficObject.transform.SetParent(streamer.transform);
        TrafficController traffic = trafficObject.AddComponent<TrafficController>();
        traffic.spawnerPrefab = spawner;
        traffic.unspawnerPrefab = unspawner;
        traffic.Vehicles = new[] { new GameObject("Sedan"), new GameObject("CityBus") };
        TrafficAutomater automater = trafficObject.AddComponent<TrafficAutomater>();
        automater.maxFrameRate = 50;
        automater.minFrameRate = 20;
        automater.switchThreshold = 2;
        automater.trafficOnStart = 4;
        automater.trafficIncrement = 2;
        automater.auto = new DensityType { frequency = 0.5f, maxCityTraffic = 10, maxCountyTraffic = 6, totalCars = 20 };
        automater.low = new DensityType { frequency = 0.5f, maxCityTraffic = 3, maxCountyTraffic = 2, totalCars = 6 };
        automater.medium = new DensityType { frequency = 0.5f, maxCityTraffic = 8, maxCountyTraffic = 5, totalCars = 12 };
        automater.high = new DensityType { frequency = 0.5f, maxCityTraffic = 14, maxCountyTraffic = 9, totalCars = 24 };
        gc.sceneController = route;
        streamer.SetActive(true);
        gc.GameState = GameState.ON_GOING;
        new GameObject("iTS Manager") { tag = "iTSManager" }.AddComponent<TSMainManager>();
        return traffic;
    }

    /// <summary>
    /// When the area's iTS manager is loaded, the spawner under the camera gets its cars from the
    /// scene's vehicle group (prefabs by name, frequency from the group; an id without a prefab
    /// leaves its slot empty) at the starting amount; the bus's lane finder and the area's traffic
    /// lights come on; a crane move clears the traffic at its target before it finishes.
    /// </summary>
    [Fact]
    public void LoadedAreaGetsTrafficFromItsVehicleGroupAndTheCraneClearsItsTarget()
    {
        GameController gc = Game(nameof(LoadedAreaGetsTrafficFromItsVehicleGroupAndTheCraneClearsItsTarget));
        gc.player.settings.trafficDensity = 2;
        TrafficController traffic = TrafficScene(gc);
        StandIn.RunFrames(1);

        // The area's scene loads: its lights wake, then its sceneLoaded sets the traffic up before any Start.
        GameObject lights = new GameObject("TrafficLights");
        GameObject signal = new GameObject("Signal");
        signal.transform.SetParent(lights.transform);
        signal.SetActive(false);
        lights.AddComponent<TrafficLightsController>();
        traffic.GetiTSManager();

        TSTrafficSpawner spawner = traffic.Spawner;
        Assert.Same(Camera.main.transform, spawner.transform.parent);
        Assert.True(spawner.initialized);
        Assert.NotNull(spawner.manager);
        Assert.Equal(3, spawner.cars.Length);
        Assert.Equal(new[] { "Sedan", null, "CityBus" }, spawner.cars.Select(c => c == null ? null : c.cars.name));
        Assert.Equal(new[] { 3, 1 }, new[] { spawner.cars[0].frequency, spawner.cars[2].frequency });
        Assert.Equal(4, spawner.amount);
        Assert.Equal(TrafficController.Density.Medium, traffic.density);
        Assert.True(gc.playerBus.GetComponent<BUSSIDPlayerFinder>().enabled);
        Assert.True(signal.activeSelf);

        TSTrafficUnspawner unspawner = Camera.main.GetComponentInChildren<TSTrafficUnspawner>();
        bool craned = false;
        EventManager.TriggerEvent(new GameplayEvent.CranePlayerToPosition(new Vector3(100f, 0f, 50f), () => craned = true));
        Assert.True(craned);
        Assert.Equal(new Vector3(100f, 0f, 50f), unspawner.transform.position);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// On Auto the traffic grows while the frame rate stays high, up to the city cap; choosing a
    /// lower density cuts the amount to its cap at once, a higher one grows it step by step; the cap
    /// follows the zone, city or county, the bus is in.
    /// </summary>
    [Fact]
    public void TrafficAmountFollowsTheFrameRateOnAutoAndTheChosenDensityCap()
    {
        GameController gc = Game(nameof(TrafficAmountFollowsTheFrameRateOnAutoAndTheChosenDensityCap));
        TrafficController traffic = TrafficScene(gc);
        StandIn.RunFrames(1);
        traffic.GetiTSManager();
        TSTrafficSpawner spawner = traffic.Spawner;

        StandIn.RunSeconds(0.9f);
        Assert.Equal(6, spawner.amount);
        StandIn.RunSeconds(3f);
        Assert.Equal(10, spawner.amount);

        traffic.ChangeTrafficDensity((int)TrafficController.Density.Low);
        StandIn.RunSeconds(1f);
        Assert.Equal(3, spawner.amount);

        traffic.ChangeTrafficDensity((int)TrafficController.Density.High);
        StandIn.RunSeconds(1.2f);
        Assert.InRange(spawner.amount, 5, 9);
        StandIn.RunSeconds(3f);
        Assert.Equal(14, spawner.amount);

        // The bus drives on into the county: the amount comes down to the county's cap.
        gc.isPlayerInCounty = true;
        StandIn.RunSeconds(1f);
        Assert.Equal(9, spawner.amount);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>The player's bus with its lane finder, reserve points, vehicle and PlayerSignsController (horn, large horn and engine-audio triggers as children).</summary>
    static PlayerSignsController PlayerSigns(GameController gc, TSMainManager manager, Vector3 position, float yaw)
    {
        GameObject bus = new GameObject("Bus");
        bus.SetActive(false);
        bus.transform.position = position;
        bus.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        bus.AddComponent<BUSSIDPlayerFinder>().manager = manager;
        bus.AddComponent<BUSSIDPlayerReservePoints>();
        bus.AddComponent<EVP.VehicleController>();
        PlayerSignsController signs = bus.AddComponent<PlayerSignsController>();
        signs.PlayerTransform = bus.transform;
        foreach (string field in new[] { "KlaxonTrigger", "KlaxonLargeTrigger", "EngineAudioTrigger" })
        {
            Set(signs, field, Child<PlayerSignTrigger>(bus, field));
        }
        Wire(bus);
        gc.playerBus = bus;
        bus.SetActive(true);
        return signs;
    }

    /// <summary>An iTS traffic car with the game's layer (BUSSIDTrafficAI, BUSSIDTrafficCar) and its collider body, driving at 15 with limits 20/5.</summary>
    static BUSSIDTrafficCar Car(string name, Vector3 position, float yaw, int lane, int rightLane = -1)
    {
        GameObject car = new GameObject(name);
        car.SetActive(false);
        car.transform.position = position;
        car.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        TSSimpleCar simple = car.AddComponent<TSSimpleCar>();
        simple.maxSpeed = 20f;
        simple.maxAcceleration = 5f;
        simple.currentSpeed = 15f;
        TSNavigation navigation = car.AddComponent<TSNavigation>();
        navigation.currentLane = lane;
        navigation.rightLane = rightLane;
        car.AddComponent<TSTrafficAI>();
        car.AddComponent<BUSSIDTrafficAI>();
        BUSSIDTrafficCar traffic = car.AddComponent<BUSSIDTrafficCar>();
        GameObject body = new GameObject("Body");
        body.transform.SetParent(car.transform, false);
        body.AddComponent<AIBody>();
        body.AddComponent<BoxCollider>();
        traffic.DimRayStartPos = new GameObject("DimRayStart").transform;
        traffic.DimRayStartPos.SetParent(car.transform, false);
        car.SetActive(true);
        return traffic;
    }

    /// <summary>
    /// A horn opens the horn zone for a second: a car ahead going the bus's way moves aside and
    /// slows (or changes into its free right lane); an oncoming car stays. Once the bus has
    /// passed, the car comes back and drives at its own limits again.
    /// </summary>
    [Fact]
    public void HornSendsTheCarsAheadAsideUntilTheBusHasPassed()
    {
        GameController gc = Game(nameof(HornSendsTheCarsAheadAsideUntilTheBusHasPassed));
        PlayerSignsController signs = PlayerSigns(gc, null, Vector3.zero, 0f);
        BUSSIDTrafficCar ahead = Car("Ahead", new Vector3(0f, 0f, 10f), 0f, 0);
        BUSSIDTrafficCar withFreeLane = Car("WithFreeLane", new Vector3(3.5f, 0f, 12f), 0f, 0, 1);
        BUSSIDTrafficCar oncoming = Car("Oncoming", new Vector3(-3.5f, 0f, 15f), 180f, 1);
        StandIn.RunFrames(1);

        EventManager.TriggerEvent(new GameplayEvent.PlayTelolet(Resources.Load<AudioClip>("Sounds/telolet")));
        GameObject horn = signs.transform.Find("KlaxonTrigger").gameObject;
        Assert.True(horn.activeSelf);
        foreach (BUSSIDTrafficCar car in new[] { ahead, withFreeLane, oncoming })
        {
            horn.SendMessage("OnTriggerEnter", car.GetComponentInChildren<Collider>());
        }
        StandIn.RunSeconds(4.5f);

        Assert.False(horn.activeSelf);
        TSSimpleCar aheadCar = ahead.GetComponent<TSSimpleCar>();
        Assert.Equal(-4f, ahead.transform.position.x, 3);
        Assert.True(aheadCar.isForcedThrottle);
        Assert.Equal(0.2f, aheadCar.maxSpeed);
        Assert.Equal(1, withFreeLane.itsNavigation.currentLane);
        Assert.Equal(3.5f, withFreeLane.transform.position.x);
        Assert.Equal(new Vector3(-3.5f, 0f, 15f), oncoming.transform.position);

        signs.transform.position = new Vector3(0f, 0f, 40f);
        StandIn.RunSeconds(4.5f);
        Assert.Equal(0f, ahead.transform.position.x, 3);
        Assert.False(aheadCar.isForcedThrottle);
        Assert.Equal(20f, aheadCar.maxSpeed);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// Flashing the lights walks the bus's lane ahead (against the lane's point order, on into the
    /// connector past its end; then in its order) and the oncoming car that reserved a point there
    /// is beamed: it brakes.
    /// </summary>
    [Fact]
    public void FlashingTheLightsBrakesTheOncomingCarOnTheLaneAhead()
    {
        GameController gc = Game(nameof(FlashingTheLightsBrakesTheOncomingCarOnTheLaneAhead));
        TSMainManager manager = new GameObject("iTS Manager").AddComponent<TSMainManager>();
        TSLaneInfo lane = new TSLaneInfo { points = new[] { 0f, 10f, 20f }.Select(z => new TSPoints { point = new Vector3(0f, 0f, z) }).ToArray() };
        lane.connectors = new[] { new TSLaneConnector { points = new[] { new TSPoints { point = new Vector3(0f, 0f, -5f) } }, previousLane = 0, nextLane = 1 } };
        lane.points[0].nearbyPoints.Add(new TSConnectorOtherPoints { lane = 0, connector = 0, pointIndex = 0 });
        manager.lanes = new[] { lane, new TSLaneInfo { points = new[] { new TSPoints { point = new Vector3(0f, 0f, -15f) } } } };
        PlayerSignsController signs = PlayerSigns(gc, manager, new Vector3(0f, 0f, 20f), 180f);
        BUSSIDTrafficCar oncoming = Car("Oncoming", new Vector3(0f, 0f, -5f), 0f, 1);
        lane.connectors[0].points[0].carwhoReserved = oncoming.GetComponent<TSTrafficAI>();
        StandIn.RunFrames(2);

        EventManager.TriggerEvent(new GameplayEvent.GiveDim(true));
        StandIn.RunFrames(10);

        Assert.InRange(oncoming.GetComponent<TSSimpleCar>().currentSpeed, 0f, 14f);

        // Turned round, the walk goes in the lane's point order, past the points under and ahead of the bus.
        BUSSIDTrafficCar ahead = Car("Ahead", new Vector3(0f, 0f, 20f), 180f, 0);
        lane.points[2].carwhoReserved = ahead.GetComponent<TSTrafficAI>();
        signs.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        StandIn.RunFrames(10);
        Assert.InRange(ahead.GetComponent<TSSimpleCar>().currentSpeed, 0f, 14f);
        Assert.Empty(Debug.Exceptions);
    }
}
