/*
 * Tests the player's bus and its gameplay UI in a scene assembled by hand rather than loaded.
 * Build creates each object inactive, fills its references and data, then activates them together
 * with the game state set to on going, so their Awake and Start see a complete scene. Each test
 * then acts through Press (one key held for one frame), direct events or calls, and steps the
 * engine with StandIn. Afterwards it asserts on the bus's states, the touch HUD, audio, visuals,
 * camera and minimap. Every test boots on its own data folder through StartEngine, and every test
 * ends by checking that no exception was logged.
 */
using System.IO;
using System.Linq;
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
using static TestScene;
using Object = UnityEngine.Object;

public class VehicleTests
{
    /// <summary>What the gameplay scene holds once GameController.PrepareGamev2 has run.</summary>
    sealed class Gameplay
    {
        /// <summary>
        /// The controller that owns the player, the database, the game mode and the references to
        /// the other scene objects built below.
        /// </summary>
        public GameController gc;
        public GameObject bus;
        public MachineController machine;
        /// <summary>
        /// Read back from the bus after wiring rather than added here; the materials, curves and
        /// rear cameras the tests inspect are set on this instance in Build.
        /// </summary>
        public BUSSIDVehicleVisualEffects fx;
        /// <summary>
        /// Also read back after wiring; its audio sources are child objects created in Build, so
        /// the tests can check their clip, pitch, volume and playing state.
        /// </summary>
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
    static Gameplay Build(string name, System.Action<Gameplay> prefab = null)
    {
        // Deletes and recreates this test's data and server folders, so nothing from an earlier
        // run is loaded.
        StartEngine(name);
        var g = new Gameplay();

        GameObject controller = new GameObject("GameController");
        // Kept inactive so GameController's Awake and OnEnable wait until the database and wired
        // fields are in place, when the object is activated below.
        controller.SetActive(false);
        g.gc = controller.AddComponent<GameController>();
        g.gc.database = controller.AddComponent<Database>();
        // FromJsonOverwrite fills the fields of the existing Database component instead of
        // creating a new object, so the component stays attached and referenced.
        JsonUtility.FromJsonOverwrite(File.ReadAllText(MainScene.DataFile("database.json")), g.gc.database);
        g.gc.database.accessoryList = StandIn.LoadAsset<VehicleAccessoryList>(File.ReadAllText(MainScene.DataFile("accessories.json")));
        Wire(controller);
        g.gc.gameMode = GameMode.FREE_MODE;
        // Activated before LoadDatabase, so the controller's own start-up has run before the title
        // data goes into its database.
        controller.SetActive(true);
        // The title data the server gave at sign-in.
        var titleData = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(MainScene.DataFile("titledata.json")));
        // Turns each title data property into a string: string tokens give their plain text and
        // any other token gives compact JSON. For example, a number 5 becomes "5" and an object
        // becomes its one-line JSON, so LoadDatabase receives a string-to-string map.
        g.gc.database.LoadDatabase(titleData.Properties().ToDictionary(p => p.Name,
            p => p.Value.Type == Newtonsoft.Json.Linq.JTokenType.String ? (string)p.Value : p.Value.ToString(Newtonsoft.Json.Formatting.None)));
        // The first bus in the loaded database becomes the selected bus;
        // BusTakesLiveryPartsWheelsAndSteering keys the accessory purchases to this id.
        g.gc.player.selectedBusID = g.gc.database.buses[0].id;
        // Empty lists, so code that reads the chosen route or minimaps finds a list rather than
        // null.
        g.gc.playerTracks = new System.Collections.Generic.List<MapMenu.MapTrack>();   // the route the map menu chose
        g.gc.minimapIDs = new System.Collections.Generic.List<string>();

        // The route scene's streamer with its traffic (its Awake, which finds the traffic, is the route's job).
        GameObject route = new GameObject("SceneStreamer");
        // Left inactive for good, so the streamer's Awake never runs; its private traffic field is
        // set directly through reflection instead.
        route.SetActive(false);
        g.gc.sceneController = route.AddComponent<RouteSceneController>();
        GameObject traffic = new GameObject("Traffic");
        traffic.transform.SetParent(route.transform, false);
        Set(g.gc.sceneController, "_trafficController", traffic.AddComponent<TrafficController>());

        // The time-of-day prefab with its rain manager (their own start is the weather's job).
        GameObject tod = new GameObject("TimeOfDay");
        // Also left inactive; the rain manager is reached only through the reference set on the
        // controller.
        tod.SetActive(false);
        g.gc.todController = tod.AddComponent<DayNightController>();
        BUSSIDRain rain = g.gc.todController.rainManager = Child<BUSSIDRain>(tod, "Rain");
        rain.gameObject.AddComponent<RainGenerator>();
        // The states in the order stop, light, medium, heavy; RainDropped with rainMedium in
        // BusShowsGaugesLightsDoorsWipersAndRain relies on these entries.
        rain.rainStates = new RainState[] { rain.rainStop, rain.rainLight, rain.rainMedium, rain.rainHeavy };

        GameObject cam = new GameObject("Main Camera");
        // The MainCamera tag lets Camera.main find this camera; CameraKeySwitchesDriverAndTopViews
        // reads its near clip plane that way.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        g.camera = cam.AddComponent<BUSSIDVehicleCameraController>();

