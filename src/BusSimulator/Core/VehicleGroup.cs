/*
 * Serializable named group of vehicles. The copy constructor builds a new Vehicle for each entry,
 * so the copy's list and its items are independent of the source. The source's Vehicles list must
 * not be null.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using BusSimulator.Core;
namespace BusSimulator.Core
{
    [System.Serializable]
    public class VehicleGroup
    {
        public string GroupId;
        public List<Vehicle> Vehicles = new List<Vehicle>();

        public VehicleGroup()
        {
        }

        public VehicleGroup(VehicleGroup vehicleGroup)
        {
            this.GroupId = vehicleGroup.GroupId;

            if (this.Vehicles == null)
            {
                this.Vehicles = new List<Vehicle>();
            }

            // Entries are appended after anything already in the list. Each one is a fresh Vehicle
            // rather than a shared reference.
            for (int i = 0; i < vehicleGroup.Vehicles.Count; i++)
            {
                Vehicle vehicle = new Vehicle(vehicleGroup.Vehicles[i]);
                this.Vehicles.Add(vehicle);
            }
        }
    }
}
