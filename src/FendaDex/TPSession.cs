/*
 * Tracks app sessions. Initialize raises SessionStart, and resuming after a pause of at least 1800
 * seconds raises it again. The other lifecycle callbacks do nothing.
 */
using System;

namespace FendaDex
{
    internal class TPSession : ITPSession, ITPAppComponent
    {
        private const double SECONDS_TO_EXPIRE_SESSION = 1800;
        private DateTime pausedAt;

        public event EventHandler SessionStart;

        public void Initialize()
        {
            StartSession();
        }

        public void Shutdown()
        {
        }

        public void NotifyAppPause()
        {
            pausedAt = DateTime.UtcNow;
        }

        public void NotifyAppResume()
        {
            // A 29-minute pause keeps the current session, while a pause of 30 minutes or more
            // starts a new one. pausedAt holds the default DateTime until the first pause, so a
            // resume with no earlier pause also starts a session.
            if ((DateTime.UtcNow - pausedAt).TotalSeconds >= SECONDS_TO_EXPIRE_SESSION)
            {
                StartSession();
            }
        }

        public void NotifyGotFocus()
        {
        }

        public void NotifyLostFocus()
        {
        }

        public void ForcePersist()
        {
        }

        public bool Initialized()
        {
            return true;
        }

        private void StartSession()
        {
            FenleLix.Log("[TPSession] Session start");
            if (SessionStart != null)
            {
                SessionStart(this, EventArgs.Empty);
            }
        }
    }
}
