/*
 * Stores day-night cycle parameters as a project asset. It holds timing values and two sets of
 * gradients, one for the city and one for the county, which DayNightController samples by day
 * fraction.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DayNightSettings", menuName = "BusGame/DayNightSettings")]
[System.Serializable]
public class DayNightSettings : ScriptableObject
{
    public GradientSettings citySettings;
    public GradientSettings countySettings;

    [Header("Enable/disable entire update")]
    public bool isUpdating = true;

    [Header("Disable this to change current day time from inspector")]
    public bool runTime = true;


    [Header("Full day lenght in seconds")]
    public float dayCycleLength = 1440;
    /// <summary>
    /// Used with dayCycleLength to get seconds per hour, for example 1440 / 24 = 60.
    /// </summary>
    public int hoursPerDay = 24;

    [Header("First travel start will use this as initial time")]
    public int initialDayHour = 10;
    public int initialNightHour = 20;

    /// <summary>
    /// Multiplies the real time added to the cycle each frame; at 60, a 1440-second day passes in
    /// 24 seconds.
    /// </summary>
    [Range(0, 200)]
    public float timeSpeed = 1;

    public DayNightSettings()
    {

    }

    /// <summary>
    /// Copies every timing value except isUpdating. It creates new GradientSettings objects, but
    /// their gradients still refer to the same Gradient instances as the source.
    /// </summary>
    public void Copy(DayNightSettings other)
    {
        this.runTime = other.runTime;
        this.dayCycleLength = other.dayCycleLength;
        this.hoursPerDay = other.hoursPerDay;
        this.initialDayHour = other.initialDayHour;
        this.initialNightHour = other.initialNightHour;
        this.timeSpeed = other.timeSpeed;

        citySettings = new GradientSettings();
        citySettings.Copy(other.citySettings);

        countySettings = new GradientSettings();
        countySettings.Copy(other.countySettings);
    }

    [System.Serializable]
    public class GradientSettings
    {
        [Header("Any gradient used by day time cycle")]
        [Header("left side is 00 hour and right 24")]
        public Gradient ambientColorGradient;
        public Gradient sunColorGradient;

        [Header("Only alpha will be used from night lights gradient as intensity")]
        public Gradient nightLightsGradient;
        public Gradient fogColorGradient;
        /// <summary>
        /// Fog color blended in as rain increases, which the controller darkens at night.
        /// </summary>
        public Color rainFog;

        [Header("Only alpha will be used for background blend")]
        public Gradient backgroundNightGradient;


        public GradientSettings()
        {

        }

        public void Copy(GradientSettings other)
        {
            this.ambientColorGradient = other.ambientColorGradient;
            this.sunColorGradient = other.sunColorGradient;
            this.nightLightsGradient = other.nightLightsGradient;
            this.fogColorGradient = other.fogColorGradient;
            this.rainFog = other.rainFog;
            this.backgroundNightGradient = other.backgroundNightGradient;
        }
    }
}
