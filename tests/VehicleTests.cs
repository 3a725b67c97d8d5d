using System.IO;
using System.Reflection;
using BusSimulator.CustomEVP;
using BusSimulator.Modules;
using BusSimulator.UI;
using BusSimulator.Vehicle;
using ControlFreak2;
using ControlFreak2.Internal;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class VehicleTests
{
    /// <summary>What the gameplay scene holds once GameController.PrepareGamev2 has run.</summary>
    sealed class Gameplay
    {
        public GameController gc;
        public GameObject bus;
        public MachineController machine;
        public BUSSIDVehicleVisualEffects fx;
        public BUSSIDVehicleAudio audio;
        public UIController ui;
        public HUDController hud;
        public BUSSIDVehicleCameraController camera;
    }

    /// <summary>
    /// Builds the gameplay scene in free mode: GameController, main camera, the player's bus (as its
    /// prefab holds it) and the UIController prefab with its controller rig and dashboard; then
    /// runs the first frames with the game on going.
    /// </summary>
    static Gameplay Build(string name)
    {
        string dataPath = Path.Combine(Path.GetTempPath(), "bus-tests", name);
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        MainScene.Setup(dataPath);
        var g = new Gameplay();

        GameObject controller = new GameObject("GameController");
        controller.SetActive(false);
        g.gc = controller.AddComponent<GameController>();
        g.gc.database = controller.AddComponent<Database>();
        JsonUtility.FromJsonOverwrite(File.ReadAllText(MainScene.DataFile("database.json")), g.gc.database);
        g.gc.database.accessoryList = StandIn.LoadAsset<VehicleAccessoryList>(File.ReadAllText(MainScene.DataFile("accessories.json")));
        Wire(controller);
        g.gc.gameMode = GameMode.FREE_MODE;
        controller.SetActive(true);
        g.gc.player.selectedBusID = g.gc.database.buses[0].id;

        // The route scene's streamer with its traffic (its Awake, which finds the traffic, is the route's job).
        GameObject route = new GameObject("SceneStreamer");
        route.SetActive(false);
        g.gc.sceneController = route.AddComponent<RouteSceneController>();
        GameObject traffic = new GameObject("Traffic");
        traffic.transform.SetParent(route.transform, false);
        typeof(RouteSceneController).GetField("_trafficController", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(g.gc.sceneController, traffic.AddComponent<TrafficController>());

        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        g.camera = cam.AddComponent<BUSSIDVehicleCameraController>();

        // The bus prefab.
        g.bus = new GameObject("Bus");
        g.bus.SetActive(false);
        g.bus.AddComponent<BUSSIDVehicleStandardInput>();
        g.machine = g.bus.AddComponent<MachineController>();
        g.machine.meterPerLiter = 2000f;
        g.machine.updateInSeconds = 0.5f;
        Wire(g.bus);
        g.fx = g.bus.GetComponent<BUSSIDVehicleVisualEffects>();
        g.fx.bodyRenderer.sharedMaterials = new[] { new Material((Shader)null) };
        g.fx.bodyMeshRenderer.sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
        g.fx.rightRearviewMatIndex = 1;
        g.fx.leftRearviewEnabledMat = new Material((Shader)null) { name = "leftOn" };
        g.fx.leftRearviewDisabledMat = new Material((Shader)null) { name = "leftOff" };
        g.fx.rightRearviewEnabledMat = new Material((Shader)null) { name = "rightOn" };
        g.fx.rightRearviewDisabledMat = new Material((Shader)null) { name = "rightOff" };
        g.fx.rainDropMaterial = new Material((Shader)null);
        g.fx.rainClearMaterial = new Material((Shader)null);
        g.fx.lTurnCurve = g.fx.rTurnCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        g.fx.lLocalRotationEnd = g.fx.rLocalRotationEnd = new Vector3(0f, 0f, 90f);
        g.audio = g.bus.GetComponent<BUSSIDVehicleAudio>();
        g.audio.engine.audioSource = Child<AudioSource>(g.bus, "Engine");
        g.audio.engineExtras.transmissionAudioSource = Child<AudioSource>(g.bus, "Transmission");
        g.audio.reverseSignal.reverseSignalAudioSource = Child<AudioSource>(g.bus, "Reverse");
        g.audio.turnSignal.turnSignalAudioSource = Child<AudioSource>(g.bus, "Signal");
        g.audio.klaxon.klaxonAudioSource = Child<AudioSource>(g.bus, "Klaxon");
        g.audio.wind.windAudioSource = Child<AudioSource>(g.bus, "Wind");
        g.audio.klaxon.standardKlaxonAudio = Resources.Load<AudioClip>("Sounds/klaxon");
        EVP.VehicleController vehicle = g.bus.GetComponent<EVP.VehicleController>();
        vehicle.wheels = new EVP.Wheel[4];
        for (int i = 0; i < 4; i++) vehicle.wheels[i] = new EVP.Wheel { wheelCollider = Child<WheelCollider>(g.bus, "Wheel" + i), drive = i >= 2 };
        g.gc.playerBus = g.bus;

        // The UIController prefab: controller rig (touch HUD), menus, dashboard with both minimap placements.
        GameObject uiObject = new GameObject("UIController");
        uiObject.SetActive(false);
        g.ui = uiObject.AddComponent<UIController>();
        Wire(uiObject);
        g.ui.controllerRig.AddComponent<InputRig>();
        g.hud = g.ui.controllerRig.AddComponent<HUDController>();
        g.ui.controllerRig.AddComponent<SteeringController>();
        Wire(g.ui.controllerRig);
        g.hud.cameraButtons = Buttons(g.hud.gameObject, 4);
        g.hud.headlampButtons = Buttons(g.hud.gameObject, 3);
        g.hud.starterButtons = Buttons(g.hud.gameObject, 2);
        g.hud.doorButtons = Buttons(g.hud.gameObject, 2);
        g.hud.wiperButtons = Buttons(g.hud.gameObject, 3);
        g.hud.strobeButtons = Buttons(g.hud.gameObject, 2);
        g.ui.settingMenu.SetActive(false);
        g.ui.settingMenu.AddComponent<SettingsMenu>();
        g.ui.serviceMenu.SetActive(false);
        g.ui.serviceMenu.AddComponent<ServiceMenuContainer>();
        foreach (MinimapPlacement placement in new MinimapPlacement[] { g.ui.mapOnTop, g.ui.mapAttached })
        {
            placement.panelInfoObject = new GameObject("PanelInfo");
            placement.panelInfoObject.transform.SetParent(g.ui.dashboardCanvas.transform, false);
            placement.minimapObject = Child<MinimapUI>(placement.panelInfoObject, "Minimap").gameObject;
            placement.passengerText = Child<Text>(placement.panelInfoObject, "Passenger");
            placement.cashText = Child<Text>(placement.panelInfoObject, "Cash");
            placement.speedText = Child<Text>(placement.panelInfoObject, "Speed");
            placement.fuelText = Child<Text>(placement.panelInfoObject, "Fuel");
            placement.hideButton = Child<Button>(placement.panelInfoObject, "Hide");
            placement.showButton = Child<Button>(placement.panelInfoObject, "Show");
        }
        g.gc.uiController = g.ui;

        g.bus.SetActive(true);
        uiObject.SetActive(true);
        g.camera.target = g.bus.transform;
        g.gc.GameState = GameState.ON_GOING;
        StandIn.RunFrames(2);
        return g;
    }

    /// <summary>Gives every empty engine or UI reference of the object's game components an object of its own, as the prefab's inspector does.</summary>
    static void Wire(GameObject owner)
    {
        typeof(MainScene).GetMethod("WireEngineFields", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { owner });
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    static GameObject[] Buttons(GameObject parent, int count)
    {
        var buttons = new GameObject[count];
        for (int i = 0; i < count; i++) buttons[i] = Child<Transform>(parent, "Button" + i).gameObject;
        return buttons;
    }

    /// <summary>The player presses and releases a key (each seen by the scripts in the next frame).</summary>
    static void Press(KeyCode key, int framesAfter = 1)
    {
        Input.StandInSetKey(key, true);
        StandIn.RunFrames(1);
        Input.StandInSetKey(key, false);
        StandIn.RunFrames(framesAfter);
    }

    static int Shown(GameObject[] buttons) => System.Array.FindIndex(buttons, b => b.activeSelf);

    /// <summary>
    /// The player's keys drive the bus's states, and each change reaches the touch HUD
    /// (GameplayEvent.HUDChanged → UIController.SyncHUD): engine, signals, headlamp, strobes,
    /// door, wipers and gear.
    /// </summary>
    [Fact]
    public void KeysDriveTheBusStatesAndTheHUDFollows()
    {
        Gameplay g = Build(nameof(KeysDriveTheBusStatesAndTheHUDFollows));
        MachineController m = g.machine;
        Assert.Equal(VehicleState.ENGINE_OFF, m.engineState);
        Assert.Equal(0, Shown(g.hud.starterButtons));

        Press(KeyCode.Alpha1);      // signals need the engine on
        Assert.Equal(VehicleState.SIGNAL_OFF, m.signalStates);

        Press(KeyCode.O);
        Assert.Equal(VehicleState.ENGINE_ON, m.engineState);
        Assert.Equal(1, Shown(g.hud.starterButtons));
        StandIn.RunSeconds(3f);     // the start sequence: physics resumes, fuel drains
        Assert.False(g.bus.GetComponent<BUSSIDRigidbodyPause>().pause);

        Press(KeyCode.Alpha1);
        Assert.Equal(VehicleState.SIGNAL_LEFT, m.signalStates);
        Assert.Equal(Color.green, g.hud.signalLeftAnimator.spriteNeutral.color);
        Press(KeyCode.Alpha1);      // the same key cancels
        Assert.Equal(VehicleState.SIGNAL_OFF, m.signalStates);
        Assert.Equal(Color.white, g.hud.signalLeftAnimator.spriteNeutral.color);

        Press(KeyCode.Alpha4);
        Assert.Equal(MachineController.Headlamp.Near, m.headlamp);
        Assert.True(g.fx.nearLight.activeSelf);
        Assert.Equal(1, Shown(g.hud.headlampButtons));

        Press(KeyCode.Alpha6);
        Assert.True(m.isStrobesOn);
        Assert.Equal(1, Shown(g.hud.strobeButtons));

        Press(KeyCode.T);
        Assert.Equal(VehicleState.DOOR_OPEN, m.doorStates);
        Assert.Equal(1, Shown(g.hud.doorButtons));

        Press(KeyCode.LeftControl);
        Assert.Equal(MachineController.Wiper.Intermittent, m.wiperMode);
        Assert.Equal(1, Shown(g.hud.wiperButtons));

        Press(KeyCode.G);
        Assert.False(m.gearStateForward);
        Assert.Equal(VehicleState.SIGNAL_REVERSE, m.signalStates);
        Assert.False(g.hud.gearAnimator.GetBool("Forward"));

        Press(KeyCode.O);
        Assert.Equal(VehicleState.ENGINE_OFF, m.engineState);
        Assert.Equal(VehicleState.SIGNAL_OFF, m.signalStates);
        Assert.Empty(Debug.Exceptions);
    }
}
