// Stand-in for Fabric's Answers analytics: records each logged event in a static list.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric.Answers
{
    public static class Answers
    {
        /// <summary>One logged event: the method ("LogCustom", "LogLevelStart", "LogLevelEnd"), its name and attributes.</summary>
        public class Entry
        {
            public string method;
            public string name;
            public double? score;
            public bool? success;
            public Dictionary<string, object> attributes;
        }

        /// <summary>Stand-in only: every event logged so far.</summary>
        public static readonly List<Entry> StandInLog = new List<Entry>();

        static Answers()
        {
            StandIn.OnReset += () => StandInLog.Clear();
        }

        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            StandInLog.Add(new Entry { method = "LogCustom", name = eventName, attributes = customAttributes });
        }

        public static void LogLevelStart(string levelName, Dictionary<string, object> customAttributes = null)
        {
            StandInLog.Add(new Entry { method = "LogLevelStart", name = levelName, attributes = customAttributes });
        }

        public static void LogLevelEnd(string levelName, double? score = null, bool? success = null, Dictionary<string, object> customAttributes = null)
        {
            StandInLog.Add(new Entry { method = "LogLevelEnd", name = levelName, score = score, success = success, attributes = customAttributes });
        }
    }
}
