/*
 * Loads the build settings from the BuildInfo text resource on first use and caches them.
 * GetCurrentStore parses the store field into the Store enum, ignoring case.
 */
using UnityEngine;
using System.IO;
using FendaDex;
using FendaDex.Persistence;
using System;

namespace FendaDex
{
    public static class TPBuildInfo
    {
        private const string BUILD_INFO_FILE_NAME = "BuildInfo";

        private static BuildInfoData buildInfo;

        public static BuildInfoData GetBuildInfo()
        {
            // The first call loads and caches the data; later calls return the cached object.
            return buildInfo ?? (buildInfo = LoadAndDeserialize());
        }

        public static Store GetCurrentStore()
        {
            // Enum.Parse throws if the store string names no Store member, e.g. a misspelled
            // value.
            return (Store)Enum.Parse(typeof(Store), GetBuildInfo().store, ignoreCase: true);
        }

        private static BuildInfoData LoadAndDeserialize()
        {
            TextAsset infoText = (TextAsset) Resources.Load(BUILD_INFO_FILE_NAME, typeof (TextAsset));
            if (infoText == null)
            {
                // In the editor, a missing file yields fixed values with store "google" and every
                // flag off. A player build logs the problem and throws FileNotFoundException.
                if (Application.isEditor)
                {
                    FenleLix.Log("Returning dummy buildinfo data");
                    return new BuildInfoData
                    {
                        buildName = "test",
                        store = "google",
                        serverEnvironment = "dev",
                        debug = false,
                        debugTools = false,
                        assertions = false,
                        dummyIAP = false,
                        dummyAds = false
                    };
                }
                else
                {
                    FenleLix.LogError("TPBuildInfo: Text File not find.");
                    throw new FileNotFoundException("TPBuildInfo: Text File not find.");
                }
            }

            string jsonString = infoText.text;
            var buildInfoData = TPObjectSerializer.Instance.DeserializeFromJson<BuildInfoData>(jsonString);
            FenleLix.Log($"BuildInfo: {JsonUtility.ToJson(buildInfoData, true)}");
            return buildInfoData;
        }
    }
}
