using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BusSimulator.Core;
using BusSimulator.CustomEVP;
using BusSimulator.Menu;
using BusSimulator.Modules;
using BusSimulator.UI;
using BusSimulator.Vehicle;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestScene;
using Object = UnityEngine.Object;

public class RouteTests
{
    /// <summary>
    /// Free mode from the main menu, then the player taps Jakarta and Bandung on the map: the route
    /// runs through Cikampek over the two roads' tracks, the stop list shows each leg's km, and the
    /// Ready tab's detail panel shows the cities and the whole distance.
    /// </summary>
    [Fact]
    public void TappingTwoCitiesDrawsTheShortestRouteWithItsTracksStopsAndMinimaps()
    {
        RouteSelectionMenuV2 route = StartAtRouteMap(nameof(TappingTwoCitiesDrawsTheShortestRouteWithItsTracksStopsAndMinimaps));
        MapMenu map = route.mapMenu;

        Tap(map, "jakarta");
        Assert.Equal(1, route.CurrentTab);
        Tap(map, "jakarta");                       // the source can't be the destination too
        Assert.Null(map.DestinationCity);
        Tap(map, "bandung");
        Assert.Equal(2, route.CurrentTab);

        Assert.Equal(new[] { "jakarta", "jakarta-cikampek-toll", "cikampek", "cikampek-bandung-road", "bandung" }, map.SelectedTrack.Select(t => t.Name));
        Assert.Equal(new[] { "S-01", "jakarta-east", "jakarta-east", "cikampek-south", "cikampek-south" }, map.SelectedTrack.Select(t => t.GateId));
        Assert.Equal(new[] { 70, 0, 80, 0, 0 }, map.SelectedTrack.Select(t => t.Distance));
        Assert.Equal(new[] { "jakarta", "jakarta-cikampek", "jakarta-cikampek", "cikampek-bandung", "cikampek-bandung" }, map.SelectedMinimapList);
        Assert.Equal(4, map.UILineRenderer.transform.childCount);

        var rows = Object.FindObjectsOfType<MapRouteListComponent>().ToList();
        Assert.Equal(2, rows.Count);
        Assert.Equal("Terminal Jakarta (Jakarta)", rows[0].OriginText.text);
        Assert.Equal("Terminal Cikampek (Cikampek)", rows[0].DestinationText.text);
        Assert.Equal("70 km", rows[0].DistanceText.text);
        Assert.Equal("80 km", rows[1].DistanceText.text);

        Assert.True(route.detailPanel.gameObject.activeSelf);
        Assert.Equal("jakarta", route.detailPanel.sourceText.text);
        Assert.Equal("bandung", route.detailPanel.destinationText.text);
        Assert.Equal("cikampek", route.detailPanel.viaText.text);
        Assert.Equal("150 km", route.detailPanel.distanceText.text);

        route.resetButton.onClick.Invoke();
        Assert.Null(map.SourceCity);
        Assert.Equal(0, route.CurrentTab);
        Assert.True(Debug.Exceptions.Count == 0, string.Join("\n", Debug.Exceptions));
    }


