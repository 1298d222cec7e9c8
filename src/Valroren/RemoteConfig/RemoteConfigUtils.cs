/*
 * Reads config JSON from TextAssets under Resources/TPRemoteConfig. It finds the asset named after
 * the key, parses it and takes the top-level entry whose key is that same name. That entry is
 * turned back into a JSON string and deserialized to T through JsonUtils. The result is null when
 * there is no such asset or entry.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using Valroren.Utils;
using FendaDex;
using UnityEngine;

namespace Valroren.RemoteConfig
{
    public class RemoteConfigUtils
    {
        public static T GetConfig<T>(string key) where T : class
        {
            string jsonStr = GetJsonFromRemoteConfig(key);
            // A missing asset or entry stops here, so JsonUtils is never given null.
            if (jsonStr == null)
            {
                return null;
            }

            // deserialize Json string into object using JsonFx
            return JsonUtils.DeserializeObject<T>(jsonStr);
        }

        private static string GetJsonFromRemoteConfig(string configName)
        {
            string jsonString = null;

            TextAsset localConf = GetDefaultRemoteConfig(configName);
            if (localConf != null) {
                JSONNode localJson = JSON.Parse(localConf.text);
                // The loop does not break, so if an entry name appears more than once, the last
                // match wins.
                foreach(KeyValuePair<string, JSONNode> entry in localJson.AsObject) {
                    if (entry.Key.Equals(configName)) {
                        jsonString = entry.Value.ToString();
                    }
                }
            }

            return jsonString;
        }

        private static TextAsset GetDefaultRemoteConfig(string configName)
        {
            // Loads every TextAsset in the folder on each call, then picks the first one whose
            // name matches.
            TextAsset[] confs = Resources.LoadAll<TextAsset>("TPRemoteConfig");
            foreach(TextAsset conf in confs) {
                if (conf.name.Equals(configName)) {
                    return conf;
                }
            }
            return null;
        }
    }
}
