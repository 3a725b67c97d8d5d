using System;

/// <summary>
/// One traffic density level: how often, in seconds, the automater adjusts traffic, the most cars
/// allowed in the county and in a city, and the spawner's total car count.
/// </summary>
[Serializable]
public class DensityType
{
    public float frequency;
    public int maxCountyTraffic;
    public int maxCityTraffic;
    public int totalCars;
}
