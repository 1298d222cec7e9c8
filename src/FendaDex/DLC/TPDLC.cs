/*
 * Locates and loads DLC asset bundles. IsDLCOnDisk looks for a DLC's store-scoped JSON metadata
 * file. Fetch wraps the caller's callback so OnFetchAssetBundle also sees each bundle.
 * DeleteFromCache uses cached metadata to request the bundle before removing the metadata file.
 * localPath chooses streaming assets or another root, and only debug builds can change it.
 */
using System;
using System.IO;
using FendaDex;
using UnityEngine;
using UnityEngine.Networking;

namespace FendaDex.DLC
{
    public class TPDLC : TPSingleton<TPDLC>
    {
        private static string _localPath = string.Empty;
        public static string localPath
        {
            get
            {
                // Lazily defaults to the streaming assets path, and an empty value reverts to it
                // on the next read.
                if (string.IsNullOrEmpty(_localPath))
                {
                    _localPath = Application.streamingAssetsPath;
                }
                return _localPath;
            }
            private set
            {
                if (!TPBuildInfo.GetBuildInfo().debug)
                {
                    FenleLix.LogWarning(string.Format("[{0}] Cant set dlc local path on release builds!", (Instance.GetType().Name)));
                    return;
                }

                _localPath = value;
            }
        }

        public Action<AssetBundle> OnFetchAssetBundle;

        public static void IsDLCOnDisk(string dlcName, string variant, Action<bool> callback)
        {
            string path = Path.Combine(TPBuildInfo.GetCurrentStore().ToString(), string.Format("{0}{1}.json", dlcName, variant));

            // With the default root, the answer comes through Utils.isFileInStreamingAssets'
            // callback. Otherwise File.Exists checks localPath/store/name+variant.json directly.
            if (localPath.Equals(Application.streamingAssetsPath))
            {
                Utils.isFileInStreamingAssets(path, callback);
            }
            else
            {
                path = Utils.CombinePath(new string[]{ localPath, path });
                callback(File.Exists(path));
            }
        }

        public TPDLCRequest Fetch(string dlcName, string variant, Action<AssetBundle> callback)
        {
            // Each bundle delivered to this wrapper goes first to the caller's callback, then to
            // OnFetchAssetBundle; either may be null.
            TPDLCRequest request = new TPDLCRequest(dlcName, variant, (assetBundle) => {
                if (callback != null)
                {
                    callback(assetBundle);
                }

                if (OnFetchAssetBundle != null)
                {
                    OnFetchAssetBundle(assetBundle);
                }
            });

            return request;
        }

        public TPDLCRequest Fetch(string dlcName, Action<AssetBundle> callback)
        {
            return Fetch(dlcName, string.Empty, callback);
        }

        public void DeleteFromCache(string dlcName, string variant = "", Action callback = null)
        {
            TPDLCMetadata cachedMetadata = TPDLCMetadata.FetchFromCache(dlcName, variant);
            if (cachedMetadata == null)
            {
                if (callback != null)
                {
                    callback();
                }

                return;
            }

            // Requests the bundle by URL with ContentId parsed as a Hash128. The metadata file is
            // deleted only when that request completes.
            var createCachedAssetBundle = UnityWebRequest.GetAssetBundle(cachedMetadata.Url, Hash128.Parse(cachedMetadata.ContentId), uint.MaxValue);
            var asyncDelete = createCachedAssetBundle.SendWebRequest();
            asyncDelete.completed += (operation) => {
                cachedMetadata.DeleteFromDataPath();

                if (callback != null)
                {
                    callback();
                }
            };
        }
    }
}
