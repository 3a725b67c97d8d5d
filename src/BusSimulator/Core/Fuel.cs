/*
 * Serializable fuel entry pairing a fuel id with its price.
 */
using System;
using UnityEngine;

namespace BusSimulator.Core
{
    [System.Serializable]
    public class Fuel
    {
        public string id;
        public float price;
    }
}
