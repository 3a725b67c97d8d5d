// Stand-in for Agasper's LocalNotification: records the notifications sent and cancelled; none is ever shown.
using System.Collections.Generic;
using UnityEngine;

namespace Agasper
{
    public static class LocalNotification
    {
        public enum NotificationExecuteMode
        {
            Inexact,
        }

        public class Notification
        {
            public int id;
            public long delaySeconds;
            public string title;
            public string message;
            public Color32 bgColor;
            public bool sound;
            public bool vibrate;
            public bool lights;
            public string bigIcon;
            public NotificationExecuteMode executeMode;
        }

        /// <summary>Stand-in only: the notifications sent and not cancelled, by id.</summary>
        public static readonly Dictionary<int, Notification> StandInPending = new Dictionary<int, Notification>();

        static LocalNotification()
        {
            StandIn.OnReset += () => StandInPending.Clear();
        }

        /// <summary>
        /// Only stores the notification under its id, replacing one with the same id; unlike the
        /// plugin, which schedules an Android notification to show after delay seconds, nothing is
        /// ever scheduled or shown.
        /// </summary>
        public static void SendNotification(int id, long delay, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", NotificationExecuteMode executeMode = NotificationExecuteMode.Inexact)
        {
            StandInPending[id] = new Notification
            {
                id = id, delaySeconds = delay, title = title, message = message, bgColor = bgColor,
                sound = sound, vibrate = vibrate, lights = lights, bigIcon = bigIcon, executeMode = executeMode,
            };
        }

        public static void CancelNotification(int id)
        {
            StandInPending.Remove(id);
        }
    }
}
