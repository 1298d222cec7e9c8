/*
 * Wraps a native notification center behind a lazily created shared instance and gates scheduling
 * on an enabled flag held in this object. Send logs the notification and forwards its fields to
 * the center, but only after EnableNotifications has set the flag. Before that, or after
 * DisableNotifications, Send drops the notification with a warning. Disabling also cancels
 * everything already scheduled before it switches the center off.
 */
using NativeNotifications;

namespace FendaDex
{
    public class TPNotificationSystem
    {
        private const string LOG_TAG = "[TPNotificationSystem] ";

        private static TPNotificationSystem _instance;

        /// <summary>
        /// Starts out false, so a new instance refuses to send anything until EnableNotifications
        /// is called.
        /// </summary>
        private bool notificationsEnabled;

        public static TPNotificationSystem instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TPNotificationSystem();
                }

                return _instance;
            }
        }

        public void Send(TPLocalNotification notification)
        {
            if (notification == null)
            {
                FenleLix.LogError(LOG_TAG + "Cannot send a null notification.");
                return;
            }

            if (!notificationsEnabled)
            {
                FenleLix.LogWarning(LOG_TAG + "Notifications are disabled, not sending #" + notification.id);
                return;
            }

            FenleLix.Log(LOG_TAG + string.Format("Send #{0} in {1} s ({2})", notification.id, notification.secondsToTrigger, notification.tag));
            LocalNotificationCenter.Schedule(notification.id, notification.title, notification.message, notification.secondsToTrigger, notification.tag);
        }

        /// <summary>
        /// Only the id reaches the center, so any notification object with the same id cancels the
        /// scheduled one. A null notification is ignored without logging.
        /// </summary>
        public void CancelNotification(TPLocalNotification notification)
        {
            if (notification == null)
            {
                return;
            }

            FenleLix.Log(LOG_TAG + "Cancel #" + notification.id);
            LocalNotificationCenter.Cancel(notification.id);
        }

        public void CleanNotifications()
        {
            FenleLix.Log(LOG_TAG + "Clean notifications");
            LocalNotificationCenter.CancelAll();
        }

        public void EnableNotifications()
        {
            notificationsEnabled = true;
            LocalNotificationCenter.SetEnabled(true);
        }

        public void DisableNotifications()
        {
            notificationsEnabled = false;
            // Clears notifications that were already scheduled, not just future sends.
            LocalNotificationCenter.CancelAll();
            LocalNotificationCenter.SetEnabled(false);
        }

        public void RequestNotificationPermission()
        {
            LocalNotificationCenter.RequestPermission();
        }
    }
}
