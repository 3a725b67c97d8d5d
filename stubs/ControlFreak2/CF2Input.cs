// Stand-in for ControlFreak2's CF2Input: reads the engine stand-in's input state (UnityEngine.Input), with the active rig's axis scales applied.
using UnityEngine;

namespace ControlFreak2
{
    public static class CF2Input
    {
        static CF2Input()
        {
            StandIn.OnReset += () => activeRig = null;
        }

        /// <summary>The rig that was enabled first and is still enabled.</summary>
        public static InputRig activeRig { get; set; }
        public static bool GetKeyDown(KeyCode key) { return Input.GetKeyDown(key); }
        public static bool GetKeyUp(KeyCode key) { return Input.GetKeyUp(key); }

        /// <summary>The axis value, times the scale the active rig holds for that axis.</summary>
        public static float GetAxis(string name)
        {
            float value = Input.GetAxis(name);
            InputRig.AxisConfig axis = activeRig != null ? activeRig.FindAxisConfig(name) : null;
            return axis != null ? value * axis.scale : value;
        }

        public static int touchCount { get { return Input.touchCount; } }

        public static InputRig.Touch GetTouch(int i)
        {
            UnityEngine.Touch t = Input.GetTouch(i);
            return new InputRig.Touch { fingerId = t.fingerId, position = t.position, phase = t.phase };
        }
    }
}
