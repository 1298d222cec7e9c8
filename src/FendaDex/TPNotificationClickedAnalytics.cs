/*
 * Reports a notification click as "tp_notifications_clicked" with a flag for local or not, the
 * notification id and its type.
 */
namespace FendaDex
{
    public class TPNotificationClickedAnalytics : TPAnalyticsEvent
    {
        public TPNotificationClickedAnalytics(bool isLocal, string notificationId, string notificationType) : base(3)
        {
            AddParameter("is_local", isLocal);
            AddParameter("notification_id", notificationId);
            AddParameter("notification_type", notificationType);
        }

        protected override string EventName { get { return "tp_notifications_clicked"; } }
    }
}
