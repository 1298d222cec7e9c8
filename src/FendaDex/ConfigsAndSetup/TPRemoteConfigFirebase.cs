/*
 * Remote config backed by Firebase Remote Config. Initialize starts a fetch. On success it
 * activates the fetched values and raises OnCompleteFetch; failure or cancellation only logs a
 * warning and raises nothing. Lookups read whatever values are active at the time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Firebase.RemoteConfig;

namespace FendaDex.ConfigsAndSetup
{
    public class TPRemoteConfigFirebase : IRemoteConfigSystem
    {
        private const string LOG_TAG = "[TPRemoteConfigFirebase] ";

        public event EventHandler OnCompleteFetch;

        public void Initialize()
        {
            // A zero cache expiration asks for fresh values on each call. With
            // ExecuteSynchronously, the continuation and the OnCompleteFetch handlers run on
            // whichever thread completes the fetch task.
            FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero).ContinueWith(task =>
            {
                if (task.IsFaulted || task.IsCanceled)
                {
                    FenleLix.LogWarning(LOG_TAG + "Fetch failed");
                    return;
                }
                FirebaseRemoteConfig.ActivateFetched();
                FenleLix.Log(LOG_TAG + "Fetch complete");
                if (OnCompleteFetch != null)
                {
                    OnCompleteFetch(this, EventArgs.Empty);
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        public bool HasKeyValue(string key)
        {
            return FirebaseRemoteConfig.Keys.Contains(key);
        }

        public string GetStringValue(string key)
        {
            return FirebaseRemoteConfig.GetValue(key).StringValue;
        }

        public void SetDeveloperMode()
        {
            FirebaseRemoteConfig.Settings = new ConfigSettings { IsDeveloperMode = true };
        }
    }
}
