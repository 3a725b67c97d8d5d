/*
 * Serializable vehicle entry holding an id and a frequency, with a copy constructor that
 * duplicates both fields.
 */
using System;
using UnityEngine;
using BusSimulator.Core;

namespace BusSimulator.Core
{
    [System.Serializable]
    public class Vehicle
    {
        public string vehicleId;
        public int frequency;

        public Vehicle()
        {
        }

        public Vehicle(Vehicle vehicle)
        {
            this.vehicleId = vehicle.vehicleId;
            this.frequency = vehicle.frequency;
        }
    }
}
