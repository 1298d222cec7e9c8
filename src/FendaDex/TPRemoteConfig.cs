/*
 * Answers config lookups by merging values from remote config systems with defaults loaded from
 * resources. Initialize loads the defaults, registers a TPRemoteConfigFirebase system while
 * playing, and starts a timeout timer. Whichever comes first, fetch completion or the timer, marks
 * the component initialized, sets the experiment user properties and raises
 * FinishedInitialization, and this happens once. GetValue asks the systems in order, completes a
 * non-empty remote value with its default through RemoteConfigFallbackStrategy, and otherwise
 * returns the default.
 */
using System;
using System.Collections.Generic;
using FendaDex;
using FendaDex.ConfigsAndSetup;
using FendaDex.ConfigsAndSetup.Fallback;
using FendaDex.Persistence;
using UnityEngine;

namespace FendaDex
{
    public class TPRemoteConfig : ITPAppComponent, IRemoteConfig
    {
        /// <summary>
        /// Set once by DispachFetchCompleteEvent, and used to stop a second completion from
        /// running.
        /// </summary>
        private bool initialized;

        private const float TIMEOUT_LIMIT = 10f;

        private const string DEFAULT_VALUE_ERROR = "{0} key not found in default values!";
        private const string REMOTE_FALLBACK_TO_DEFAULT_MESSAGE = "{0} key not found in remote falling back to default";
        private const string REMOTE_DESERIALIZE_TYPE_ERROR = "Cant get key {0} on {1} type!";
        private const string DESERIALIZE_VALUE_ERROR = "Cant get key {0} on {1} type!";

        private Dictionary<string, object> defaultValues;

        [Obsolete("Use TPApp.RemoteConfig instead", true)]
        public static TPRemoteConfig Instance => TPApp.IsInitialized ? (TPRemoteConfig) TPApp.RemoteConfig : null;

        public event Action FinishedInitialization;

        private bool initializing = false;

        private List<IRemoteConfigSystem> remoteConfigSystems = new List<IRemoteConfigSystem>();

        [Obsolete("Use GetDefaultValue instead", true)]
        public Dictionary<string, object> DefaultValues => defaultValues;

        public T GetValue<T>(string key) where T : new()
        {
            // An empty lookup leaves value at default(T), which the assert then reports. So does a
            // deserialized value equal to default, e.g. 0 for int.
            T value = default(T);
            string jsonValue = GetValue(key);
            if (!string.IsNullOrEmpty(jsonValue))
            {
                value = TPObjectSerializer.Instance.DeserializeFromJson<T>(jsonValue);
            }

            FenleLix.Assert(!Equals(value, default(T)), string.Format(REMOTE_DESERIALIZE_TYPE_ERROR, key, typeof(T).FullName));

            return value;
        }

        public string GetValue(string key)
        {
            // The default is read either way; TryGetDefaultValue leaves it empty when the key is
            // absent.
            string remoteValue = GetRemoteValue(key);
            TryGetDefaultValue(key, out string defaultValue);

            // Only non-empty remote text is complemented, and Complement returns it unchanged when
            // the default is empty.
            if (!string.IsNullOrEmpty(remoteValue))
            {
                remoteValue = RemoteConfigFallbackStrategy.Complement(remoteValue, defaultValue);
            }
            else
            {
                FenleLix.Log(string.Format(REMOTE_FALLBACK_TO_DEFAULT_MESSAGE, key));

                if (string.IsNullOrEmpty(defaultValue))
                {
                    FenleLix.LogError(string.Format(DEFAULT_VALUE_ERROR, key));
                }

                remoteValue = defaultValue;
            }

            return remoteValue;
        }

        public string GetDefaultValue(string key)
        {
            if (!TryGetDefaultValue(key, out string value))
            {
                FenleLix.LogError(string.Format(DEFAULT_VALUE_ERROR, key));
            }

            return value;
        }

