/*
 * IStoryPackage backed by Resources. Each asset path is the package name used as a folder plus a
 * fixed asset name; for example, package "Story1" reads "Story1/ChapterDLCConfig". Synchronous
 * loads go through a per-instance cache keyed by path, so a path already cached is not loaded
 * again. The async variant fills the same cache once its request completes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valroren.CityBuilding
{
    public class LocalStoryPackage : IStoryPackage
    {
        private string baseFolder;
        private string packageName;

        private const string CHAPTER_DLC_CONFIG = "/ChapterDLCConfig";
        private const string CHARACTER_POOL_PATH = "/CharacterPoolConfig";
        private const string BACKGROUND_DLC_CONFIG = "/BGPieceList";
        private const string CHANGEABLE_OBJETCS_DLC_CONFIG = "/ChangeableObjectList";
        private const string RATING_DIALOG = "/RatingDialog";

        private Dictionary<string, Object> loadedAssets;


        public LocalStoryPackage(string packageName)
        {
            baseFolder = packageName;
            this.packageName = packageName;
            loadedAssets = new Dictionary<string, Object>();
        }

        public string GetPackageName()
        {
            return packageName;
        }

        public ChapterDLCConfig GetChapterDlcConfig()
        {
            return LoadAsset<ChapterDLCConfig>(baseFolder + CHAPTER_DLC_CONFIG);
        }

        public Fungus.CharacterPoolConfig GetCharacterPoolConfig()
        {
            return LoadAsset<Fungus.CharacterPoolConfig>(baseFolder + CHARACTER_POOL_PATH);
        }

        public BGPieceList GetBGDlcConfig()
        {
            return LoadAsset<BGPieceList>(baseFolder + BACKGROUND_DLC_CONFIG);
        }

        public MapElementConfigsList GetChangleableObjectDlcConfig()
        {
            return LoadAsset<MapElementConfigsList>(baseFolder + CHANGEABLE_OBJETCS_DLC_CONFIG);
        }

        public AsyncOperation GetChangeableObjectDlcConfigAsync()
        {
            return LoadAssetAsync<MapElementConfigsList>(baseFolder + CHANGEABLE_OBJETCS_DLC_CONFIG);
        }

        /// <summary>
        /// True only after a load has stored the path; a pending async request does not count.
        /// </summary>
        public bool IsAssetAtCache(string assetPath)
        {
            return loadedAssets.ContainsKey(assetPath);
        }

        public GameObject GetRatingDialogPrefab()
        {
            return LoadAsset<GameObject>(baseFolder + RATING_DIALOG);
        }

        private AsyncOperation LoadAssetAsync<T>(string path) where T : Object
        {
            // Returns null when the path is already cached, so callers must handle a null
            // operation.
            if (!loadedAssets.ContainsKey(path))
            {
                var handle = Resources.LoadAsync<T>(path);
                // Polls until the request is done, then stores the asset using indexer assignment.
                // This overwrites any entry that LoadAsset added while the request was pending
                // instead of throwing on a duplicate key.
                FendaDex.TPTimer.RunWhenCondition(
                    () => handle.isDone,
                    () =>
                    {
                        var item = handle.asset;
                        loadedAssets[path] = item;
                    });

                return handle;
            }

            return null;
        }

        private T LoadAsset<T>(string path) where T : Object
        {
            // A missing asset is cached as null as well, so it is not retried and the cast returns
            // null.
            if (!loadedAssets.ContainsKey(path))
            {
                var item = Resources.Load<T>(path);
                loadedAssets.Add(path, item);
            }

            return (T)loadedAssets[path];
        }
    }
}