    /// <summary>
    /// Ready on the route map (Bandung → Jakarta) starts free mode: the Gameplay scene loads, the
    /// player's bus is spawned with the day/night controller and the HUD, the first area is loaded
    /// beside it with the toll road ahead on its sign post and its minimap following the bus, the
    /// route is saved, and the game runs. Ending the game saves the bus's state and goes back to
    /// the main scene.
    /// </summary>
    [Fact]
    public void ReadyLoadsGameplaySpawnsTheBusInTheFirstAreaAndEndGameSavesAndLeaves()
    {
        GameController gc = StartDriving(nameof(ReadyLoadsGameplaySpawnsTheBusInTheFirstAreaAndEndGameSavesAndLeaves), "bandung", "jakarta");

        Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
        Assert.True(SceneManager.GetSceneByName("bandung").isLoaded);
        Assert.Equal(gc.player.selectedBusID + "(Clone)", gc.playerBus.name);
        Assert.Same(GameObject.FindWithTag("Spawner").transform, gc.playerBus.transform.parent);
        Assert.NotNull(gc.todController);
        Assert.NotNull(gc.uiController);
        Assert.Same(GameState.ON_GOING, gc.GameState);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(gc.uiController.dashboardCanvas.activeSelf);
        JsonDatabase.GameplayRoute saved = JsonUtility.FromJson<JsonDatabase.GameplayRoute>(ObscuredPrefs.GetString("fRoute"));
        Assert.Equal("bandung", saved.sourceCity);
        Assert.Equal("jakarta", saved.destinationCity);
        Assert.Equal(0, saved.trackIndex);
        SignPostSlotsHolder board = Object.FindObjectOfType<SignPostSlotsHolder>();
        Assert.Equal(new[] { "Terminal", "Cikampek", "Bandung-Cikampek" }, board.Slots.Select(slot => slot.Label.text));
        Assert.Equal(270f, board.Slots[0].Arrow.transform.localEulerAngles.z, 3);
        Assert.StartsWith("D ", Object.FindObjectOfType<LicensePlate>().NumberTexts[0].text);

        gc.playerBus.transform.position = new Vector3(3, 0, 40);
        StandIn.RunFrames(1);                     // the minimap's 100 px map spans the area's 512 m around the centre
        Assert.Equal(new Vector2(50.5859375f, 57.8125f), Get<RectTransform>(gc.sceneController.MinimapCameraUI, "_CharacterMarker").anchoredPosition);
        gc.uiController.ExitGame();
        StandIn.RunFrames(2);
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Same(GameState.NOT_STARTED, gc.GameState);
        Assert.Null(gc.playerBus);
        JsonDatabase.GameplayState state = JsonUtility.FromJson<JsonDatabase.GameplayState>(ObscuredPrefs.GetString("fState"));
        Assert.Equal(new Vector3(3, 0, 40), state.worldPosition);
        Assert.True(ObscuredPrefs.HasKey("fFuelSecure"));
        Assert.True(PlayerPrefs.HasKey("fRain"));
        AssertNoRouteFaults();
    }


