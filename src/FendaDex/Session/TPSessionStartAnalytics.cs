/*
 * Builds tp_session_start with the same device status, resumed flag and load-milliseconds
 * parameters as tp_install; only the event name tells them apart.
 */
namespace FendaDex.Session
{
	public class TPSessionStartAnalytics : TPAnalyticsEvent
	{
		protected override string EventName { get { return "tp_session_start"; } }

		public TPSessionStartAnalytics(string deviceStatus, bool resumedApp, int loadingTimeInMiliseconds)
		: base (3)
		{
			AddParameter("device_status", deviceStatus);
			AddParameter("resumed_app", resumedApp);
			AddParameter("load_duration_mili", loadingTimeInMiliseconds);
		}
	}
}
