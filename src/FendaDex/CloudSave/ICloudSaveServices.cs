/*
 * Cloud save contract: enable or disable services and set the user. Upload or sync through
 * promises flagged as automatic or manual, and turn interval auto-save on or off.
 */
namespace FendaDex.CloudSave
{
    using RSG;

    public interface ICloudSaveServices
    {
        bool ServicesAreEnabled { get; }

        bool IsAutoSaveEnabled { get; }

        void EnableServices();

        void DisableServices();

        void SetUserId(string userId);

        IPromise Upload(bool autoTrigger = false);

        IPromise Sync(bool autoTrigger = false);

        void EnableAutoSave(int autoSaveIntervalInSeconds);

        void DisableAutoSave();
    }
}
