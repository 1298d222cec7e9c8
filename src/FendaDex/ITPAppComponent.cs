/*
 * Lifecycle contract: initialize, shut down, pause, resume, focus changes, forced persistence,
 * initialized check.
 */
namespace FendaDex
{
    public interface ITPAppComponent
    {
        void Initialize();

        void Shutdown();

        void NotifyAppPause();

        void NotifyAppResume();

        void NotifyGotFocus();

        void NotifyLostFocus();

        void ForcePersist();

        bool Initialized();
    }
}
