using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BusSimulator.Core;
using BusSimulator.CustomEVP;
using BusSimulator.Menu;
using BusSimulator.UI;
using BusSimulator.Vehicle;
using Tapdaq;
using BusSimulator.Modules;
using PlayFab.LocalServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestScene;

public class CareerTests
{
    /// <summary>Starts the engine on the test's own folder, signs in and returns the game controller in the given mode (one of the start's new modes).</summary>
    static GameController SignIn(string name, Func<GameMode> mode)
    {
        GameController gc = Boot(name);
        StandIn.RunFrames(2);
        gc.gameMode = mode();
        return gc;
    }

    /// <summary>A component on a new object, wired as the scene would (under a parent, if given), inactive until activate.</summary>
    static T Make<T>(string name, Transform parent = null, bool activate = true) where T : Component
    {
        T component = Add<T>(name, parent);
        component.gameObject.SetActive(activate);
        return component;
    }

    /// <summary>
    /// What the Gameplay scene and its prefabs hold for a trip jakarta → toll → bandung (or another destination): the
    /// route's scene controller, the loaded area's scene data, the minimap camera, the bus (tag Player, its vehicle
    /// components), the gameplay UI with its menus, and the follow camera on the main camera. The mode is entered and
    /// the gameplay listeners are on, as StartGamev2 leaves them.
    /// </summary>
    static void Gameplay(GameController gc, string destination = "bandung")
    {
        gc.gameMode.Enter();
        gc.backendListener.AddGameplayEventListener();
        gc.playerTracks = new List<MapMenu.MapTrack>
        {
            new MapMenu.MapTrack("jakarta", "Jakarta", AreaType.INBETWEEN, false, "g1", "Pulo Gebang", 0, 0, null),
            new MapMenu.MapTrack("tol-cikampek", "Tol", Database.GetCity("jakarta").neighbors[0].tracks[0].areaType, true, "g2", null, 1, 0, null),
            new MapMenu.MapTrack(destination, "Bandung", AreaType.INBETWEEN, false, "g3", "Leuwipanjang", 2, 0, null),
        };
        gc.minimapIDs = new List<string>();
        Make<BOMultiplayerAuth>("BOMultiplayerAuth");
        Make<MinimapUI>("MinimapCameraUI", new GameObject("Minimap").transform);
        Camera.main.gameObject.AddComponent<BUSSIDVehicleCameraController>();
        Wire(Camera.main.gameObject);
        RouteSceneController route = Make<RouteSceneController>("SceneStreamer", null, false);
        Make<TrafficController>("Traffic", route.transform);
        route.gameObject.SetActive(true);
        gc.sceneController = route;
        RouteSceneData area = Make<RouteSceneData>("SceneData");
        area.tag = TagManager.SceneData;
        Set(route, "_currentSceneData", area);

        GameObject bus = new GameObject("Bus");
        bus.SetActive(false);
        bus.tag = "Player";
        bus.AddComponent<Rigidbody>();
        bus.AddComponent<BUSSIDVehicleStandardInput>();
        MachineController machine = bus.AddComponent<MachineController>();
        machine.meterPerLiter = 2000;
        machine.updateInSeconds = 0.5f;
        BUSSIDVehicleVisualEffects effects = bus.GetComponent<BUSSIDVehicleVisualEffects>();
        MeshRenderer body = new GameObject("Body").AddComponent<MeshRenderer>();
        body.transform.SetParent(bus.transform, false);
        body.materials = new[] { new Material((Shader)null), new Material((Shader)null) };
        effects.bodyRenderer = effects.bodyMeshRenderer = body;
        Fill(effects, bus.transform);
        BUSSIDVehicleAudio audio = bus.GetComponent<BUSSIDVehicleAudio>();
        foreach (object part in new object[] { audio.engine, audio.engineExtras, audio.wheels, audio.impacts, audio.drags, audio.wind, audio.airBrake, audio.turnSignal, audio.reverseSignal, audio.klaxon })
            Fill(part, bus.transform);
        Wire(bus);
        bus.SetActive(true);
        gc.playerBus = bus;
        if (gc.gameMode == GameMode.CAREER_MODE)
        {
            gc.passengerController = new GameObject("PassengerController").AddComponent<PassengerController>();
            gc.passengerController.Init(bus);
        }

        UIController ui = Make<UIController>("UIController", null, false);
        foreach (GameObject menu in new[] { ui.controllerRig, ui.serviceMenu, ui.settingMenu, ui.fuelMenu, ui.completeMenu })
            menu.SetActive(false);
        ui.controllerRig.AddComponent<HUDController>();
        ui.controllerRig.AddComponent<ControlFreak2.InputRig>();
        ui.controllerRig.AddComponent<SteeringController>();
        ui.serviceMenu.AddComponent<ServiceMenuContainer>();
        ui.settingMenu.AddComponent<SettingsMenu>();
        ui.fuelMenu.AddComponent<FuelMenu>();
        foreach (GameObject menu in new[] { ui.controllerRig, ui.serviceMenu, ui.settingMenu, ui.fuelMenu })
            Wire(menu);
        ui.controllerRig.GetComponent<HUDController>().touchZone.AddComponent<RectTransform>();
        Fill(ui.mapOnTop, ui.transform);
        Fill(ui.mapAttached, ui.transform);
        Make<InfoAreaController>("InfoArea", ui.transform);
        ui.controllerRig.SetActive(true);
        ui.gameObject.SetActive(true);
        gc.uiController = ui;
        Camera.main.GetComponent<BUSSIDVehicleCameraController>().target = bus.transform;
        gc.GameState = GameState.ON_GOING;
        StandIn.RunFrames(3);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>Fills a part's empty object, component and material fields, as the prefab's inspector does (objects under owner).</summary>
    static void Fill(object part, Transform owner)
    {
        foreach (FieldInfo field in part.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            Type type = field.FieldType;
            if (field.GetValue(part) as UnityEngine.Object != null) continue;
            if (type == typeof(Material)) field.SetValue(part, new Material((Shader)null));
            else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform))
            {
                GameObject go = new GameObject(field.Name);
                go.transform.SetParent(owner, false);
                field.SetValue(part, type == typeof(GameObject) ? (object)go : go.AddComponent(type));
            }
        }
    }

    /// <summary>Taps the open popup's button whose label starts with the given text.</summary>
    static void Tap(string label)
    {
        Popup popup = ThePopup;
        Assert.True(popup.gameObject.activeSelf, string.Join("\n", Debug.Exceptions));
        Button button = popup.ButtonsParent.GetComponentsInChildren<Button>().First(b => b.gameObject.activeSelf && b.GetComponentInChildren<Text>().text.StartsWith(label));
        button.onClick.Invoke();
        StandIn.RunFrames(2);
    }

    /// <summary>Starts the bus's engine, drives a while, then empties its tank; returns the bus's machine.</summary>
    static MachineController RunTankDry(GameController gc)
    {
        MachineController machine = gc.playerBus.GetComponent<MachineController>();
        machine.SwitchEngine();
        StandIn.RunSeconds(3);

        machine.UpdateFuel(-(float)machine.FuelLevel);
        StandIn.RunFrames(3);
        return machine;
    }

    /// <summary>
    /// What a career stop needs beside the gameplay scene: the passenger prefab under Resources, the bus's collider
    /// and trigger monitor, and the career popups of the gameplay UI (the income popup and the statistics table with
    /// its row prefab; their texts translated with parameters, "{0}" standing for each key).
    /// </summary>
    static CareerInfoMenuContainer CareerStop(GameController gc)
    {
        GameObject passenger = new GameObject("psg_pljr1");
        passenger.SetActive(false);
        passenger.tag = "Passenger";
        passenger.AddComponent<Rigidbody>();
        passenger.AddComponent<Animator>();
        passenger.AddComponent<CapsuleCollider>();
        passenger.AddComponent<PassengerAI>();
        Resources.Register("Passenger/psg_pljr1", passenger);
        passenger.SetActive(true);
        gc.playerBus.AddComponent<BoxCollider>();
        gc.playerBus.AddComponent<TriggerMonitor>();

        CareerInfoMenuContainer popups = Make<CareerInfoMenuContainer>("CareerInfo", gc.uiController.transform);
        GameObject income = Get<GameObject>(popups, "incomeMenu"), complete = Get<GameObject>(popups, "careerCompleteMenu");
        income.SetActive(false);
        complete.SetActive(false);
        foreach (string text in new[] { "infoText", "totalPassengerText", "totalIncomeText", "oldIncomeText", "newIncomeText" })
            Translated(Get<Text>(popups, text), income.transform);
        Get<Transform>(popups, "tableContainer").SetParent(complete.transform, false);
        GameObject row = new GameObject("Row");
        row.SetActive(false);
        CareerInfoListComponent cells = row.AddComponent<CareerInfoListComponent>();
        Wire(row);
        foreach (string text in new[] { "destination", "passengers", "income" })
            Translated(Get<Text>(cells, text), row.transform);
        Resources.Register("Prefabs/CareerInfoRow", row);
        row.SetActive(true);
        Set(popups, "itemPrefab", row);
        return popups;
    }

    static void Translated(Text text, Transform parent)
    {
        text.transform.SetParent(parent, false);
        text.gameObject.AddComponent<MultilanguageText>().languageKey = "{0}";
    }

    /// <summary>
    /// The bus reaches the trip's last city and enters its drop point; each rider who steps off ends its walk-off
    /// animation (its animation event), until the income popup shows.
    /// </summary>
    static GameObject DropOff(GameController gc, CareerInfoMenuContainer popups)
    {
        Set(gc.sceneController, "_activeTrackIndex", gc.playerTracks.Count - 1);
        GameObject drop = new GameObject("DropPoint", typeof(BoxCollider)) { tag = TagManager.DropPoint };
        drop.transform.SetParent(new GameObject("Terminal").transform, false);
        gc.playerBus.SendMessage("OnTriggerEnter", drop.GetComponent<Collider>());
        GameObject income = Get<GameObject>(popups, "incomeMenu");
        Assert.True(StandIn.RunUntil(() =>
        {
            foreach (PassengerAI rider in UnityEngine.Object.FindObjectsOfType<PassengerAI>())
                if (rider.passengerState == PassengerAI.State.OffBoarding) rider.OffBoard();
            return income.activeSelf;
        }, 1200), string.Join("\n", Debug.Exceptions));
        return income;
    }

    static int Stamina(ServerAccount account)
    {
        KeyValuePair<int, DateTime> token;
        return account.TimeTokens.TryGetValue(TimeTokenIds.STAMINA, out token) ? token.Key : PlayFabServer.Data.TimeTokens[TimeTokenIds.STAMINA].Max;
    }

    /// <summary>
    /// A new career run spends one stamina on the server, stores the run's career token and loads the
    /// "Gameplay" scene; with no stamina left the run does not start and the player sees why. Leaving the app
    /// then schedules the "stamina full" notification from the player's token (3 of 5, the next 15-minute point
    /// due in 5 minutes: 20:00).
    /// </summary>
    [Fact]
    public void CareerStartSpendsStaminaKeepsTheTokenAndLoadsGameplay()
    {
        DateTime now = DateTime.UtcNow;
        var token = new KeyValuePair<int, DateTime>(3, now.AddSeconds(-600));
        ServerAccount account = null;
        GameController gc = Boot(nameof(CareerStartSpendsStaminaKeepsTheTokenAndLoadsGameplay), () =>
        {
            PlayFabServer.Now = () => now;
            PlayerPrefs.SetString("CustomDeviceID", "device-1");
            account = PlayFabServer.CreateAccount("device-1");
            account.TimeTokens[TimeTokenIds.STAMINA] = token;
        });
        StandIn.RunFrames(2);
        gc.gameMode = GameMode.CAREER_MODE;
        string loaded = null;
        SceneManager.sceneLoaded += (scene, mode) => loaded = scene.name;
        int started = 0, failed = 0;

        account.TimeTokens[TimeTokenIds.STAMINA] = new KeyValuePair<int, DateTime>(0, now);
        TitleScreenController.Instance.StartCareerMode(false, () => started++, () => failed++);
        StandIn.RunFrames(10);
        Assert.Equal((0, 1), (started, failed));
        Assert.Equal(string.Empty, account.CareerToken);
        Assert.Equal(gc.GetLanguage("popuptitle_narikfailstaminarunout"), ThePopup.MessageText.text);
        Tap(gc.GetLanguage("popup_ok"));

        account.TimeTokens[TimeTokenIds.STAMINA] = token;
        TitleScreenController.Instance.StartCareerMode(false, () => started++, () => failed++);
        Assert.True(StandIn.RunUntil(() => loaded != null, 120));

        Assert.Equal((1, 1), (started, failed));
        Assert.Equal(2, Stamina(account));
        Assert.False(string.IsNullOrEmpty(account.CareerToken));
        Assert.Equal(account.CareerToken, (string)GameMode.CAREER_MODE.LastPassengerData.careerToken);
        Assert.Equal("Gameplay", loaded);
        StandIn.SendToAll("OnApplicationFocus", false);
        Assert.InRange(Agasper.LocalNotification.StandInPending[1].delaySeconds, 20 * 60 - 1, 20 * 60);
    }

    /// <summary>
    /// A side job: the player watches a rewarded video to the end and the day's next reward (title data) is paid on
    /// the server and shown in the player's money; an unready ad offers a retry and pays nothing.
    /// </summary>
    [Fact]
    public void SideJobPaysTheNextRewardAfterTheVideo()
    {
        GameController gc = SignIn(nameof(SideJobPaysTheNextRewardAfterTheVideo), () => GameMode.CAREER_MODE);
        ServerAccount account = PlayFabServer.CurrentPlayer;
        int cash = account.Balance("RP");
        MenusHolder holder = TitleScreenController.Instance.menuHolder;
        SideJobsDialog dialog = Make<SideJobsDialog>("SideJobMenu", holder.transform, false);
        dialog.MenuId = "SideJobMenu";
        dialog.Header = UnityEngine.Object.FindObjectOfType<HeaderMenu>();
        // The scene holds the side-job menu from the start: the holder registers it as its Awake does.
        Populate(holder, dialog);
        holder.Goto("SideJobMenu");
        StandIn.RunFrames(5);
        Assert.True(dialog.gameObject.activeSelf, string.Join("\n", Debug.Exceptions));
        Assert.Equal("5", dialog.CeperanTersediaText.text);
        Assert.Equal("Rp. 5,000", dialog.UpahValueText.text);

        dialog.DoSideJob();
        StandIn.RunFrames(5);
        Assert.Equal("Can't load ad", ThePopup.MessageText.text);
        Tap("Close");
        Assert.Equal(cash, account.Balance("RP"));

        holder.Goto("SideJobMenu");
        StandIn.RunFrames(5);
        AdManager.StandInMakeReady(TDAdType.TDAdTypeRewardedVideo);
        dialog.DoSideJob();
        StandIn.RunFrames(3);
        AdManager.StandInCloseAd(true);
        StandIn.RunFrames(10);
        Assert.Equal(cash + 5000, account.Balance("RP"));
        Assert.Equal(cash + 5000, (int)gc.player.cash);
        Assert.Equal(1, account.SideJobsDone);
        Assert.Equal(gc.GetLanguage("sidejob_rewardprocess_success"), ThePopup.MessageText.text);
    }

    /// <summary>
    /// A paying toll gate on the toll road of data/: the bus stops in the paying lane, the player taps the notice and pays
    /// with money; short of money the server refuses and the notice comes back. Then the toll fee of title data is taken
    /// on the server, the player's money shows the new balance and the bar opens; once the bus has gone through, the bar
    /// closes and the next bus pays again to open it.
    /// </summary>
    [Fact]
    public void TollGateTakesTheFeeAndOpens()
    {
        GameController gc = SignIn(nameof(TollGateTakesTheFeeAndOpens), () => GameMode.CAREER_MODE);
        Gameplay(gc);
        Set(gc.sceneController, "_activeTrackIndex", 1);
        TollGate gate = Make<TollGate>("TollGate", null, false);
        gate.tollGateId = "gate-1";
        gate.isPayingGate = true;
        gate.openRotation = new Vector3(0, 0, 90);
        TollPayingArea lane = Make<TollPayingArea>("PayingArea", gate.transform);
        Set(gate, "payingArea", lane);
        gate.gameObject.SetActive(true);
        StandIn.RunFrames(2);
        ServerAccount account = PlayFabServer.CurrentPlayer;
        int balance = account.Balance("RP");
        Collider busCollider = gc.playerBus.AddComponent<BoxCollider>();
        InfoAreaController info = UnityEngine.Object.FindObjectOfType<InfoAreaController>();
        Button notice = info.GetComponentsInChildren<Button>(true).Single();
        Get<RectTransform>(info, "endPos").position = Vector3.up;

        void StopAndPay(int frames)
        {
            lane.SendMessage("OnTriggerEnter", busCollider);
            gate.SendMessage("OnTriggerStay", busCollider);
            StandIn.RunFrames(2);
            notice.onClick.Invoke();
            StandIn.RunFrames(3);
            Tap(gc.GetLanguage("popup_paymentalt_money"));
            StandIn.RunFrames(frames);
        }

        // The bus rolls into the gate's trigger before its paying lane: once it is in the lane, the notice slides in.
        gate.SendMessage("OnTriggerStay", busCollider);
        lane.SendMessage("OnTriggerEnter", busCollider);
        gate.SendMessage("OnTriggerStay", busCollider);
        StandIn.RunSeconds(0.5f);
        Assert.Equal(Vector3.up, Get<RectTransform>(info, "targetRect").position);

        // Short of money the server refuses: the player is told, and the notice is back to pay with.
        account.SetCurrency("RP", 0);
        StopAndPay(10);
        Assert.Equal(gc.GetLanguage("warning_shop_error_out_money"), ThePopup.MessageText.text);
        Tap(gc.GetLanguage("popup_ok"));
        StandIn.RunSeconds(0.5f);
        Assert.Equal(Vector3.up, Get<RectTransform>(info, "targetRect").position);
        account.SetCurrency("RP", balance);

        // With no video ready the player picks the ad and closes "Can't load ad": the notice is back to pay with.
        notice.onClick.Invoke();
        StandIn.RunFrames(3);
        Tap("\t\t" + gc.GetLanguage("popup_paymentalt_ad"));
        StandIn.RunFrames(3);
        Assert.Equal("Can't load ad", ThePopup.MessageText.text);
        Tap("Close");
        StandIn.RunSeconds(0.5f);
        Assert.Equal(Vector3.up, Get<RectTransform>(info, "targetRect").position);

        for (int bus = 1; bus <= 2; bus++)
        {
            StopAndPay(60);

            Assert.Equal(balance - 15000 * bus, account.Balance("RP"));
            Assert.Equal(balance - 15000 * bus, (int)gc.player.cash);
            Assert.True(Quaternion.Angle(Quaternion.Euler(gate.openRotation), gate.Bar.transform.localRotation) < 0.1f);
            Assert.True(gate.GreenLight.activeSelf);

            // The bus drives on: the bar comes down behind it, ready for the next bus to pay.
            lane.SendMessage("OnTriggerExit", busCollider);
            gate.SendMessage("OnTriggerExit", busCollider);
            StandIn.RunSeconds(3.5f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(gate.closeRotation), gate.Bar.transform.localRotation) < 0.1f);
            Assert.True(gate.RedLight.activeSelf);
        }
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// F5 in a trip: the crane service popup; paying with money takes the CraneService fee on the server and sets the
    /// bus down at the restore point.
    /// </summary>
    [Fact]
    public void CraneServicePaysAndResetsTheBusToTheRestorePoint()
    {
        GameController gc = SignIn(nameof(CraneServicePaysAndResetsTheBusToTheRestorePoint), () => GameMode.CAREER_MODE);
        Gameplay(gc);
        ServerAccount account = PlayFabServer.CurrentPlayer;
        int balance = account.Balance("RP");
        Transform restore = new GameObject("Restore").transform;
        restore.position = new Vector3(40, 0, 12);
        gc.sceneController.restorePoint.Set(restore);
        gc.uiController.serviceMenu.GetComponent<ServiceMenuContainer>().craneToggle.isOn = true;
        gc.playerBus.GetComponent<MachineController>().SwitchEngine();
        StandIn.RunSeconds(3);

        Input.StandInSetKey(KeyCode.F5, true);
        StandIn.RunFrames(1);
        Input.StandInSetKey(KeyCode.F5, false);
        StandIn.RunFrames(2);
        Assert.Equal(gc.GetLanguage("popuptitle_craneservice"), ThePopup.TitleText.text);
        Tap(gc.GetLanguage("popup_paymentalt_money"));
        StandIn.RunFrames(30);

        Assert.Equal(balance - 25000, account.Balance("RP"));
        Assert.Equal(new Vector3(40, 0.1f, 12), gc.playerBus.GetComponent<Rigidbody>().position);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The tank runs dry while driving: the game pauses with the run-out popup; paying with money takes the
    /// ExchangeEmptyFuel fee on the server and from the player's money and refills a third of the tank, on the server too.
    /// </summary>
    [Fact]
    public void EmptyTankIsRefilledForMoney()
    {
        GameController gc = SignIn(nameof(EmptyTankIsRefilledForMoney), () => GameMode.CAREER_MODE);
        Gameplay(gc);
        ServerAccount account = PlayFabServer.CurrentPlayer;
        int balance = account.Balance("RP");
        MachineController machine = RunTankDry(gc);
        Assert.Equal(GameState.ON_PAUSED, gc.GameState);
        Assert.Equal(gc.GetLanguage("popupmessage_fuelrunout"), ThePopup.MessageText.text);
        Tap(gc.GetLanguage("popup_paymentalt_money"));
        StandIn.RunFrames(10);

        Assert.Equal(balance - 20000, account.Balance("RP"));
        Assert.Equal(balance - 20000, (int)gc.player.cash);
        Assert.Equal(machine.capacity / 3, (float)machine.FuelLevel, 1f);
        Assert.Equal((float)machine.FuelLevel, account.Fuel, 1f);
        Assert.Equal(GameState.ON_GOING, gc.GameState);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// A gas station: the bus stops in the zone, the fuel menu opens; paying for 50 L takes the price of title data on
    /// the server and from the player's money, the pump counts up, the tank gets the fuel and the camera comes back.
    /// </summary>
    [Fact]
    public void GasStationSellsFuelAndReturnsTheCamera()
    {
        GameController gc = SignIn(nameof(GasStationSellsFuelAndReturnsTheCamera), () => GameMode.CAREER_MODE);
        Gameplay(gc);
        ServerAccount account = PlayFabServer.CurrentPlayer;
        int balance = account.Balance("RP");
        MachineController machine = gc.playerBus.GetComponent<MachineController>();
        machine.SetFuel(20f);
        GasStation station = Make<GasStation>("GasStation", null, false);
        station.gameObject.AddComponent<AudioSource>();
        station.beginClip = Resources.Load<AudioClip>("Sound/fuel-begin");
        station.updateSpeed = 0.05f;
        station.refillStep = 10f;
        station.waitTime = 0.1f;
        station.zoomPosition.position = new Vector3(5, 2, 5);
        station.gameObject.SetActive(true);
        StandIn.RunSeconds(2);
        Vector3 cameraAt = Camera.main.transform.position;

        station.SendMessage("OnTriggerEnter", gc.playerBus.AddComponent<BoxCollider>());
        // A traffic car leaving the station meanwhile leaves the bus's wait as it is.
        station.SendMessage("OnTriggerExit", new GameObject("Car", typeof(BoxCollider)) { tag = "TrafficCar" }.GetComponent<Collider>());
        StandIn.RunSeconds(1);
        FuelMenu menu = gc.uiController.fuelMenu.GetComponent<FuelMenu>();
        Assert.True(menu.gameObject.activeSelf);
        menu.slider.value = 70;
        menu.OnPay(true);
        // The fuel comes in when the camera's way back from the pump ends: back at its height (the follow camera, on
        // again in that frame, turns it round the bus).
        Assert.True(StandIn.RunUntil(() => machine.FuelLevel > 60f, 1200));
        Assert.Equal(cameraAt.y, Camera.main.transform.position.y, 2);

        Assert.Equal(balance - 5000, account.Balance("RP"));
        Assert.Equal(balance - 5000, (int)gc.player.cash);
        Assert.Equal(70f, (float)machine.FuelLevel, 0.5f);
        Assert.Equal("    50", station.totalFuelText.text);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// A career trip jakarta → bandung, at cikampek: the passenger spawner fills the station the bus entered by; the
    /// bus stops at the pickup point, the door opens after the fade, the riders walk to the door and board (their
    /// getting-on animation ends), and the door closes after the last. At the destination's drop point they step off,
    /// the income popup shows their count and fare, and taking the plain payment has the server pay each rider's fare
    /// from where it boarded (title data) into the player's money; the trip's statistics list the riders and the fare.
    /// </summary>
    [Fact]
    public void PassengersBoardAtThePickupAndTheirFaresArePaidAtTheDropPoint()
    {
        GameController gc = SignIn(nameof(PassengersBoardAtThePickupAndTheirFaresArePaidAtTheDropPoint), () => GameMode.CAREER_MODE);
        ServerAccount account = PlayFabServer.CurrentPlayer;
        account.CareerToken = GameMode.CAREER_MODE.LastPassengerData.careerToken = "run-1";
        int cash = account.Balance("RP");
        Gameplay(gc);
        gc.playerTracks.Insert(2, new MapMenu.MapTrack("cikampek", "Cikampek", AreaType.INBETWEEN, false, "g4", "Cikampek", 0, 0, null));
        Set(gc.sceneController, "_activeTrackIndex", 2);
        CareerInfoMenuContainer popups = CareerStop(gc);
        Make<PassengerSpawnerController>("PassengerSpawnerController");
        PassengerSpawner station = Make<PassengerSpawner>("Station", null, false);
        station.gates = new[] { "S-01" };
        Set(station, "passengerPrefabs", new[] { Resources.Load<GameObject>("Passenger/psg_pljr1") });
        station.transform.position = new Vector3(3, 0, 0);
        station.gameObject.AddComponent<BoxCollider>();
        station.gameObject.SetActive(true);
        gc.sceneController.GateVisited.Add(new Gate { id = "S-01" }, true);
        EventManager.TriggerEvent(new GameplayEvent.SceneLoaded("cikampek"));
        List<PassengerAI> riders = station.passengerList.ToList();
        Assert.InRange(riders.Count, 3, 5);

        MachineController machine = gc.playerBus.GetComponent<MachineController>();
        GameObject pickup = new GameObject("PickupPoint", typeof(BoxCollider)) { tag = TagManager.PickupPoint };
        gc.playerBus.SendMessage("OnTriggerEnter", pickup.GetComponent<Collider>());
        Assert.True(StandIn.RunUntil(() =>
        {
            foreach (PassengerAI rider in riders)
                if (rider.gameObject.activeSelf && rider.passengerState == PassengerAI.State.Boarding) rider.OnBoard();
            return riders.All(rider => !rider.gameObject.activeSelf);
        }, 1800), string.Join("\n", Debug.Exceptions));
        StandIn.RunSeconds(1);
        Assert.Equal(riders.Count, gc.passengerController.passengerOnBus.Count);
        Assert.Same(VehicleState.DOOR_CLOSE, machine.doorStates);
        Assert.True(gc.playerBus.GetComponent<BUSSIDVehicleStandardInput>().enabled);

        GameObject income = DropOff(gc, popups);
        Assert.Equal(riders.Count.ToString(), Get<Text>(popups, "totalPassengerText").text);
        Assert.Equal((riders.Count * 25000).ToString("n0", new System.Globalization.CultureInfo("id-ID")), Get<Text>(popups, "totalIncomeText").text);
        Get<Button>(popups, "rejectButton").onClick.Invoke();
        StandIn.RunFrames(5);

        Assert.Equal(cash + riders.Count * 25000, account.Balance("RP"));
        Assert.Equal(cash + riders.Count * 25000, (int)gc.player.cash);
        Assert.Empty(gc.passengerController.passengerOnBus);
        Assert.True(Get<GameObject>(popups, "careerCompleteMenu").activeSelf);
        Text[] row = Get<Transform>(popups, "tableContainer").GetComponentsInChildren<Text>();
        Assert.Equal(new[] { riders.Count.ToString(), (riders.Count * 25000).ToString("n0", new System.Globalization.CultureInfo("id-ID")) }, row.Skip(1).Take(2).Select(t => t.text));
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The income popup's bonus: the rewarded video plays to the end and the fare is paid times bonusMultiplier. When
    /// the server refuses the payment (the run's career token is no longer the account's), the player sees the error,
    /// nothing is paid and the trip's statistics count no fare; trying again once the token is right pays the bonus.
    /// </summary>
    [Fact]
    public void FareBonusIsPaidAfterTheVideoAndARefusedPaymentCountsNothingUntilItsRetry()
    {
        GameController gc = SignIn(nameof(FareBonusIsPaidAfterTheVideoAndARefusedPaymentCountsNothingUntilItsRetry), () => GameMode.CAREER_MODE);
        ServerAccount account = PlayFabServer.CurrentPlayer;
        GameMode.CAREER_MODE.LastPassengerData.careerToken = "run-1";
        account.CareerToken = "run-2";
        int cash = account.Balance("RP");
        Gameplay(gc, "cikampek");
        CareerInfoMenuContainer popups = CareerStop(gc);
        gc.passengerController.AddPassengers("jakarta", "cikampek", 3);
        GameObject income = DropOff(gc, popups);

        AdManager.StandInMakeReady(TDAdType.TDAdTypeRewardedVideo);
        Get<Button>(popups, "approveButton").onClick.Invoke();
        StandIn.RunFrames(3);
        AdManager.StandInCloseAd(true);
        StandIn.RunFrames(10);
        Assert.False(income.activeSelf);
        Assert.Equal(gc.GetLanguage("popup_payment_error"), ThePopup.MessageText.text);
        Assert.Equal(cash, account.Balance("RP"));
        Assert.Equal(new[] { "0", "0" }, Get<Transform>(popups, "tableContainer").GetComponentsInChildren<Text>().Skip(1).Select(t => t.text));

        account.CareerToken = "run-1";
        Tap(gc.GetLanguage("popup_tryagain"));
        StandIn.RunFrames(5);
        Assert.Equal(cash + 3 * 20000 * 2, account.Balance("RP"));
        Assert.Equal(cash + 3 * 20000 * 2, (int)gc.player.cash);
        Assert.Empty(gc.passengerController.passengerOnBus);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// Free mode, a trip resumed from a save: the bus drives at 10 m/s and parks at a station; the complete menu shows
    /// the station, the whole travel time (the saved part too), the mean of the saved and current average speeds and
    /// the higher top speed, and pauses the game; Continue closes it and the game goes on.
    /// </summary>
    [Fact]
    public void FreeModeCompleteMenuShowsTheTripsStatisticsAndContinues()
    {
        GameController gc = SignIn(nameof(FreeModeCompleteMenuShowsTheTripsStatisticsAndContinues), () => GameMode.FREE_MODE);
        JsonDatabase.GameplayState saved = GameMode.FREE_MODE.LastState;
        saved.worldPosition = new Vector3(5, 0, 5);
        saved.travelDur = 600;
        saved.avgSpeed = 20;
        saved.maxSpeed = 90;
        Gameplay(gc);
        gc.playerBus.AddComponent<BusSpeedAnalyzer>();
        CompleteMenuContainer menu = gc.uiController.completeMenu.AddComponent<CompleteMenuContainer>();
        Wire(menu.gameObject);
        menu.infoText.gameObject.AddComponent<MultilanguageText>().languageKey = "{0}";
        menu.travelDurText.gameObject.AddComponent<MultilanguageText>().languageKey = "{0} min {1} s";
        gc.playerBus.GetComponent<EVP.VehicleController>().speed = 10;
        StandIn.RunSeconds(3.5f);

        TransactionResult result = TransactionResult.Error;
        EventManager.TriggerEvent(new GameplayEvent.ArrivedAtStation(false, r => result = r));
        StandIn.RunFrames(2);
        Assert.Equal(TransactionResult.Success, result);
        Assert.True(menu.gameObject.activeSelf);
        Assert.Equal("Pulo Gebang", menu.infoText.text);
        Assert.StartsWith("10 min ", menu.travelDurText.text);
        Assert.Equal(":  33.4 km/h", menu.avgSpeedText.text);
        Assert.Equal(":  90.0 km/h", menu.maxSpeedText.text);
        Assert.Equal(GameState.ON_PAUSED, gc.GameState);

        menu.continueButton.onClick.Invoke();
        Assert.False(menu.gameObject.activeSelf);
        Assert.Equal(GameState.ON_GOING, gc.GameState);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The ad options in a trip: with the tank run dry the player watches a rewarded video to the end and, after the
    /// notice, a third of the tank is refilled; F5's crane service paid by a rewarded video sets the bus down at the
    /// restore point. Neither takes money on the server.
    /// </summary>
    [Fact]
    public void RewardedVideosRefillAnEmptyTankAndPayForTheCrane()
    {
        GameController gc = SignIn(nameof(RewardedVideosRefillAnEmptyTankAndPayForTheCrane), () => GameMode.CAREER_MODE);
        Gameplay(gc);
        ServerAccount account = PlayFabServer.CurrentPlayer;
        int balance = account.Balance("RP");
        MachineController machine = RunTankDry(gc);
        AdManager.StandInMakeReady(TDAdType.TDAdTypeRewardedVideo);
        Tap(gc.GetLanguage("popup_paymentalt_ad"));
        Assert.NotNull(AdManager.StandInShowing);
        AdManager.StandInCloseAd(true);
        StandIn.RunFrames(3);
        Assert.Equal(gc.GetLanguage("popup_fuel_ad_exchanged"), ThePopup.MessageText.text);
        Tap(gc.GetLanguage("popup_ok"));
        Assert.Equal(machine.capacity / 3, (float)machine.FuelLevel, 1f);
        Assert.Equal(GameState.ON_GOING, gc.GameState);

        Transform restore = new GameObject("Restore").transform;
        restore.position = new Vector3(40, 0, 12);
        gc.sceneController.restorePoint.Set(restore);
        gc.uiController.serviceMenu.GetComponent<ServiceMenuContainer>().craneToggle.isOn = true;
        Input.StandInSetKey(KeyCode.F5, true);
        StandIn.RunFrames(1);
        Input.StandInSetKey(KeyCode.F5, false);
        StandIn.RunFrames(2);
        AdManager.StandInMakeReady(TDAdType.TDAdTypeRewardedVideo);
        Tap("\t\t" + gc.GetLanguage("popup_paymentalt_ad"));
        AdManager.StandInCloseAd(true);
        StandIn.RunFrames(30);

        Assert.Equal(new Vector3(40, 0.1f, 12), gc.playerBus.GetComponent<Rigidbody>().position);
        Assert.Equal(balance, account.Balance("RP"));
        Assert.Equal(balance, (int)gc.player.cash);

        // The tank runs dry again with no video ready: "Can't load ad"; once a video is ready, Retry shows it and refills.
        machine.UpdateFuel(-(float)machine.FuelLevel);
        StandIn.RunSeconds(1);
        Tap(gc.GetLanguage("popup_paymentalt_ad"));
        StandIn.RunFrames(3);
        Assert.Equal("Can't load ad", ThePopup.MessageText.text);
        AdManager.StandInMakeReady(TDAdType.TDAdTypeRewardedVideo);
        Tap("Retry");
        Assert.NotNull(AdManager.StandInShowing);
        AdManager.StandInCloseAd(true);
        StandIn.RunFrames(3);
        Assert.Equal(gc.GetLanguage("popup_fuel_ad_exchanged"), ThePopup.MessageText.text);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The header after the start lights as many of its tokens as the server's stamina (a new player's 5 of 5, full:
    /// 00:00); woken again after a career start has spent one, it lights 4 and counts down to the next point
    /// (15:00), with the device's clock: 5 minutes on 10:00, 15 minutes on all 5 again.
    /// </summary>
    [Fact]
    public void HeaderShowsTheServersStaminaAndCountsDownToTheNextPoint()
    {
        Boot(nameof(HeaderShowsTheServersStaminaAndCountsDownToTheNextPoint));
        HeaderMenu header = TitleScreenController.Instance.menu.GetComponentInChildren<HeaderMenu>();
        TTCountdown panel = Get<TTCountdown>(header, "panelEnergy");
        Image[] tokens = Get<Image[]>(panel, "CurrentValueTokens");
        Text countdown = Get<Text>(panel, "NextTimeText");
        Assert.True(StandIn.RunUntil(() => !string.IsNullOrEmpty(countdown.text), 60));
        Assert.Equal(new byte[] { 255, 255, 255, 255, 255 }, tokens.Select(t => ((Color32)t.color).a));
        Assert.Equal("00:00", countdown.text);

        DateTime now = PlayFabServer.Now();
        PlayFabServer.Now = () => now;
        // A career start's request spends one; back at the main menu the header wakes again (its Awake's ResetData).
        bool spent = false;
        EventManager.TriggerEvent(new BackendEvent.PlayCareer(career => spent = career.success, null));
        Assert.True(StandIn.RunUntil(() => spent, 60));
        header.ResetData();
        Assert.True(StandIn.RunUntil(() => countdown.text == "15:00", 60));
        Assert.Equal(new byte[] { 255, 255, 255, 255, 90 }, tokens.Select(t => ((Color32)t.color).a));
        // The countdown runs on the device's clock from its start: five minutes on.
        Set(panel, "startTime", Get<DateTime>(panel, "startTime").AddMinutes(-5));
        StandIn.RunFrames(1);
        Assert.Equal("10:00", countdown.text);
        Set(panel, "startTime", Get<DateTime>(panel, "startTime").AddMinutes(-10));
        StandIn.RunFrames(1);
        Assert.Equal(("00:00", (byte)255), (countdown.text, ((Color32)tokens[4].color).a));
        Assert.Empty(Debug.Exceptions);
    }
}
