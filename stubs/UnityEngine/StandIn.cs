// Stand-in for the Unity engine's player loop: not the engine, only what drives the game's scripts outside it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The stand-in's own entry: the host and the tests run frames on simulated time through it.</summary>
    public static class StandIn
    {
        static readonly Queue<Action> posted = new Queue<Action>();

        /// <summary>Runs the action at the start of the next frame (as a reply from a network would arrive).</summary>
        public static void Post(Action action)
        {
            lock (posted) posted.Enqueue(action);
        }

        /// <summary>Runs n frames.</summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Action[] now;
                lock (posted) { now = posted.ToArray(); posted.Clear(); }
                foreach (var a in now) a();
            }
        }
    }
}
