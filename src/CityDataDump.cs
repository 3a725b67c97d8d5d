/*
 * A ScriptableObject that stores a snapshot of city and vehicle group data. Clone fills it with
 * new objects built from the source arrays and lists.
 */
using UnityEngine;
using System.Collections.Generic;
using BusSimulator.Core;

public class CityDataDump : ScriptableObject
{

    [System.Serializable]
    public class CityData
    {
        public City[] cities;
        public List<VehicleGroup> vehicleGroups;
    }
    public CityData data = new CityData();

    /// <summary>
    /// Replaces any earlier contents. Each City and VehicleGroup is rebuilt through its copy
    /// constructor, so the stored array and list are new containers rather than the caller's.
    /// </summary>
    public void Clone(City[] targetCities, List<VehicleGroup> vehicleGroups)
    {
        data.cities = new City[targetCities.Length];
        for (int i = 0; i < data.cities.Length; i++)
        {
            City tc = new City(targetCities[i]);
            data.cities[i] = tc;
        }

        data.vehicleGroups = new List<VehicleGroup>();
        for (int i = 0; i < vehicleGroups.Count; i++)
        {
            VehicleGroup sourceGroup = vehicleGroups[i];
            VehicleGroup targetGroup = new VehicleGroup(sourceGroup);
            data.vehicleGroups.Add(targetGroup);
        }    
    }

}
