/*
 * Builds tp_cloud_restore_failed from an error message and a trigger value, which is sent as auto
 * or manual.
 */
namespace FendaDex.CloudSave
{
	public class TPCloudSaveRestoreFailedAnalytics : TPAnalyticsEvent
	{
		protected override string EventName { get { return "tp_cloud_restore_failed"; } }

		public TPCloudSaveRestoreFailedAnalytics(string errorMessage, bool autoTrigger)
			: base(2)
		{
			AddParameter("error", errorMessage);
			AddParameter("trigger", autoTrigger ? "auto" : "manual");
		}
	}
}
