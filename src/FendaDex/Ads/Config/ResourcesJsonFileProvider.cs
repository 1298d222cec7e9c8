/*
 * Loads the ad configuration JSON from a Resources text asset and calls back at once, passing null
 * when the asset is missing.
 */
using System;
using UnityEngine;

namespace FendaDex.Ads.Config
{
    internal class ResourcesJsonFileProvider : IJsonFileProvider
    {
        private const string AD_CONFIG_PATH = "TPAds/AdConfig";

        public void GetJsonContent(Action<string> callback)
        {
            TextAsset configFile = Resources.Load<TextAsset>(AD_CONFIG_PATH);
            callback(configFile == null ? null : configFile.text);
        }
    }
}
