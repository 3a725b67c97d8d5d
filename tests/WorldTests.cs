using System.IO;
using System.Linq;
using System.Reflection;
using BusSimulator.CustomEVP;
using BusSimulator.Modules;
using Host;
using TMPro;
using UnityEngine;
using Xunit;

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
        string dataPath = Path.Combine(Path.GetTempPath(), "bus-tests", name);
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        MainScene.Setup(dataPath);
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
        controller.lightningManager.level = new[] { new Lightning { id = "storm", enabled = true, randomTimeMin = 30, randomTimeMax = 30, groupMaxOccurance = 1, sounds = new[] { Resources.Load<AudioClip>("Sounds/thunder") } } };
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

    /// <summary>Gives the object's empty inspector references and lists their own objects, as the host does for the scene.</summary>
    static void Wire(GameObject owner)
    {
        typeof(MainScene).GetMethod("WireEngineFields", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { owner });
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
    /// street lights come on; the HUD clock shows the controller's time.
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
        Assert.Equal(tod.worldTimeHour.ToString("D2"), hour.text);
        Assert.Equal(tod.minutes.ToString("D2"), minute.text);
        Assert.Empty(Debug.Exceptions);
    }
}
