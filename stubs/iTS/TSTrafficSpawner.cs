// Stand-in for iTS traffic's TSTrafficSpawner: holds the car list, amounts and manager the game sets; spawns nothing.
using System;
using UnityEngine;

public class TSTrafficSpawner : MonoBehaviour
{
    /// <summary>A car prefab and how often it is picked.</summary>
    [Serializable]
    public class TSSpawnVehicles
    {
        public GameObject cars;
        public int frequency = 1;
    }

    public TSMainManager manager;
    public TSSpawnVehicles[] cars = new TSSpawnVehicles[0];
    public int amount;
    public int totalAmountOfCars;

    /// <summary>True once InitializeOnAwake has run.</summary>
    public bool initialized;

    public void InitializeOnAwake()
    {
        initialized = true;
    }
}
