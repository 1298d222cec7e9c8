/*
 * Reports a DLC content download with its name, size, time, HTTP status and last progress; float
 * arguments go through the double AddParameter overload.
 */
namespace FendaDex.TPDefaultAnalyticsEvents
{
	public class TPDLCContentDownloadAnalytics : TPAnalyticsEvent
	{
		public TPDLCContentDownloadAnalytics(string dlcName, float dlcSize, float downloadTime, string httpStatus, float lastProgress) : base(5)
		{
			AddParameter("dlc_name", dlcName);
			AddParameter("dlc_size", dlcSize);
			AddParameter("download_time", downloadTime);
			AddParameter("http_status", httpStatus);
			AddParameter("last_progress", lastProgress);
		}

		protected override string EventName { get { return "tp_dlc_content_download"; } }
	}
}
