/*
 * Loads assets from one AssetBundle by name and caches every result, including null for a missing
 * asset, so repeat requests skip the bundle. UnloadAll empties the cache and releases the bundle,
 * after which loads find no bundle.
 */
using System.Collections.Generic;
using FendaDex;
using UnityEngine;

namespace Valroren.Utils
{
    public class DLCExplorer
    {
        private AssetBundle assetBundle;
        private Dictionary<string, Object> loadedAssets;

        public DLCExplorer(AssetBundle assetBundle)
        {
            this.assetBundle = assetBundle;
            loadedAssets = new Dictionary<string, Object>();
        }

        public T GetAsset<T>(string assetFileName) where T : Object
        {
            // The cache is keyed by name only, so a name loaded as one type returns null through
            // as T when requested as another; a null name throws from ContainsKey.
            if (!loadedAssets.ContainsKey(assetFileName))
            {
                if (assetBundle == null)
                {
                    FenleLix.LogError("DLCExplorer: no asset bundle to load " + assetFileName);
                    return null;
                }

                T asset = assetBundle.LoadAsset<T>(assetFileName);
                if (asset == null)
                {
                    FenleLix.Log(string.Format("DLCExplorer: {0} not found in {1}", assetFileName, assetBundle.name));
                }

                loadedAssets.Add(assetFileName, asset);
            }

            return loadedAssets[assetFileName] as T;
        }

        public AsyncOperation GetAssetAsync<T>(string assetFileName) where T : Object
        {
            // Returns null both when the asset is already cached and when there is no bundle, so
            // callers must handle a null operation.
            if (loadedAssets.ContainsKey(assetFileName))
            {
                return null;
            }

            if (assetBundle == null)
            {
                FenleLix.LogError("DLCExplorer: no asset bundle to load " + assetFileName);
                return null;
            }

            AssetBundleRequest request = assetBundle.LoadAssetAsync<T>(assetFileName);
            request.completed += (operation) =>
            {
                if (request.asset == null)
                {
                    FenleLix.Log(string.Format("DLCExplorer: {0} not found in {1}", assetFileName, assetBundle != null ? assetBundle.name : string.Empty));
                }

                // GetAsset or another async load may have cached the name meanwhile; this check
                // keeps Add from throwing on a duplicate key.
                if (!loadedAssets.ContainsKey(assetFileName))
                {
                    loadedAssets.Add(assetFileName, request.asset);
                }
            };

            return request;
        }

        public void UnloadAll()
        {
            loadedAssets.Clear();

            if (assetBundle != null)
            {
                // Passing true also unloads objects already loaded from the bundle.
                assetBundle.Unload(true);
                assetBundle = null;
            }
        }
    }
}
