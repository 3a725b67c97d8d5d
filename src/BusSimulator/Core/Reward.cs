using System;
using UnityEngine;
using DG.Tweening;
using PlayFab;
using PlayFab.CloudScriptModels;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace BusSimulator.Core
{
    [Serializable]
    public class Reward
    {
        public int id;
        public CurrencyType type;
        public int value;

        /// <summary>
        /// A new reward has id -1, type cash and value 0 until its fields are set.
        /// </summary>
        public Reward()
        {
            id = -1;
            type = CurrencyType.money;
            value = 0;
        }
    }
}
