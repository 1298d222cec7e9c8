/*
 * Reports a DLC metadata download with name, request id, download time, error code and HTTP
 * status; only the time is numeric, sent as a double.
 */
namespace FendaDex.TPDefaultAnalyticsEvents
{
	public class TPDLCMetadataDownloadAnalytics : TPAnalyticsEvent
	{
		public TPDLCMetadataDownloadAnalytics(string dlcName, string dlcRequestId, float downloadTime, string errorCode, string httpStatus) : base(5)
		{
			AddParameter("dlc_name", dlcName);
			AddParameter("dlc_request_id", dlcRequestId);
			AddParameter("download_time", downloadTime);
			AddParameter("error_code", errorCode);
			AddParameter("http_status", httpStatus);
		}

		protected override string EventName { get { return "tp_dlc_metadata_download"; } }
	}
}