        // The bus prefab.
        g.bus = new GameObject("Bus");
        g.bus.SetActive(false);
        g.bus.AddComponent<BUSSIDVehicleStandardInput>();
        g.bus.AddComponent<BusSpeedAnalyzer>();
        g.machine = g.bus.AddComponent<MachineController>();
        // Fuel use and its update interval; the speed-driven fuel figure shown on the dashboard
        // depends on them.
        g.machine.meterPerLiter = 2000f;
        g.machine.updateInSeconds = 0.5f;
        Wire(g.bus);
        g.fx = g.bus.GetComponent<BUSSIDVehicleVisualEffects>();
        // One body material, and two on the mesh renderer so the two mirror slots can differ; the
        // right mirror uses slot 1.
        g.fx.bodyRenderer.sharedMaterials = new[] { new Material((Shader)null) };
        g.fx.bodyMeshRenderer.sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
        g.fx.rightRearviewMatIndex = 1;
        g.fx.leftRearviewEnabledMat = new Material((Shader)null) { name = "leftOn" };
        g.fx.leftRearviewDisabledMat = new Material((Shader)null) { name = "leftOff" };
        g.fx.rightRearviewEnabledMat = new Material((Shader)null) { name = "rightOn" };
        g.fx.rightRearviewDisabledMat = new Material((Shader)null) { name = "rightOff" };
        g.fx.rainDropMaterial = new Material((Shader)null);
        g.fx.rainClearMaterial = new Material((Shader)null);
        // Both turn-signal curves rise from 0 to 1 at the midpoint and fall back to 0 at the end.
        g.fx.lTurnCurve = g.fx.rTurnCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        g.fx.lLocalRotationEnd = g.fx.rLocalRotationEnd = new Vector3(0f, 0f, 90f);
        g.audio = g.bus.GetComponent<BUSSIDVehicleAudio>();
        g.audio.engine.audioSource = Child<AudioSource>(g.bus, "Engine");
        g.audio.engineExtras.transmissionAudioSource = Child<AudioSource>(g.bus, "Transmission");
        g.audio.reverseSignal.reverseSignalAudioSource = Child<AudioSource>(g.bus, "Reverse");
        g.audio.turnSignal.turnSignalAudioSource = Child<AudioSource>(g.bus, "Signal");
        g.audio.klaxon.klaxonAudioSource = Child<AudioSource>(g.bus, "Klaxon");
        g.audio.wind.windAudioSource = Child<AudioSource>(g.bus, "Wind");
        g.audio.engine.audioSource.clip = Resources.Load<AudioClip>("Sounds/engine");
        g.audio.klaxon.standardKlaxonAudio = Resources.Load<AudioClip>("Sounds/klaxon");
        Child<EVP.VehicleViewConfig>(g.bus, "View").driverView = Child<Transform>(g.bus, "DriverView");
        // The rear cameras start off; the driver view switches them on and the top view off, as
        // CameraKeySwitchesDriverAndTopViews checks.
        g.fx.rearCameraLeft.gameObject.SetActive(false);
        g.fx.rearCameraRight.gameObject.SetActive(false);
        EVP.VehicleController vehicle = g.bus.GetComponent<EVP.VehicleController>();
        vehicle.wheels = new EVP.Wheel[4];
        // Four wheels, each with its own collider child; only indices 2 and 3 drive, which is why
        // BusSoundsFollowEngineHornsImpactsAndWind spins wheelData[2] and [3].
        for (int i = 0; i < 4; i++) vehicle.wheels[i] = new EVP.Wheel { wheelCollider = Child<WheelCollider>(g.bus, "Wheel" + i), drive = i >= 2 };
        g.gc.playerBus = g.bus;

        // The UIController prefab: controller rig (touch HUD), menus, dashboard with both minimap placements.
        GameObject uiObject = new GameObject("UIController");
        uiObject.SetActive(false);
        g.ui = uiObject.AddComponent<UIController>();
        Wire(uiObject);
        // The rig's components are added after the first wiring, so the rig is wired again to fill
        // the references of these new components.
        g.ui.controllerRig.AddComponent<InputRig>();
        g.hud = g.ui.controllerRig.AddComponent<HUDController>();
        g.ui.controllerRig.AddComponent<SteeringController>();
        Wire(g.ui.controllerRig);
        uiObject.AddComponent<AudioSource>();
        g.hud.shutterSound = Resources.Load<AudioClip>("Sounds/shutter");
        g.hud.touchZone.AddComponent<RectTransform>();
        // One button per state. For each group, the HUD is expected to show only the button
        // matching the current state, and Shown reads that state's index.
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
        // Both placements get the same set of panel children under the dashboard canvas, so either
        // can become the active minimap placement when the camera changes.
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
        // Runs before any activation, so a test's changes to the prefab are in place when the bus
        // and UI components first wake.
        prefab?.Invoke(g);

        // The bus is activated before the UI, then the camera gets its target and the state
        // becomes on going. Two frames let Start and a first Update run for every object.
        g.bus.SetActive(true);
        uiObject.SetActive(true);
        g.camera.target = g.bus.transform;
        g.gc.GameState = GameState.ON_GOING;
        StandIn.RunFrames(2);
        return g;
    }