    /// <summary>
    /// Driving into an area's exit portal unloads it and loads the next track's area, placing the
    /// bus at the entry gate where its offset from the exit maps to (turned round, 15 m in); a
    /// restore point the bus passes becomes the crane's; each area saves the trip's time and average
    /// speed so far; parking at the next city's station completes the stop: the summary shows the
    /// trip's time and average, the station is saved as visited and its portal goes.
    /// </summary>
    [Fact]
    public void ExitPortalLoadsTheNextAreaAtTheMappedGateAndParkingAtAStationCompletesIt()
    {
        GameController gc = StartDriving(nameof(ExitPortalLoadsTheNextAreaAtTheMappedGateAndParkingAtAStationCompletesIt));
        RouteSceneController scene = gc.sceneController;
        gc.playerBus.GetComponent<EVP.VehicleController>().speed = 10;

        DriveThroughExit(gc, new Vector3(2, 0, 195));
        Assert.Equal(1, scene.TrackIndex);
        Assert.False(SceneManager.GetSceneByName("jakarta").isLoaded);
        Assert.True(SceneManager.GetSceneByName("jakarta-cikampek-toll").isLoaded);
        Assert.True(Vector3.Distance(new Vector3(-2, 0, -180), gc.playerBus.transform.position) < 0.01f, gc.playerBus.transform.position.ToString());
        Assert.Equal(180f, gc.playerBus.transform.eulerAngles.y, 3);
        JsonDatabase.GameplayRoute saved = JsonUtility.FromJson<JsonDatabase.GameplayRoute>(ObscuredPrefs.GetString("fRoute"));
        Assert.Equal(1, saved.trackIndex);
        Assert.Equal(new[] { "S-01", "jakarta-east" }, saved.enterGate);

        GameObject restore = new GameObject("RestorePoint", typeof(BoxCollider)) { tag = TagManager.RestorePoint };
        gc.playerBus.transform.position = new Vector3(5, 0, 20);
        gc.playerBus.SendMessage("OnTriggerEnter", restore.GetComponent<Collider>());
        Assert.Equal(new Vector3(5, 0, 20), scene.restorePoint.Get().position);

        DriveThroughExit(gc, new Vector3(0, 0, 190));
        Assert.Equal("cikampek", scene.CurrentScene.Name);
        JsonDatabase.GameplayState state = JsonUtility.FromJson<JsonDatabase.GameplayState>(ObscuredPrefs.GetString("fState"));
        Assert.InRange(state.travelDur, Time.timeSinceLevelLoad - 3f, Time.timeSinceLevelLoad);
        Assert.Equal(46.8f, state.avgSpeed, 1);
        GameObject station = GameObject.FindWithTag(TagManager.DestinationPoint);
        // The bus stops at the station, moves off within the second, drives out and stops elsewhere: no arrival.
        gc.playerBus.GetComponent<EVP.VehicleController>().speed = 0;
        station.SendMessage("OnTriggerEnter", gc.playerBus.GetComponent<Collider>());
        StandIn.RunSeconds(0.5f);
        gc.playerBus.GetComponent<EVP.VehicleController>().speed = 10;
        StandIn.RunSeconds(1);
        station.SendMessage("OnTriggerExit", gc.playerBus.GetComponent<Collider>());
        gc.playerBus.GetComponent<EVP.VehicleController>().speed = 0;
        StandIn.RunSeconds(2);
        Assert.False(gc.uiController.completeMenu.activeSelf);
        gc.playerBus.GetComponent<EVP.VehicleController>().speed = 0;
        station.SendMessage("OnTriggerEnter", gc.playerBus.GetComponent<Collider>());
        Assert.True(StandIn.RunUntil(() => gc.uiController.completeMenu.activeSelf, 90));
        float trip = Mathf.Round(Time.timeSinceLevelLoad), average = gc.playerBus.GetComponent<BusSpeedAnalyzer>().AverageSpeed;
        StandIn.RunSeconds(1.5f);
        Assert.False(station.activeSelf);
        CompleteMenuContainer complete = gc.uiController.completeMenu.GetComponent<CompleteMenuContainer>();
        Assert.Equal($"{(int)trip / 60} min {trip % 60} s", complete.travelDurText.text);
        Assert.Equal(string.Format(":  {0:0.0} km/h", average), complete.avgSpeedText.text);
        saved = JsonUtility.FromJson<JsonDatabase.GameplayRoute>(ObscuredPrefs.GetString("fRoute"));
        Assert.True(saved.IsStationVisited("cikampek"));
        AssertNoRouteFaults();
    }


    /// <summary>
    /// The screenshot key hides the HUD, saves the frame to the gallery and opens the screenshot
    /// menu, which pauses the game; sharing hands the picture to the share sheet, and closing the
    /// menu resumes the game with its HUD.
    /// </summary>
    [Fact]
    public void ScreenshotKeySavesToTheGalleryPausesOnTheScreenshotMenuAndSharesIt()
    {
        GameController gc = StartDriving(nameof(ScreenshotKeySavesToTheGalleryPausesOnTheScreenshotMenuAndSharesIt));
        Input.StandInSetKey(KeyCode.F11, true);
        StandIn.RunFrames(1);
        Input.StandInSetKey(KeyCode.F11, false);
        StandIn.RunSeconds(1.5f);

        string gallery = Path.Combine(Application.persistentDataPath, "Pictures", "BUSSID");
        Assert.Single(Directory.GetFiles(gallery, "Screenshot-*.jpg"));
        ScreenshotMenu menu = gc.uiController.shareScreenshotMenu.GetComponent<ScreenshotMenu>();
        Assert.True(menu.gameObject.activeSelf);
        Assert.Same(GameState.ON_PAUSED, gc.GameState);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(gc.uiController.dashboardCanvas.activeSelf);
        Assert.Same(menu.texture, menu.screenshot.sprite.texture);

        menu.OnShareScreenshot();
        Assert.Same(menu.texture, DeadMosquito.AndroidGoodies.AGShare.StandInShared.Single().image);
        menu.gameObject.SetActive(false);
        Assert.Same(GameState.ON_GOING, gc.GameState);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(gc.uiController.dashboardCanvas.activeSelf);
        AssertNoRouteFaults();
    }

