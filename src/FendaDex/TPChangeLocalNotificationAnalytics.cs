/*
 * Reports a local notification setting change as "tp_change_local_notification" with the single
 * value given.
 */
namespace FendaDex
{
    using FendaDex.TPDefaultAnalyticsEvents;

    public class TPChangeLocalNotificationAnalytics : TPAnalyticsEvent
    {
        public TPChangeLocalNotificationAnalytics(string tLocalNotification) : base(1)
		{
			AddParameter("tlocal_notification", tLocalNotification);
		}

		protected override string EventName { get { return "tp_change_local_notification"; } }
    }
}
