// Stand-in for Firebase Remote Config (a game server: plain, in process): answers from data/Server/RemoteConfig.json, with the values of RemoteConfig.json in the servers' state folder ($GAME_SERVER_DIR or else $GAME_DATA_DIR) over them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        readonly string value;

        internal ConfigValue(string value)
        {
            this.value = value;
        }

        public string StringValue { get { return value ?? ""; } }
    }

    public class ConfigSettings
    {
        public bool IsDeveloperMode { get; set; }
    }

    public static class FirebaseRemoteConfig
    {
        static readonly Dictionary<string, string> fetched = new Dictionary<string, string>();
        static readonly Dictionary<string, string> active = new Dictionary<string, string>();

        public static ConfigSettings Settings { get; set; } = new ConfigSettings();

        public static IEnumerable<string> Keys { get { return active.Keys; } }

        static string ServerFile { get { return Path.Combine(Application.dataPath, "Server", "RemoteConfig.json"); } }

        static string StateFile { get { return Path.Combine(UnityEngine.Networking.WebServers.StateFolder, "RemoteConfig.json"); } }

        /// <summary>
        /// cacheExpiration is ignored and both files are read again on every call, whereas Firebase
        /// throttles fetches and keeps serving cached values until they expire.
        /// </summary>
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            fetched.Clear();
            foreach (var file in new[] { ServerFile, StateFile })
            {
                if (!File.Exists(file)) continue;
                foreach (var property in JObject.Parse(File.ReadAllText(file)).Properties())
                {
                    fetched[property.Name] = property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.ToString(Newtonsoft.Json.Formatting.None);
                }
            }
            Debug.Log("[FirebaseRemoteConfig] Fetched " + fetched.Count + " values");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Always returns true, whereas Firebase returns false when nothing was fetched or the
        /// fetched values were already activated.
        /// </summary>
        public static bool ActivateFetched()
        {
            active.Clear();
            foreach (var pair in fetched) active[pair.Key] = pair.Value;
            return true;
        }

        public static ConfigValue GetValue(string key)
        {
            string value;
            active.TryGetValue(key, out value);
            return new ConfigValue(value);
        }
    }
}
