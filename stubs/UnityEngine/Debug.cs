// Stand-in for Unity's Debug: log lines go to stderr only when BUS_LOG=1; exceptions are counted for the host and the tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>Stand-in for Unity's ILogger: only the switch the code sets.</summary>
    public class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        static readonly bool toStderr = Environment.GetEnvironmentVariable("BUS_LOG") == "1";
        public static Logger logger { get; } = new Logger();
        /// <summary>Stand-in only: the exceptions logged since the last Reset (from scripts' messages and coroutines).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        static void Write(LogType type, object message)
        {
            Application.RaiseLog(message?.ToString() ?? "Null", type);
            if (toStderr && logger.logEnabled) Console.Error.WriteLine((type == LogType.Log ? "" : type + ": ") + (message ?? "Null"));
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) { Exceptions.Add(exception); Write(LogType.Exception, exception); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }
}