    // ---------------------------------------------------------------- building

    /// <summary>
    /// The bus and day/night prefabs here hold only what the route needs (no renderers, audio or
    /// sky), so their own components log faults; none may come from the route's code.
    /// </summary>
    /// <summary>
    /// In a multiplayer trip a dropped Photon connection reaches the player as the reconnect
    /// popup, and the route scene does not end the trip behind it.
    /// </summary>
    [Fact]
    public void InAMultiplayerTripADroppedConnectionOffersToReconnect()
    {
        GameController gc = Boot(nameof(InAMultiplayerTripADroppedConnectionOffersToReconnect));
        MultiplayerTests.JoinRemoteRoom(MultiplayerTests.BuildMultiplayer());
        var popups = MultiplayerTests.ListenPopups();
        gc.gameMode = GameMode.MULTIPLAYER_MODE;
        gc.playerTracks = new List<MapMenu.MapTrack> { new MapMenu.MapTrack("jakarta", "Jakarta", AreaType.INBETWEEN, false, "S-01", "Terminal", 0, 0, null) };
        gc.minimapIDs = new List<string> { "jakarta" };
        Child<MinimapUI>(new GameObject("Minimap"), "MinimapCameraUI");
        gc.sceneController = Inactive("RouteScene", typeof(RouteSceneController)).GetComponent<RouteSceneController>();
        gc.sceneController.gameObject.SetActive(true);
        gc.GameState = GameState.ON_GOING;
        string scene = SceneManager.GetActiveScene().name;

        PhotonStandIn.DropConnection(DisconnectCause.DisconnectByServerTimeout);
        Assert.True(StandIn.RunUntil(() => !PhotonNetwork.connected, 60));
        StandIn.RunFrames(2);
        Assert.Contains(gc.GetLanguage("popuptitle_multiplayer_reconnect"), popups);
        Assert.NotSame(GameState.NOT_STARTED, gc.GameState);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        AssertNoRouteFaults();
    }

    internal static void AssertNoRouteFaults()
    {
        string[] route = { "Route", "MapMenu", "GameController", "GameMode", "SignPost", "LicensePlate", "TriggerMonitor", "ScreenShooter", "ScreenshotMenu", "UIController.DisplaySummary" };
        var faults = Debug.Exceptions.Where(e => route.Any(r => (e.StackTrace ?? "").Contains(r))).ToList();
        Assert.True(faults.Count == 0, string.Join("\n", faults));
    }

    internal static void Tap(MapMenu map, string city)
    {
        map.citiesLookup[city].GetComponent<Button>().onClick.Invoke();
        StandIn.RunFrames(1);
    }

