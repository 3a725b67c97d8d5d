using System;
using UnityEngine;

namespace Host
{
    /// <summary>The start: does the engine's part for the main scene.</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            StandIn.RunFrames(1);
            Console.WriteLine("started");
        }
    }
}
