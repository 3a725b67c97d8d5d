// Stand-in for Unity's Screen, SystemInfo, Gizmos, GUI and the Android Java bridge: values held, nothing drawn, no Android.
using System;

namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        static Screen() { StandIn.OnReset += () => { width = 1280; height = 720; fullScreen = true; sleepTimeout = SleepTimeout.SystemSetting; }; }
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// Width and height take the new values at once. In Unity the switch happens only after the
        /// current frame ends, so Screen.width and Screen.height keep the old size until then.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    /// <summary>No on-screen keyboard opens; its setting is held.</summary>
    public static class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>In megabytes; a mid-range device.</summary>
        public static int systemMemorySize => 4096;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    /// <summary>There is no Android: calls answer the default value (null, 0, false) without throwing; a static object field answers an empty Java object.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default(T);
        public T GetStatic<T>(string fieldName) => typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)(object)new AndroidJavaObject(fieldName) : default(T);
        public T CallStatic<T>(string methodName, params object[] args) => default(T);
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
