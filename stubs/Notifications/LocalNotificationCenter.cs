// Stand-in for the device's local notification service (the Android and iOS native notification plug-in: plain): it keeps and logs what it is given and never shows anything.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NativeNotifications
{
    public sealed class ScheduledNotification
    {
        public int id;
        public string title;
        public string message;
        public long secondsToTrigger;
        public string tag;
        public DateTime scheduledAt;
    }

    public static class LocalNotificationCenter
    {
        static readonly List<ScheduledNotification> pending = new List<ScheduledNotification>();

        static LocalNotificationCenter()
        {
            Engine.OnReset += Reset;
        }

        public static bool PermissionRequested { get; private set; }

        public static bool Enabled { get; private set; }

        public static IList<ScheduledNotification> Pending
        {
            get { return pending.AsReadOnly(); }
        }

        public static void Schedule(int id, string title, string message, long secondsToTrigger, string tag)
        {
            pending.RemoveAll(n => n.id == id);
            pending.Add(new ScheduledNotification
            {
                id = id,
                title = title,
                message = message,
                secondsToTrigger = secondsToTrigger,
                tag = tag,
                scheduledAt = DateTime.UtcNow
            });
            Debug.Log(string.Format("[LocalNotifications] Schedule #{0} in {1} s [{2}] \"{3}\": \"{4}\"", id, secondsToTrigger, tag, title, message));
        }

        public static void Cancel(int id)
        {
            pending.RemoveAll(n => n.id == id);
            Debug.Log("[LocalNotifications] Cancel #" + id);
        }

        public static void CancelAll()
        {
            pending.Clear();
            Debug.Log("[LocalNotifications] Cancel all");
        }

        public static void RequestPermission()
        {
            PermissionRequested = true;
            Debug.Log("[LocalNotifications] Permission requested");
        }

        public static void SetEnabled(bool enabled)
        {
            Enabled = enabled;
            Debug.Log("[LocalNotifications] Enabled: " + enabled);
        }

        static void Reset()
        {
            pending.Clear();
            PermissionRequested = false;
            Enabled = false;
        }
    }
}
