/*
 * Reports a successful cloud upload as "tp_cloud_save", with the saved file's cloud id and "auto"
 * or "manual" as the trigger.
 */
namespace FendaDex.CloudSave
{
    internal class TPCloudSaveUploadSuccessAnalytics : TPAnalyticsEvent
    {
        public TPCloudSaveUploadSuccessAnalytics(string cloudSaveID, bool autoTrigger)
            : base(2)
        {
            AddParameter("cloud_save_id", cloudSaveID);
            AddParameter("trigger", autoTrigger ? "auto" : "manual");
        }

        protected override string EventName
        {
            get { return "tp_cloud_save"; }
        }
    }
}
