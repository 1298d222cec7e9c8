/*
 * Reports a failed cloud upload as "tp_cloud_save_failed", with the error message and "auto" or
 * "manual" for how the upload was triggered.
 */
namespace FendaDex.CloudSave
{
    public class TPCloudSaveUploadFailedAnalytics : TPAnalyticsEvent
    {
        public TPCloudSaveUploadFailedAnalytics(string errorMessage, bool autoTrigger)
            : base(2)
        {
            AddParameter("error", errorMessage);
            AddParameter("trigger", autoTrigger ? "auto" : "manual");
        }

        protected override string EventName
        {
            get { return "tp_cloud_save_failed"; }
        }
    }
}