        public string GetRemoteValue(string key)
        {
            // Systems are checked in registration order and the first that has the key wins. No
            // match gives an empty string, which GetValue treats as absent.
            foreach (var system in remoteConfigSystems)
            {
                if (system.HasKeyValue(key))
                {
                    return system.GetStringValue(key);
                }
            }

            return string.Empty;
        }

        public void SetDeveloperMode()
        {
            foreach (var system in remoteConfigSystems)
            {
                system.SetDeveloperMode();
            }
        }

        private bool TryGetDefaultValue(string key, out string value)
        {
            // Requires Initialize to have run, since defaultValues is assigned there. Stored
            // defaults are strings, so Convert.ToString hands them back unchanged.
            value = string.Empty;

            if (!defaultValues.ContainsKey(key))
            {
                return false;
            }

            value = Convert.ToString(defaultValues[key]);
            return true;
        }

        private const int MAX_EXPERIMENTS = 4;
        private const string EXPERIMENT_KEY_TEMPLATE = "experiment_{0}";

        private void SetExperimentUserProperty()
        {
            // Sets experiment_1 through experiment_4 as user properties, using "empty" when
            // neither remote nor default supplies a value.
            for (int i = 1; i <= MAX_EXPERIMENTS; i++)
            {
                string templateKey = string.Format(EXPERIMENT_KEY_TEMPLATE, i);

                string expToken = GetValue(templateKey);
                if (string.IsNullOrEmpty(expToken))
                {
                    expToken = "empty";
                }

                TPAnalytics.Instance.SetUserProperty(templateKey, expToken);
            }
        }

        private const string TIMEOUT_WARNING = "[TPRemoteConfig] Timeout, move on.";

        private static TPStopWatch timeoutTimer;

        private void DispachFetchCompleteEvent(bool timeout)
        {
            // Whichever of timeout and fetch completion arrives second stops here.
            if (initialized)
            {
                return;
            }

            if (timeout)
            {
                FenleLix.LogWarning(TIMEOUT_WARNING);
            }

            SetExperimentUserProperty();

            // Stops the timer so a normal completion is not followed by a timeout call.
            timeoutTimer.Stop();

            initialized = true;

            FinishedInitialization?.Invoke();
        }

        private void OnFetchComplete(object sender, EventArgs e)
        {
            DispachFetchCompleteEvent(false);
        }

        void ITPAppComponent.Initialize()
        {
            // Started first, so DispachFetchCompleteEvent(true) runs after TIMEOUT_LIMIT if no
            // fetch has reported by then.
            timeoutTimer = TPTimer.RunWithDelay(TIMEOUT_LIMIT, () => {
                DispachFetchCompleteEvent(true);
            });

            defaultValues = RemoteConfigSystem.GetDefaultValues();

            if (Application.isPlaying)
            {
                var remoteConfigFirebase = new TPRemoteConfigFirebase();

                remoteConfigSystems.Add(remoteConfigFirebase);

                // The handler is attached before Initialize so a completion raised during
                // Initialize is not missed.
                remoteConfigFirebase.OnCompleteFetch += OnFetchComplete;

                remoteConfigFirebase.Initialize();
            }

            // Outside play mode no system is added, so completion is dispatched at once instead of
            // waiting for the timer.
            if (remoteConfigSystems.Count == 0)
            {
                DispachFetchCompleteEvent(false);
            }
        }

        void ITPAppComponent.Shutdown()
        {
        }

        void ITPAppComponent.NotifyAppPause()
        {
        }

        void ITPAppComponent.NotifyAppResume()
        {
        }

        void ITPAppComponent.NotifyGotFocus()
        {
        }

        void ITPAppComponent.NotifyLostFocus()
        {
        }

        void ITPAppComponent.ForcePersist()
        {
        }

        bool ITPAppComponent.Initialized()
        {
            return initialized;
        }
    }
}
