/*
 * Base for remote config types, where T is the derived class itself. The static GetConfig
 * overloads fetch a JSON string from TPApp.RemoteConfig by key, deserialize it and assert that the
 * result is not null.
 */
using FendaDex;
using Valroren.Utils;

namespace Valroren.RemoteConfig
{
    public class GenericRemoteConfig<T> where T : class
    {
        public static T GetConfig()
        {
            // Uses the type name as the key, so
            // GenericRemoteConfig<LocalNotificationsRemoteConfig>.GetConfig() reads the key
            // LocalNotificationsRemoteConfig.
            return GetConfig(typeof(T).Name);
        }

        protected static T GetConfig(string key)
        {
            return GetConfig<T>(key);
        }

        protected static TConfig GetConfig<TConfig>(string key) where TConfig : class
        {
            string defaultJson = TPApp.RemoteConfig.GetValue(key);
            TConfig defaultObject = JsonUtils.DeserializeObject<TConfig>(defaultJson);
            // The message names the target type, for example "LivesRemoteConfig: Default json is
            // invalid!".
            FenleLix.Assert(defaultObject != null, string.Format("{0}: Default json is invalid!", typeof(TConfig).Name));
            return defaultObject;
        }
    }
}