    /// <summary>
    /// Creates count plain child objects named Button0, Button1 and so on under the parent, in
    /// index order.
    /// </summary>
    static GameObject[] Buttons(GameObject parent, int count)
    {
        var buttons = new GameObject[count];
        for (int i = 0; i < count; i++) buttons[i] = Child<Transform>(parent, "Button" + i).gameObject;
        return buttons;
    }

    /// <summary>The player presses and releases a key (each seen by the scripts in the next frame).</summary>
    static void Press(KeyCode key, int framesAfter = 1)
    {
        // The key is down for exactly one frame. The scripts see the press in that frame and the
        // release in the next.
        Input.StandInSetKey(key, true);
        StandIn.RunFrames(1);
        Input.StandInSetKey(key, false);
        // With framesAfter 0 no frame follows the release, and the caller does its own timing, as
        // the wiper check does with RunSeconds.
        StandIn.RunFrames(framesAfter);
    }

    /// <summary>
    /// Index of the first active button in the group, or -1 if none is active; with one button
    /// active per state this is the state's index.
    /// </summary>
    static int Shown(GameObject[] buttons) => System.Array.FindIndex(buttons, b => b.activeSelf);

    /// <summary>
    /// The player's keys drive the bus's states, and each change reaches the touch HUD
    /// (GameplayEvent.HUDChanged → UIController.SyncHUD): engine, signals, headlamp, strobes,
    /// door, wipers and gear; an engine turned off during its start leaves the bus held.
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

        // O starts the engine; the starter group shows button 1 instead of button 0.
        Press(KeyCode.O);
        Assert.Equal(VehicleState.ENGINE_ON, m.engineState);
        Assert.Equal(1, Shown(g.hud.starterButtons));
        StandIn.RunSeconds(3f);     // the start sequence: physics resumes, fuel drains
        Assert.False(g.bus.GetComponent<BUSSIDRigidbodyPause>().pause);

        Press(KeyCode.Alpha1);
        Assert.Equal(VehicleState.SIGNAL_LEFT, m.signalStates);
        // An active left signal is shown by tinting its HUD indicator green; cancelling it puts
        // the tint back to white.
        Assert.Equal(Color.green, g.hud.signalLeftAnimator.spriteNeutral.color);
        Press(KeyCode.Alpha1);      // the same key cancels
        Assert.Equal(VehicleState.SIGNAL_OFF, m.signalStates);
        Assert.Equal(Color.white, g.hud.signalLeftAnimator.spriteNeutral.color);

        // From the off headlamp state, one press of Alpha4 gives the near lamp, and the HUD shows
        // headlamp button 1.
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

        // G switches to reverse, which also sets the signal state to SIGNAL_REVERSE and clears the
        // gear animator's Forward flag.
        Press(KeyCode.G);
        Assert.False(m.gearStateForward);
        Assert.Equal(VehicleState.SIGNAL_REVERSE, m.signalStates);
        Assert.False(g.hud.gearAnimator.GetBool("Forward"));

        // Turning the engine off also resets the signal state from reverse to off.
        Press(KeyCode.O);
        Assert.Equal(VehicleState.ENGINE_OFF, m.engineState);
        Assert.Equal(VehicleState.SIGNAL_OFF, m.signalStates);

        Press(KeyCode.O);           // turned off again during the start: the bus stays held
        Press(KeyCode.O);
        StandIn.RunSeconds(3f);
        Assert.True(g.bus.GetComponent<BUSSIDRigidbodyPause>().pause);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The bus's sounds: the engine starts and runs with the driven wheels, the standard (F12) and
    /// custom (F1) horns play and are heard by others (PlayTelolet), pressing the same horn stops
    /// it, an impact plays its clip, the wind follows the speed, and the engine stops with the key.
    /// </summary>
    [Fact]
    public void BusSoundsFollowEngineHornsImpactsAndWind()
    {
        // The custom horn clip goes into slot 0 of the player's audio before the bus wakes, so F1
        // can find it.
        Gameplay g = Build(nameof(BusSoundsFollowEngineHornsImpactsAndWind),
            p => p.gc.PlayerAudio.SetAudio(0, Resources.Load<AudioClip>("Sounds/custom-horn")));
        BUSSIDVehicleAudio a = g.audio;
        EVP.VehicleController v = g.bus.GetComponent<EVP.VehicleController>();
        var heard = new System.Collections.Generic.List<AudioClip>();
        // Records each clip announced to others, so the test can check which horns were shared and
        // in what order.
        EventManager.AddListener<GameplayEvent.PlayTelolet>(e => heard.Add(e.playedTelolet));

        Press(KeyCode.O);
        StandIn.RunSeconds(3f);
        // Spinning only the two driven wheels at 20 is enough for the audio to choose simulated
        // gear 1 and raise the pitch above idle.
        v.wheelData[2].angularVelocity = v.wheelData[3].angularVelocity = 20f;
        StandIn.RunSeconds(1f);
        Assert.True(a.engine.audioSource.isPlaying);
        Assert.Equal(1, a.simulatedGear);
        Assert.True(a.engine.audioSource.pitch > a.engine.idlePitch);

        Press(KeyCode.F12);
        Assert.Same(a.klaxon.standardKlaxonAudio, a.klaxon.klaxonAudioSource.clip);
        Press(KeyCode.F1);
        AudioClip custom = g.gc.PlayerAudio.GetAudioClip(0);
        Assert.Same(custom, a.klaxon.klaxonAudioSource.clip);
        Assert.True(a.klaxon.klaxonAudioSource.isPlaying);
        // Pressing F1 again stops the custom horn. The heard list still has just two entries, so
        // stopping a horn does not announce a clip.
        Press(KeyCode.F1);
        Assert.False(a.klaxon.klaxonAudioSource.isPlaying);
        Assert.Equal(new[] { a.klaxon.standardKlaxonAudio, custom }, heard);

        a.impacts.hardImpactAudioClip = Resources.Load<AudioClip>("Sounds/impact");
        v.localImpactVelocity = new Vector3(5f, 0f, 0f);
        v.isHardImpact = true;
        // onImpact is invoked directly with a hard impact flagged and a sideways impact velocity
        // of 5; some AudioSource in the scene must then be playing the hard impact clip.
        v.onImpact();
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip == a.impacts.hardImpactAudioClip && s.isPlaying);

