/*
 * Builds tp_install from device status, a resumed flag and the load time in milliseconds, the same
 * three parameters that tp_session_start sends.
 */
namespace FendaDex.Install
{
	public class TPInstallAnalytics : TPAnalyticsEvent
	{
		protected override string EventName { get { return "tp_install"; } }

		public TPInstallAnalytics(string deviceStatus, bool resumedApp, int loadingTimeInMiliseconds)
		: base (3)
		{
			AddParameter("device_status", deviceStatus);
			AddParameter("resumed_app", resumedApp);
			AddParameter("load_duration_mili", loadingTimeInMiliseconds);
		}
	}
}
