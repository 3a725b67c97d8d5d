// Stand-in for Unity's Input, KeyCode and Touch: one input state that the host or a test sets (StandInSet*), read as a player's input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        // A held key or button, and the frame in which it last went down or up (seen as Down/Up in the frame after).
        static readonly HashSet<string> held = new HashSet<string>();
        static readonly Dictionary<string, int> changedAt = new Dictionary<string, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchState = new Touch[0];

        static Input() { StandIn.OnReset += Clear; }
        static void Clear()
        {
            held.Clear(); changedAt.Clear(); axes.Clear(); touchState = new Touch[0];
            mousePosition = Vector3.zero; acceleration = Vector3.zero;
        }

        /// <summary>Stand-in only: presses (true) or releases (false) a key; GetKeyDown/GetKeyUp see it in the next frame only.</summary>
        public static void StandInSetKey(KeyCode key, bool down) => Set("key:" + key, down);
        /// <summary>Stand-in only: a named axis's value (GetAxis/GetAxisRaw).</summary>
        public static void StandInSetAxis(string axisName, float value) => axes[axisName] = Mathf.Clamp(value, -1f, 1f);
        /// <summary>Stand-in only: the fingers on the screen now, with the phases given.</summary>
        public static void StandInSetTouches(params Touch[] touches) => touchState = touches ?? new Touch[0];

        static void Set(string id, bool down)
        {
            if (held.Contains(id) == down) return;
            if (down) held.Add(id); else held.Remove(id);
            changedAt[id] = Time.frameCount;
        }
        static bool Edge(string id, bool down) => held.Contains(id) == down && changedAt.TryGetValue(id, out int f) && f == Time.frameCount - 1;
        public static bool GetKeyDown(KeyCode key) => Edge("key:" + key, true);
        public static bool GetKeyUp(KeyCode key) => Edge("key:" + key, false);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static Vector3 mousePosition { get; private set; }
        public static Vector3 acceleration { get; private set; }
        public static int touchCount => touchState.Length;
        public static Touch GetTouch(int index) => touchState[index];
    }
}
