/*
 * Reports a DLC content failure as "tp_dlc_content_error" with the DLC name, request id and
 * reason, all as strings.
 */
namespace FendaDex.TPDefaultAnalyticsEvents
{
	public class TPDLCContentErrorAnalytics : TPAnalyticsEvent
	{
		public TPDLCContentErrorAnalytics(string dlcName, string dlcRequestId, string reason) : base(3)
		{
			AddParameter("dlc_name", dlcName);
			AddParameter("dlc_request_id", dlcRequestId);
			AddParameter("reason", reason);
		}

		protected override string EventName { get { return "tp_dlc_content_error"; } }
	}
}
