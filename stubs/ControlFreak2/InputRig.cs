// Stand-in for ControlFreak2's InputRig: holds the axis scales, switch states and tilt settings the game sets; no touch processing.
using System.Collections.Generic;
using UnityEngine;

namespace ControlFreak2
{
    public class InputRig : MonoBehaviour
    {
        public class AxisConfig
        {
            public string name;
            public float scale = 1;
        }

        public class Touch
        {
            public int fingerId;
            public Vector2 position;
            public TouchPhase phase;
        }

        public class TiltConfig
        {
            public TiltState tiltState = new TiltState();
        }

        public TiltConfig tilt = new TiltConfig();

        readonly List<AxisConfig> axes = new List<AxisConfig>();
        readonly Dictionary<string, bool> switches = new Dictionary<string, bool>();

        void OnEnable()
        {
            if (CF2Input.activeRig == null) CF2Input.activeRig = this;
        }

        void OnDisable()
        {
            if (CF2Input.activeRig == this) CF2Input.activeRig = null;
        }

        internal AxisConfig FindAxisConfig(string name)
        {
            return axes.Find(a => a.name == name);
        }

        /// <summary>The named axis; the rig holds one for every name asked for.</summary>
        public AxisConfig GetAxisConfig(string name)
        {
            int id = -1;
            return GetAxisConfig(name, ref id);
        }

        /// <summary>As GetAxisConfig(name); cachedId keeps the axis's index between calls.</summary>
        public AxisConfig GetAxisConfig(string name, ref int cachedId)
        {
            if (cachedId >= 0 && cachedId < axes.Count && axes[cachedId].name == name) return axes[cachedId];
            cachedId = axes.FindIndex(a => a.name == name);
            if (cachedId < 0)
            {
                axes.Add(new AxisConfig { name = name });
                cachedId = axes.Count - 1;
            }
            return axes[cachedId];
        }

        public void SetSwitchState(string name, bool state)
        {
            switches[name] = state;
        }

        public bool GetSwitchState(string name)
        {
            bool state;
            return switches.TryGetValue(name, out state) && state;
        }
    }

    public class TiltState
    {
        public Vector2 analogRange;
    }
}
