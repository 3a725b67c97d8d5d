// Stand-in for Unity's Application: an Android player whose data folder comes from BUS_DATA_PATH; OpenURL and Quit are recorded, and Quit writes PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsEditor = 7, Android = 11, IPhonePlayer = 8, LinuxPlayer = 13 }
    public enum SystemLanguage { English = 10, Indonesian = 20, Unknown = 42 }

    public static class Application
    {
        static string dataFolder;

        /// <summary>BUS_DATA_PATH, else &lt;temp&gt;/bus-data; created if missing. StandIn.Reset sets it.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataFolder == null) SetDataPath(Environment.GetEnvironmentVariable("BUS_DATA_PATH"));
                return dataFolder;
            }
        }
        internal static void SetDataPath(string path)
        {
            if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "bus-data");
            Directory.CreateDirectory(path);
            dataFolder = path;
        }
        public static string version { get; set; } = "1.0";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Stand-in only: every URL the code asked to open, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>Stand-in only: set when the code (or the host, as its run ends) called Quit.</summary>
        public static bool QuitRequested { get; private set; }

        public static void OpenURL(string url) => OpenedUrls.Add(url);
        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            StandIn.SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);

        internal static void Reset()
        {
            OpenedUrls.Clear();
            QuitRequested = false;
            targetFrameRate = -1;
            logMessageReceived = null;
        }
    }
}