    /// <summary>
    /// Signs in on the main scene, adds the route selection menu (map, tabs, detail panel, stop
    /// list) as the main scene holds it, and taps Free mode on the main menu.
    /// </summary>
    internal static RouteSelectionMenuV2 StartAtRouteMap(string name, bool freshData = true)
    {
        GameController gc = Boot(name, null, freshData);
        StandIn.RunFrames(2);

        MenusHolder holder = TitleScreenController.Instance.menuHolder;
        GameObject menuObject = Inactive("RouteSelection");
        menuObject.transform.SetParent(holder.transform, false);
        RouteSelectionMenuV2 route = menuObject.AddComponent<RouteSelectionMenuV2>();
        route.MenuId = MenuNames.RouteSelection;
        route.tabButton = new[] { Child<Button>(menuObject, "Source"), Child<Button>(menuObject, "Destination"), Child<Button>(menuObject, "Ready") };
        route.detailPanel = Child<RouteDetailMenu>(menuObject, "Detail");
        route.MultiplayerMenu = Child<MultiplayerLobby>(menuObject, "Lobby");
        route.MultiplayerMenu.gameObject.SetActive(false);
        Set(route.MultiplayerMenu, "routeSelection", route);
        route.goButton = Child<Button>(menuObject, "Go");
        route.goButton.onClick.AddListener(() => route.OnClickReady(false));

        MapMenu map = Child<MapMenu>(menuObject, "Map");
        route.mapMenu = map;
        map.routeMenu = route;
        map.mapContent = new GameObject("MapContent");
        map.mapContent.transform.SetParent(map.transform, false);
        map.PositionHolder = Child<RectTransform>(map.gameObject, "Positions");
        string[] points = { "jakarta", "cikampek", "bandung", "toll-1", "road-1" };
        for (int i = 0; i < points.Length; i++)
        {
            Child<RectTransform>(map.PositionHolder.gameObject, points[i]).localPosition = new Vector3(100 * i, 40 * i, 0);
        }
        GameObject city = Inactive("City", typeof(RectTransform), typeof(Button), typeof(Image), typeof(CityOnMap));
        CityOnMap marker = city.GetComponent<CityOnMap>();
        marker.title = Child<Text>(city, "Title").gameObject;
        marker.title.AddComponent<Outline>();
        marker.image = city.GetComponent<Image>();
        map.cityPrefab = Prefab("Prefabs/CityOnMap", city);
        map.UILineRenderer = Child<UILineRenderer>(map.gameObject, "Line");
        map.UILineRenderer.prefab = Prefab("Prefabs/Line", Inactive("Line", typeof(RectTransform), typeof(Image), typeof(LineFromImage)));
        RouteScrollView stops = Child<RouteScrollView>(map.gameObject, "Stops");
        Set(map, "routeScrollView", stops);
        Set(stops, "RouteListComponentPrefab", Prefab("Prefabs/RouteRow", Inactive("Row", typeof(RectTransform), typeof(MapRouteListComponent))));
        Set(stops, "Viewport", Child<RectTransform>(stops.gameObject, "Viewport"));
        Set(stops, "Content", Child<RectTransform>(stops.gameObject, "Content"));
        WireAll(menuObject);

        Populate(holder, route);

        Get<Button>(TitleScreenController.Instance.GetComponentInChildren<MainMenu>(true), "freeModeButton").onClick.Invoke();
        StandIn.RunFrames(2);
        Assert.Same(GameMode.FREE_MODE, gc.gameMode);
        Assert.True(route.gameObject.activeInHierarchy);
        return route;
    }

    /// <summary>
    /// Picks Jakarta → Bandung (or the given cities, after what atRouteMap does there), registers
    /// what the Gameplay scene and its area scenes hold, taps Go and runs until the first area's
    /// loading is over.
    /// </summary>
    internal static GameController StartDriving(string name, string from = "jakarta", string to = "bandung", Action atRouteMap = null)
    {
        RouteSelectionMenuV2 route = StartAtRouteMap(name);
        atRouteMap?.Invoke();
        Tap(route.mapMenu, from);
        Tap(route.mapMenu, to);
        GameController gc = GameController.Instance;
        RegisterGameplayPrefabs(gc);
        SceneManager.sceneLoaded += BuildScene;
        route.goButton.onClick.Invoke();
        Assert.True(StandIn.RunUntil(() => gc.GameState == GameState.ON_GOING && !gc.sceneController.IsLoading, 1200), string.Join("\n", Debug.Exceptions));
        StandIn.RunSeconds(1.5f);
        return gc;
    }

    /// <summary>Puts the bus at the area's exit portal and sends it the bus's collider, as physics would.</summary>
    static void DriveThroughExit(GameController gc, Vector3 position)
    {
        int next = gc.sceneController.TrackIndex + 1;
        gc.playerBus.transform.position = position;
        gc.sceneController.CurrentSceneData.GetGate("exit").portal.SendMessage("OnTriggerEnter", gc.playerBus.GetComponent<Collider>());
        Assert.True(StandIn.RunUntil(() => gc.sceneController.TrackIndex == next && !gc.sceneController.IsLoading, 1200));
        StandIn.RunSeconds(1.5f);
    }