        // The rigidbody's forward speed is set to 16.5, and after one frame the wind source's
        // pitch and volume must match these values to three places.
        v.cachedRigidbody.velocity = new Vector3(0f, 0f, 16.5f);
        StandIn.RunFrames(1);
        Assert.Equal(0.75f, a.wind.windAudioSource.pitch, 3);
        Assert.Equal(0.25f, a.wind.windAudioSource.volume, 3);

        Press(KeyCode.O);
        // After the key press, 2.5 seconds pass while the engine stops; after that the engine
        // source is both disabled and silent.
        StandIn.RunSeconds(2.5f);
        Assert.False(a.engine.audioSource.enabled);
        Assert.False(a.engine.audioSource.isPlaying);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// What the bus shows: speedometer and steering wheel follow the vehicle, the headlamps light
    /// the lamps and tail lights, the door key swings the doors, the wiper key sweeps the blades,
    /// and rain puts drops on the windscreen.
    /// </summary>
    [Fact]
    public void BusShowsGaugesLightsDoorsWipersAndRain()
    {
        Gameplay g = Build(nameof(BusShowsGaugesLightsDoorsWipersAndRain));
        BUSSIDVehicleVisualEffects fx = g.fx;
        EVP.VehicleController v = g.bus.GetComponent<EVP.VehicleController>();
        // A speedometer that turns about the forward axis, one degree per unit, up to 270.
        fx.speedoActiveAxis = Vector3.forward;
        fx.speedoMaxValue = 270f;
        fx.speedoStep = 1f;

        v.speed = 10f;
        v.steerAngle = v.maxSteerAngle / 2f;
        StandIn.RunFrames(1);
        // At a speed of 10, 10 × 3.6 gives 36, and that value times the controller's speed markup
        // must be the needle's z angle.
        Assert.Equal(10f * 3.6f * g.gc.speedMarkup, fx.speedometer.localEulerAngles.z, 2);
        Assert.Equal(105f, fx.steeringWheel.localEulerAngles.z, 2);

        // The first press moves the headlamp from off to near and the second to far. The far light
        // is then on, the near light off, and the city light slot glows white at 0.6.
        Press(KeyCode.Alpha4);
        Press(KeyCode.Alpha4);
        Assert.True(fx.farLight.activeSelf);
        Assert.False(fx.nearLight.activeSelf);
        Assert.Equal(Color.white * 0.6f, fx.bodyRenderer.materials[fx.cityLightIndex].GetColor("_EmissionColor"));

        Press(KeyCode.T);
        // The door key must leave the animator's open flag set once the swing has had 1.2 seconds.
        StandIn.RunSeconds(1.2f);
        Assert.True(fx.doorAnimator.GetBool(BUSSIDVehicleVisualEffects.DoorAnimParamIsOpen));

        // No frame follows the release, so the half second below is all the sweep time; the blade
        // only has to have left its rest rotation.
        Press(KeyCode.LeftControl, 0);
        StandIn.RunSeconds(0.5f);
        Assert.NotEqual(Quaternion.identity, fx.leftWiper.transform.localRotation);

        BUSSIDRain rain = g.gc.todController.rainManager;
        // Three density textures; the medium rain state must put the second one (index 1) on the
        // rain drop material.
        fx.rainDropsDensityTextures = new[] { new Texture2D(2, 2), new Texture2D(2, 2), new Texture2D(2, 2) };
        EventManager.TriggerEvent(new GameplayEvent.RainDropped(rain.rainMedium));
        StandIn.RunSeconds(0.2f);
        Assert.Same(fx.rainDropsDensityTextures[1], fx.rainDropMaterial.GetTexture("_RainTex"));
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// SetPause freezes the bus at the next physics step (kinematic, controller and wheels off) and
    /// resuming gives back its velocity; the pause key toggles it.
    /// </summary>
    [Fact]
    public void PauseFreezesTheBusAndResumeGivesItsVelocityBack()
    {
        Gameplay g = Build(nameof(PauseFreezesTheBusAndResumeGivesItsVelocityBack));
        BUSSIDRigidbodyPause pause = g.bus.GetComponent<BUSSIDRigidbodyPause>();
        EVP.VehicleController v = g.bus.GetComponent<EVP.VehicleController>();
        Rigidbody body = v.cachedRigidbody;
        Press(KeyCode.O);
        StandIn.RunSeconds(3f);
        Assert.False(pause.PausedState);

        // The body moves at 12 along z when the pause is requested; it takes effect only after the
        // next step.
        body.velocity = new Vector3(0f, 0f, 12f);
        pause.SetPause(true);
        StandIn.RunFrames(1);
        Assert.True(pause.PausedState);
        Assert.True(body.isKinematic);
        Assert.False(v.enabled);
        Assert.All(g.bus.GetComponentsInChildren<WheelCollider>(true), w => Assert.False(w.enabled));

        // The velocity is zeroed while frozen, so the 12 seen after resuming can only come from
        // what the pause stored, not from the body.
        body.velocity = Vector3.zero;   // a frozen body stands still
        pause.SetPause(false);
        StandIn.RunFrames(1);
        Assert.False(pause.PausedState);
        Assert.False(body.isKinematic);
        Assert.True(v.enabled);
        Assert.Equal(new Vector3(0f, 0f, 12f), body.velocity);

        // The pause key toggles the same state that SetPause sets, one press each way.
        Press(pause.pauseKey);
        Assert.True(pause.PausedState);
        Press(pause.pauseKey);
        Assert.False(pause.PausedState);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The camera key cycles the vehicle camera: the driver view sits at the bus's driver seat
    /// with the mirrors, driver sound levels and the minimap on the dashboard; the top view looks
    /// straight down from above the bus. The HUD's camera button follows each change.
    /// </summary>
    [Fact]
    public void CameraKeySwitchesDriverAndTopViews()
    {
        Gameplay g = Build(nameof(CameraKeySwitchesDriverAndTopViews));
        g.bus.transform.position = new Vector3(10f, 0f, 20f);
        Transform driverSeat = g.bus.GetComponentInChildren<EVP.VehicleViewConfig>().driverView;
        // With the bus at (10, 0, 20) and no rotation, this seat is at (9, 2, 24) in the world;
        // the driver view camera must be at exactly that position.
        driverSeat.localPosition = new Vector3(-1f, 2f, 4f);
        // The driver view must switch the engine's idle volume to this driver level.
        g.audio.engine.idleDriverVolume = 0.2f;

        Press(g.camera.changeCameraKey);
        Assert.Equal(BUSSIDVehicleCameraController.Mode.DriverView, g.camera.mode);
        Assert.Equal(1, Shown(g.hud.cameraButtons));
        Assert.Equal(driverSeat.position, g.camera.transform.position);
        Assert.True(g.fx.rearCameraLeft.gameObject.activeSelf);
        Assert.Equal(0.2f, g.audio.engine.idleVolume);
        // The driver view moves the minimap onto the dashboard placement and hides the top panel.
        Assert.Same(g.ui.mapAttached, g.ui.minimapPlacement);
        Assert.False(g.ui.mapOnTop.panelInfoObject.activeSelf);

        Press(g.camera.changeCameraKey);
        Assert.Equal(BUSSIDVehicleCameraController.Mode.FollowTop, g.camera.mode);
        Assert.Equal(2, Shown(g.hud.cameraButtons));
        // The top view eases in over time, so after 1.5 seconds the camera must look straight down
        // (pitch 90) above y 10, still over the bus's x of 10.
        StandIn.RunSeconds(1.5f);
        Assert.Equal(90f, g.camera.transform.eulerAngles.x, 1);
        Assert.True(g.camera.transform.position.y > 10f);
        Assert.Equal(10f, g.camera.transform.position.x, 1);
        Assert.Equal(5f, Camera.main.nearClipPlane);
        Assert.False(g.fx.rearCameraLeft.gameObject.activeSelf);
        Assert.Same(g.ui.mapOnTop, g.ui.minimapPlacement);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The player's bus as SpawnPlayer dresses it: the livery goes on the body, glass and doors;
    /// the parts the player bought spawn in their containers, the spawned tires become the
    /// physics wheels; the steering follows the player's sensitivity and the wheel's turn.
    /// </summary>
    [Fact]
    public void BusTakesLiveryPartsWheelsAndSteering()
    {
        Gameplay g = Build(nameof(BusTakesLiveryPartsWheelsAndSteering));
        EVP.VehicleController v = g.bus.GetComponent<EVP.VehicleController>();

        GameObject body = new GameObject("Body");
        body.transform.SetParent(g.bus.transform, false);
        // Six body materials; the livery, glass and city light indices used by the tests all fall
        // within them.
        body.AddComponent<MeshRenderer>().sharedMaterials = Mats(6);
        BusTexture livery = body.AddComponent<BusTexture>();
        MeshRenderer door = Child<MeshRenderer>(g.bus, "FrontDoor");
        door.sharedMaterials = Mats(2);
        // On the front door, material 0 takes the livery and material 1 is its glass.
        livery.doors = new[] { new BusTexture.MaterialConfig { materialIndex = 0, glassIndex = 1, renderer = door } };
        livery.decalGlassColor = new Color(1f, 1f, 1f, 0.5f);
        Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        // The search includes inactive children, so the BusTexture on the body child is found
        // whatever its active state.
        g.bus.GetComponentInChildren<BusTexture>(true).SetLiveryTexture(texture);
        Material[] bodyMaterials = body.GetComponent<Renderer>().sharedMaterials;
        Assert.Same(texture, bodyMaterials[livery.liveryIndex].GetTexture("_MainTex"));
        // The glass material takes the same texture as a decal and is tinted with the
        // half-transparent glass colour.
        Assert.Same(texture, bodyMaterials[livery.glassIndex].GetTexture("_DecalTex"));
        Assert.Equal(livery.decalGlassColor, bodyMaterials[livery.glassIndex].GetColor("_Color"));
        Assert.Same(texture, door.materials[0].GetTexture("_MainTex"));

        // The catalogue asset's prefabs, the bus prefab's containers and wheel links, the player's purchases.
        GameObject roofPrefab = new GameObject("RoofRack");
        GameObject tirePrefab = new GameObject("Tires");
        tirePrefab.AddComponent<TireObject>().tires = new GameObject[4];
        // The tire prefab exposes its four tire objects, in order, through TireObject.
        for (int i = 0; i < 4; i++) tirePrefab.GetComponent<TireObject>().tires[i] = Child<Transform>(tirePrefab, "Tire" + i).gameObject;
        Resources.Register("Accessories/RoofRack", roofPrefab);
        Resources.Register("Accessories/Tires", tirePrefab);
        VehicleAccessoryList catalogue = g.gc.database.accessoryList;
        catalogue.accessoryByID["roofrack"] = new Accessory { id = "roofrack", prefab = roofPrefab };
        catalogue.accessoryByID["tires"] = new Accessory { id = "tires", prefab = tirePrefab };
        VehicleAccessoryController parts = Child<VehicleAccessoryController>(g.bus, "Accessories");
        Set(parts, "busID", g.gc.player.selectedBusID);
        AccessoryContainer roof = Child<AccessoryContainer>(parts.gameObject, "Roof");
        roof.ID = "roof0";
        AccessoryContainer wheels = Child<AccessoryContainer>(parts.gameObject, "Wheels");
        wheels.ID = "tire0";
        WheelRegistration registration = g.bus.AddComponent<WheelRegistration>();
        registration.wheelContainers = new WheelContainerReference[4];
        // Wheel i takes tire object i from the container with id tire0.
        for (int i = 0; i < 4; i++) registration.wheelContainers[i] = new WheelContainerReference { tireContainerID = "tire0", tireObjectIndex = i, velgContainerID = "velg0" };
        g.gc.player.busAccessory = new BusAccessoryData();
        // Each purchase id is an accessory id and a container id joined by a hyphen: roofrack goes
        // into roof0 and tires into tire0, matching the catalogue and container ids set above.
        g.gc.player.busAccessory.accModels.Add(new BusAccessoryModel { busID = g.gc.player.selectedBusID, purchaseIDs = { "roofrack-roof0", "tires-tire0" } });

        g.bus.GetComponentInChildren<VehicleAccessoryController>().SetBusAccessories();
        Assert.Equal("roofrack", roof.SpawnedAccessory.id);
        Assert.Same(roof.transform, roof.spawnedAccessoryObject.transform.parent);
        Assert.Equal("tires", wheels.SpawnedAccessory.id);
        for (int i = 0; i < 4; i++)
        {
            // Each physics wheel must use the transform of the matching spawned tire as its visual
            // wheel.
            Assert.Same(wheels.spawnedAccessoryObject.GetComponent<TireObject>().tires[i].transform, v.wheels[i].wheelTransform);
        }

        // Sensitivity 100 scales the steering axis by 1.7; turning the wheel fully pulls it back toward 1.
        g.gc.player.settings.steerSensitivity = 100;
        g.ui.ApplyPlayerSettings();
        Input.StandInSetAxis("Horizontal", 0.5f);
        StandIn.RunFrames(1);
        // A horizontal axis of 0.5 scaled by 1.7 gives 0.85.
        Assert.Equal(0.85f, v.steerInput, 3);
        g.ui.controllerRig.GetComponent<SteeringController>().touchSteeringWheel.value = 1f;
        StandIn.RunFrames(2);
        // Works out to 0.5 × (1.7 − 0.583), about 0.558: the full wheel turn lowers the factor
        // from 1.7 toward 1.
        Assert.Equal(0.5f * (1.7f - 0.7f * 10f / 12f), v.steerInput, 3);
        Assert.Empty(Debug.Exceptions);
    }

    static Material[] Mats(int count)
    {
        var materials = new Material[count];
        for (int i = 0; i < count; i++) materials[i] = new Material((Shader)null);
        return materials;
    }

    /// <summary>
    /// The UIController hub: the player's settings apply to the controls, mirrors and traffic;
    /// the dashboard shows cash, speed and fuel; the pause key opens the pause menu, F5 offers the
    /// crane service, and game over offers the way out to the main menu.
    /// </summary>
    [Fact]
    public void UIControllerAppliesSettingsShowsDashboardAndMenus()
    {
        Gameplay g = Build(nameof(UIControllerAppliesSettingsShowsDashboardAndMenus));
        HUDController hud = g.hud;
        // The acceleration region sits at x 300; mirroring the steering side must move it to −300.
        Transform accel = Child<Transform>(hud.dynamicController, "AccelRegion");
        accel.localPosition = new Vector3(300f, -100f, 0f);
        var popups = new System.Collections.Generic.List<PopupParam>();
        EventManager.AddListener<UIEvent.ShowPopup>(e => popups.Add(e.parameter));

        var settings = g.gc.player.settings;
        settings.steerLeft = false;
        settings.steerID = "GameTuning";
        // A traffic density of 3 must map to TrafficController.Density.High.
        settings.trafficDensity = 3;
        // The left mirror off and the right one on, checked through the names of the mirror
        // materials now in the mesh renderer's slots.
        settings.leftRearView = false;
        g.ui.ApplyPlayerSettings();
        Assert.Equal(new Vector3(-300f, -100f, 0f), accel.localPosition);
        Assert.False(hud.hornButton.activeSelf);
        Assert.True(hud.nativeUnit.gameObject.activeSelf);
        Assert.True(g.ui.controllerRig.GetComponent<InputRig>().GetSwitchState("GameTuning"));
        Assert.Equal(TrafficController.Density.High, g.gc.sceneController.Traffic.density);
        Assert.Equal("leftOff", g.fx.bodyMeshRenderer.sharedMaterials[g.fx.leftRearviewMatIndex].name);
        Assert.Equal("rightOn", g.fx.bodyMeshRenderer.sharedMaterials[g.fx.rightRearviewMatIndex].name);

        g.gc.player.cash = 1234567;
        g.bus.GetComponent<EVP.VehicleController>().speed = 10f;
        StandIn.RunFrames(1);
        // The cash text groups thousands with dots, so 1234567 becomes 1.234.567.
        Assert.Equal("1.234.567", g.ui.mapOnTop.cashText.text);
        Assert.Equal("47", g.ui.mapOnTop.speedText.text);
        Assert.Equal("67", g.ui.mapOnTop.fuelText.text);

        Press(KeyCode.P);
        Assert.True(g.ui.pauseMenu.activeSelf);
        Press(KeyCode.F5);
        // The last popup raised is the one checked, so earlier popups in the list do not matter.
        Assert.Equal(g.gc.GetLanguage("popuptitle_craneservice"), popups[popups.Count - 1].title);

        EventManager.TriggerEvent(new GameplayEvent.GameOver());
        PopupParam gameOver = popups[popups.Count - 1];
        Assert.Equal(g.gc.GetLanguage("popuptitle_gameover"), gameOver.title);
        // The game over popup's first action leads back to the Main scene, and the bus is
        // destroyed; the == null check uses Unity's equality, which treats destroyed objects as
        // null.
        gameOver.actions[0].Action();
        StandIn.RunFrames(2);
        Assert.Equal("Main", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(g.bus == null);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The V key steps the touch HUD through its presets: normal, low (dimmed), invisible, and
    /// back to normal; the controls and the signal indicators take each preset's look.
    /// </summary>
    [Fact]
    public void VKeyStepsTheHUDThroughNormalLowAndInvisible()
    {
        Gameplay g = Build(nameof(VKeyStepsTheHUDThroughNormalLowAndInvisible), p =>
            Child<TouchButtonSpriteAnimator>(Child<Transform>(p.hud.dynamicController, "AccelRegion").gameObject, "Pedal"));
        TouchButtonSpriteAnimator pedal = g.hud.dynamicController.GetComponentInChildren<TouchButtonSpriteAnimator>();
        Assert.Equal(1f, pedal.spriteNeutral.color.a);
        Assert.Equal(Color.white, g.hud.signalLeftAnimator.spriteNeutral.color);

        Press(KeyCode.V);
        // The low preset sets alpha to 0.3 on the controls, the native unit and the signal
        // indicators.
        Assert.Equal(0.3f, pedal.spriteNeutral.color.a, 3);
        Assert.Equal(0.3f, g.hud.nativeUnit.color.a, 3);
        Assert.Equal(new Color(1f, 1f, 1f, 0.3f), g.hud.signalLeftAnimator.spriteNeutral.color);

        Press(KeyCode.V);
        // The invisible preset gives alpha 0, and the signal indicators become fully clear.
        Assert.Equal(0f, pedal.spriteNeutral.color.a);
        Assert.Equal(Color.clear, g.hud.signalLeftAnimator.spriteNeutral.color);

        // A third press cycles back to normal; the right indicator is checked to show the preset
        // reaches both signals.
        Press(KeyCode.V);
        Assert.Equal(1f, pedal.spriteNeutral.color.a);
        Assert.Equal(Color.white, g.hud.signalRightAnimator.spriteNeutral.color);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The minimap places the bus marker and the route's signs from world positions and turns
    /// with the bus; the dashboard's hide button slides the info panel away and shows the show
    /// button, which brings it back.
    /// </summary>
    [Fact]
    public void MinimapFollowsTheBusAndItsPanelHidesAndShows()
    {
        Gameplay g = Build(nameof(MinimapFollowsTheBusAndItsPanelHidesAndShows));
        GameObject panel = new GameObject("MinimapPanel");
        MinimapUI minimap = Child<MinimapUI>(panel, "MinimapCameraUI");
        // Wired first; the five containers and the marker are then replaced through reflection by
        // RectTransform children, whose anchored positions the test reads.
        Wire(minimap.gameObject);
        foreach (string field in new[] { "_MapImageContainer", "_MinimapContainer", "_SignsContainer", "_MinimapRotationContainer", "_CharacterMarker" })
        {
            Set(minimap, field, Child<RectTransform>(minimap.gameObject, field));
        }
        Image map = Get<Image>(minimap, "_MapImage");
        // The map image is 1000 by 500 and the map's corners span 200 by 100 world units, so one
        // world unit is 5 units on the image.
        map.rectTransform.sizeDelta = new Vector2(1000f, 500f);
        MinimapData data = ScriptableObject.CreateInstance<MinimapData>();
        data.signs.Add(new SignModel { Tag = "toll" });
        data.minimaps.Add(new MinimapModel
        {
            ID = "jakarta",
            CornerData = new TextAsset("{\"Corner\":{\"BottomLeft\":{\"x\":0,\"y\":0},\"TopRight\":{\"x\":200,\"y\":100},\"BottomRight\":{\"x\":200,\"y\":0}},"
                + "\"Signs\":[{\"Tag\":\"toll\",\"Position\":{\"x\":100,\"y\":50}}]}")
        });
        StandIn.RunFrames(1);

        g.bus.transform.position = new Vector3(50f, 0f, 25f);
        g.bus.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        // With the bus at x 50, z 25, the marker lands at (50 × 5, 25 × 5) = (250, 125). The sign
        // at (100, 50) lands at (500, 250). A yaw of 90° shows as a z rotation of 270°.
        minimap.Init(data, "jakarta", g.bus.transform);
        StandIn.RunFrames(1);
        RectTransform marker = Get<RectTransform>(minimap, "_CharacterMarker");
        Assert.Equal(new Vector2(250f, 125f), marker.anchoredPosition);
        Assert.Equal(270f, marker.localRotation.eulerAngles.z, 1);
        RectTransform sign = (RectTransform)Get<RectTransform>(minimap, "_SignsContainer").GetChild(0);
        Assert.Equal("toll", sign.name);
        Assert.Equal(new Vector2(500f, 250f), sign.anchoredPosition);

        UpperRight top = g.ui.mapOnTop;
        // The panel starts at y 900; hiding must slide it to −900, the same distance below, and
        // showing brings it back to 900.
        top.panelInfoObject.transform.position = new Vector3(0f, 900f, 0f);
        top.Initialize();
        top.hideButton.onClick.Invoke();
        StandIn.RunSeconds(1f);
        Assert.Equal(-900f, top.panelInfoObject.transform.position.y, 1);
        Assert.True(top.showButton.gameObject.activeSelf);
        top.showButton.onClick.Invoke();
        StandIn.RunSeconds(1.2f);
        Assert.Equal(900f, top.panelInfoObject.transform.position.y, 1);
        Assert.False(top.showButton.gameObject.activeSelf);
        Assert.Empty(Debug.Exceptions);
    }

    /// <summary>
    /// The zoom slider moves the camera along its axis and puts it back when the slider closes;
    /// the game timer counts a convoy's time down in multiplayer and hides itself in other modes.
    /// </summary>
    [Fact]
    public void ZoomSliderMovesTheCameraAndTimerCountsDownInMultiplayer()
    {
        Gameplay g = Build(nameof(ZoomSliderMovesTheCameraAndTimerCountsDownInMultiplayer));
        Camera zoomed = Child<Camera>(g.ui.gameObject, "ZoomCamera");
        // The zoom camera starts at z −10. The slider sets z to its value, and closing the slider
        // must restore the starting position.
        zoomed.transform.localPosition = new Vector3(0f, 0f, -10f);
        zoomed.gameObject.AddComponent<CameraZoom>();
        GameObject sliderObject = new GameObject("ZoomSlider");
        sliderObject.SetActive(false);
        Slider slider = sliderObject.AddComponent<Slider>();
        slider.minValue = -20f;
        slider.maxValue = 0f;
        sliderObject.AddComponent<ZoomSlider>();
        sliderObject.SetActive(true);
        slider.value = -4f;
        Assert.Equal(-4f, zoomed.transform.localPosition.z);
        sliderObject.SetActive(false);
        Assert.Equal(-10f, zoomed.transform.localPosition.z);

        TMPro.TextMeshProUGUI text = Child<TMPro.TextMeshProUGUI>(g.ui.dashboardCanvas, "Timer");
        GameObject timerObject = text.gameObject;
        GameTimer freeTimer = timerObject.AddComponent<GameTimer>();
        Set(freeTimer, "TimerText", text);
        StandIn.RunFrames(1);
        // In free mode the timer must switch its own object off within one frame.
        Assert.False(timerObject.activeSelf);

        g.gc.gameMode = GameMode.MULTIPLAYER_MODE;
        GameMode.MULTIPLAYER_MODE.mode = MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY;
        GameMode.MULTIPLAYER_MODE.SetCurrentTime();
        // The free-mode timer is removed and the object reactivated, so a new timer starts with
        // multiplayer convoy mode and its current time already set.
        Object.Destroy(freeTimer);
        StandIn.RunFrames(1);
        timerObject.SetActive(true);
        Set(timerObject.AddComponent<GameTimer>(), "TimerText", text);
        StandIn.RunSeconds(0.2f);
        // After 0.2 seconds the text must read 01:00:00 or a value in the last ten seconds before
        // it, so the exact frame timing does not change the result.
        Assert.Matches("^0(0:59:5[0-9]|1:00:00)$", text.text);
        Assert.Empty(Debug.Exceptions);
    }
}
