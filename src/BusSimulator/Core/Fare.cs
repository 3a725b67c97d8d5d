/*
 * Serializable fare table listing, for one city, the fare and passengers per route to each
 * neighbouring city.
 */
using System;
using UnityEngine;

namespace BusSimulator.Core
{
    [System.Serializable]
    public class Fare
    {
        public string cityID;
        public Neighbor[] neighbors;

        [System.Serializable]
        public class Neighbor
        {
            public string cityID;
            public int fare;
            public int passengerPerRoute;
        }
    }
}