    /// <summary>The prefabs the scene's GameController names and the bus under Resources.</summary>
    internal static void RegisterGameplayPrefabs(GameController gc)
    {
        GameObject bus = Inactive(gc.player.selectedBusID, typeof(Rigidbody), typeof(BoxCollider), typeof(MachineController), typeof(BUSSIDVehicleStandardInput), typeof(TriggerMonitor), typeof(BusSpeedAnalyzer), typeof(BUSSIDPlayerReservePoints));
        bus.tag = TagManager.Player;
        bus.GetComponent<TriggerMonitor>().enabled = false;
        Child<BoxCollider>(bus, "AdTrigger").gameObject.AddComponent<GreedyNativeTrigger>();
        Child<BusTexture>(bus, "Body");
        Prefab("Bus/" + gc.player.selectedBusID, bus);

        GameObject tod = Inactive("TOD", typeof(DayNightController));
        DayNightController dayNight = tod.GetComponent<DayNightController>();
        dayNight.settings = ScriptableObject.CreateInstance<DayNightSettings>();
        dayNight.rainManager = Child<BUSSIDRain>(tod, "Rain");
        dayNight.rainManager.gameObject.AddComponent<RainGenerator>();
        dayNight.lightningManager = Child<BUSSIDLightning>(tod, "Lightning");
        gc.todControllerPrefab = Prefab("Prefabs/TimeOfDay", tod);

        GameObject ui = Inactive("UI", typeof(UIController), typeof(AudioSource));
        UIController controller = ui.GetComponent<UIController>();
        HUDController hud = Child<HUDController>(ui, "ControllerRig");
        hud.shutterSound = Resources.Load<AudioClip>("Sounds/Shutter");
        controller.controllerRig = hud.gameObject;
        controller.controllerRig.AddComponent<ControlFreak2.InputRig>();
        controller.controllerRig.AddComponent<SteeringController>();
        controller.serviceMenu = Child<ServiceMenuContainer>(ui, "Service").gameObject;
        controller.settingMenu = Child<SettingsMenu>(ui, "Settings").gameObject;
        controller.settingMenu.SetActive(false);
        controller.shareScreenshotMenu = Child<ScreenshotMenu>(ui, "Screenshot").gameObject;
        controller.shareScreenshotMenu.SetActive(false);
        controller.completeMenu = Child<CompleteMenuContainer>(ui, "Complete").gameObject;
        controller.completeMenu.SetActive(false);
        gc.uiControllerPrefab = Prefab("Prefabs/UIController", ui);
        CompleteMenuContainer complete = controller.completeMenu.GetComponent<CompleteMenuContainer>();
        complete.infoText.gameObject.AddComponent<MultilanguageText>().languageKey = "{0}";
        complete.travelDurText.gameObject.AddComponent<MultilanguageText>().languageKey = "{0} min {1} s";
    }

