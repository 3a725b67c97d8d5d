// Stand-in for Fabric's Crashlytics: records the key-value pairs set for crash reports in a static list.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        /// <summary>Stand-in only: every SetKeyValue call so far, in order.</summary>
        public static readonly List<KeyValuePair<string, string>> StandInKeyValues = new List<KeyValuePair<string, string>>();

        static Crashlytics()
        {
            StandIn.OnReset += () => StandInKeyValues.Clear();
        }

        public static void SetKeyValue(string key, string value)
        {
            StandInKeyValues.Add(new KeyValuePair<string, string>(key, value));
        }
    }
}
