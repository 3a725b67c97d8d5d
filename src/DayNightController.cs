/*
 * Runs a day-night cycle. A cycle time advances each frame and is turned into a 0-to-1 day
 * fraction plus a world hour and minute. That fraction samples the city or county gradients for
 * ambient light, fog, sun color, skybox blend and building light emission. Rain fades in fog and
 * darkens the sun through a separate ramp. Awake must cache the player settings and game mode
 * before Start's Initialize uses them, and the skybox is swapped for a per-instance copy that
 * OnDestroy removes.
 */
using System;
using UnityEngine;

public class DayNightController : MonoBehaviour
{
    public Action<bool> TurnLight;
    /// <summary>
    /// Tracks whether night lights were last reported as on, so that TurnLight fires only when the
    /// state changes.
    /// </summary>
    bool isLightTurnedOn = false;
    public bool IsLightTurnedOn => isLightTurnedOn;

    public BUSSIDRain rainManager;
    public BUSSIDLightning lightningManager;
    public float currentCycleTime;

    public int worldTimeHour;
    public int minutes;
    public float dayCycleLength = 1440;
    float timePerHour = 0f;

    float rainFogForce = 0f;
    BusSimulator.Core.GameSettings _playerSettings;
    BusSimulator.Modules.GameMode _gameMode;

    [Range(0f, 1f)]
    public float fullDayDelta = 0f;
    public DayNightSettings settings;
    DayNightSettings.GradientSettings currentGradientSettings;
    Material sourceSkyboxMaterial;

    public void Initialize()
    {
        timePerHour = settings.dayCycleLength / settings.hoursPerDay;

        // A saved position and route resume the saved cycle time; otherwise a start hour is
        // chosen. Example with a 1440 cycle and 24 hours: hour 10 gives 60 per hour, a cycle time
        // of 600 and a day fraction of about 0.417.
        if (_gameMode.LastState.worldPosition != Vector3.zero && _gameMode.LastRoute.trackIndex != JsonDatabase.GameplayData.EMPTY_INT)
        {
            currentCycleTime = _gameMode.LastState.cycleTime;
            if (_gameMode.LastState.fullDayDelta <= 0f)
            {
                // Saves that have no stored fraction derive it from the cycle time.
                fullDayDelta = currentCycleTime / settings.dayCycleLength;
            }
            else
            {
                fullDayDelta = _gameMode.LastState.fullDayDelta;
            }
        }
        else
        {
            if (_playerSettings.morningSchedule)
                worldTimeHour = settings.initialDayHour;
            else
                worldTimeHour = settings.initialNightHour;

            currentCycleTime = worldTimeHour * timePerHour;

            fullDayDelta = currentCycleTime / settings.dayCycleLength;
        }

        sourceSkyboxMaterial = RenderSettings.skybox;
        // Working on a copy keeps the SetFloat calls in Update from changing the shared skybox
        // asset.
        RenderSettings.skybox = new Material(sourceSkyboxMaterial);
    }

    private void Awake()
    {
        _playerSettings = GameController.Instance.player.settings;
        _gameMode = GameController.Instance.gameMode;
    }
    void Start()
    {
        Initialize();
    }
    void OnDestroy()
    {
        // Only the copy made in Initialize is destroyed, and the original skybox is put back.
        if (Application.isPlaying && sourceSkyboxMaterial && RenderSettings.skybox != sourceSkyboxMaterial)
        {
            Destroy(RenderSettings.skybox);
            RenderSettings.skybox = sourceSkyboxMaterial;
        }
    }
    void Update()
    {
        if (!settings.isUpdating)
            return;

        // Rain fog ramps at 0.2 per second, so it takes five seconds to fade fully in or out.
        if (rainManager == null || rainManager.hasStopped)
            rainFogForce = Mathf.Max(0f, rainFogForce - Time.deltaTime * 0.2f);
        else
            rainFogForce = Mathf.Min(1f, rainFogForce + Time.deltaTime * 0.2f);

        //Update Cycle Time
        if (settings.runTime)
        {
            currentCycleTime += Time.deltaTime * settings.timeSpeed;
            // Wrapping keeps the cycle time within one day.
            currentCycleTime = currentCycleTime % settings.dayCycleLength;
            // With the time cycle off, the clock still runs but the lighting fraction stays where
            // it is.
            if (_playerSettings.timeCycle)
            {
                fullDayDelta = currentCycleTime / settings.dayCycleLength;
            }
        }
        else
        {
            // With runTime off, the fraction set in the inspector drives the clock instead.
            currentCycleTime = fullDayDelta * settings.dayCycleLength;
        }

        //Update World Time (Hour)
        UpdateWorldTime();

        if (GameController.Instance.isPlayerInCounty)
            currentGradientSettings = settings.countySettings;
        else
            currentGradientSettings = settings.citySettings;

        //Update Ambient Lights
        float lerpValue = Mathf.Clamp01(fullDayDelta);
        RenderSettings.ambientLight = Color.Lerp(currentGradientSettings.ambientColorGradient.Evaluate(lerpValue), Color.white, lightningManager.ambientFlash);


        //Update Fog Color 
        float skyboxBlend = currentGradientSettings.backgroundNightGradient.Evaluate(lerpValue).a;
        // Night darkens the rain fog color; a blend of 1 leaves 30% of it.
        float fogScale = 1.0f - skyboxBlend * 0.7f;
        Color rainFog = currentGradientSettings.rainFog;
        rainFog.r *= fogScale;
        rainFog.g *= fogScale;
        rainFog.b *= fogScale;
        RenderSettings.fogColor = Color.Lerp(currentGradientSettings.fogColorGradient.Evaluate(lerpValue), rainFog, rainFogForce);


        //Update Directional Light
        Sun.SetColor(currentGradientSettings.sunColorGradient.Evaluate(lerpValue) * (1f - (rainFogForce * 0.7f)));


        RenderSettings.skybox.SetFloat("_Blend", skyboxBlend);
        RenderSettings.skybox.SetFloat("_Blend2", rainFogForce);


        //Update Emission of Buildings
        float emissionIntensity = currentGradientSettings.nightLightsGradient.Evaluate(lerpValue).a;
        PlanarLightmap.SetLightsIntensity(emissionIntensity);

        //Turnlight callback
        bool isLightOn = (emissionIntensity > 0.01f);
        // isLightTurnedOn is set to the current state after this block, even when no TurnLight
        // listener is attached.
        if (isLightOn)
        {
            if (!isLightTurnedOn)
            {
                if (TurnLight != null)
                {
                    TurnLight(true);
                    isLightTurnedOn = true;
                }
            }
        }
        else if (isLightTurnedOn)
        {
            if (TurnLight != null)
            {
                TurnLight(false);
                isLightTurnedOn = false;
            }
        }

        isLightTurnedOn = isLightOn;
    }

    void UpdateWorldTime()
    {
        if (float.IsNaN(timePerHour) || timePerHour <= 0f)
            timePerHour = settings.dayCycleLength / settings.hoursPerDay;

        // The result is always in 0..23. Example: cycle time 630 of 1440 gives floor(10.5) = 10,
        // 10 % 24 = 10.
        worldTimeHour = (int)(Mathf.Floor((currentCycleTime / settings.dayCycleLength) * settings.hoursPerDay) % settings.hoursPerDay);

        // With timePerHour 60 the scale is 1, so cycle time 630.5 gives 630.5 % 60 = 30 minutes.
        minutes = (int)Mathf.Floor((currentCycleTime * (60 / timePerHour)) % 60);
    }
}