    /// <summary>
    /// What each scene holds, created as it loads: the Gameplay scene's camera, spawner, minimap,
    /// loading overlay and route scene controller; each area's gates (S-01 in cities, the gate
    /// the route enters by, and an exit ahead), a sign post and a parked car's plate.
    /// </summary>
    internal static void BuildScene(Scene scene, LoadSceneMode mode)
    {
        Scene active = SceneManager.GetActiveScene();
        SceneManager.SetActiveScene(scene);
        if (scene.name == "Gameplay")
        {
            GameObject camera = Inactive("Main Camera", typeof(Camera), typeof(BUSSIDVehicleCameraController));
            camera.tag = "MainCamera";
            new GameObject("Spawner").tag = TagManager.Spawner;
            new GameObject("Multiplayer", typeof(BOMultiplayerAuth));
            GameObject streamer = Inactive("RouteScene", typeof(RouteSceneController));
            streamer.tag = TagManager.Streamer;
            RouteSceneController controller = streamer.GetComponent<RouteSceneController>();
            controller.MinimapCameraUI = Child<MinimapUI>(streamer, "MinimapCameraUI");
            controller.loadingListener = Child<LoadingListener>(streamer, "Loading");
            controller.loadingListener.ProgressBarSpeedMin = 20;
            controller.loadingListener.ProgressBarSpeedMax = 30;
            controller.licensePlateSetter = Child<LicensePlateSetter>(streamer, "Plates");
            controller.licensePlateSetter.currentCityPercentage = 1;
            controller.licensePlateSetter.prevCityPercentage = controller.licensePlateSetter.nextCityPercentage = controller.licensePlateSetter.randomCityPercentage = 0;
            controller.licensePlateSetter.nearestCityPercentage = 1;
            controller.licensePlateSetter.otherCityPercentage = 0;
            controller.sceneObjectsToLoad = new RouteSceneController.SceneObjectModel[0];
            WireAll(camera);
            WireAll(streamer);
            camera.SetActive(true);
            streamer.SetActive(true);
        }
        else if (Database.GetCity(scene.name) != null || scene.name.EndsWith("-toll") || scene.name.EndsWith("-road"))
        {
            MapMenu.MapTrack track = GameController.Instance.playerTracks.First(t => t.Name == scene.name);
            GameObject area = Inactive("SceneData", typeof(RouteSceneData));
            area.tag = TagManager.SceneData;
            RouteSceneData data = area.GetComponent<RouteSceneData>();
            var gates = new List<Gate>();
            if (!track.IsInBetween) gates.Add(Portal(area, "S-01", Vector3.zero, true));
            if (track.GateId != "S-01") gates.Add(Portal(area, track.GateId, new Vector3(0, 0, -200), false));
            gates.Add(Portal(area, "exit", new Vector3(0, 0, 200), false));
            data.gates = gates.ToArray();
            data.multiplayerSpawnPos = new[] { Child(area, "MultiplayerSpawn").transform };

            SignPostController sign = Child<SignPostController>(area, "SignPost");
            SignPostSlotsHolder board = Child<SignPostSlotsHolder>(sign.gameObject, "Board");
            for (int i = 0; i < 3; i++)
            {
                board.Slots.Add(new SignPostSlotsHolder.SignSlot { Label = Child<TextMeshProUGUI>(board.gameObject, "Label" + i), IconSlot = Child<Image>(board.gameObject, "Icon" + i), Arrow = new GameObject("Arrow" + i) });
            }
            sign.signBoards.Add(board);
            sign.signPortalData.Add(new SignPostController.SignPortalModel { portalFrom = "S-01", signRules = new List<SignPostController.SignSlotModel>
            {
                new SignPostController.SignSlotModel { Priority = 2, Type = SignPostController.SignType.NEXT_CITY, Direction = SignPostController.SignDirection.RIGHT },
                new SignPostController.SignSlotModel { Priority = 1, Type = SignPostController.SignType.CURRENT_STATION, Direction = SignPostController.SignDirection.FORWARD },
                new SignPostController.SignSlotModel { Priority = 3, Type = SignPostController.SignType.NEXT_TOLL, Direction = SignPostController.SignDirection.LEFT },
            } });
            if (!track.IsInBetween)
            {
                Child<RouteScenePortal>(area, "Station").tag = TagManager.DestinationPoint;
            }
            Child<TextMeshPro>(area, "Plate").gameObject.AddComponent<LicensePlate>().NumberTexts = new[] { area.transform.Find("Plate").GetComponent<TextMeshPro>() };
            WireAll(area);
            area.SetActive(true);
        }
        SceneManager.SetActiveScene(active);
    }

    static Gate Portal(GameObject area, string id, Vector3 position, bool entry)
    {
        BoxCollider portal = Child<BoxCollider>(area, id);
        portal.transform.position = position;
        return new Gate { id = id, portal = portal.gameObject, roadWidth = 10, isEntry = entry };
    }

    /// <summary>An object standing where a prefab stands: out of the scene, its copies live.</summary>
    static GameObject Prefab(string path, GameObject go)
    {
        go.SetActive(false);
        WireAll(go);
        Resources.Register(path, go);
        go.SetActive(true);
        return go;
    }

    static GameObject Inactive(string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }
}
