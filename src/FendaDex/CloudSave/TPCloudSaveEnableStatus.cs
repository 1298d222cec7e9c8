/*
 * Builds tp_cloud_save_enable_status; its status parameter is the text true or false rather than a
 * bool.
 */
namespace FendaDex.CloudSave
{
	public class TPCloudSaveEnableStatus: TPAnalyticsEvent
	{
		protected override string EventName { get { return "tp_cloud_save_enable_status"; } }

		public TPCloudSaveEnableStatus(bool enabled)
			: base(1)
		{
			AddParameter("status", enabled ? "true" : "false");
		}
	}
}
