/*
 * IStoryPackage backed by a downloaded AssetBundle. Each getter asks a DLCExplorer built from the
 * bundle for an asset by file name with extension, unlike LocalStoryPackage's extensionless
 * Resources paths. No caching happens in this class.
 */
using Valroren.CityBuilding;
using Valroren.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Valroren.CityBuilding
{
    public class StoryDLC : IStoryPackage
    {
        // Paths to assets inside DLC package
		private const string CHAPTER_DLC_CONFIG = "ChapterDLCConfig.asset";
        private const string CHARACTER_POOL_PATH = "CharacterPoolConfig.asset";
        private const string BACKGROUND_DLC_CONFIG = "BGPieceList.asset";
        private const string CHANGEABLE_OBJETCS_DLC_CONFIG = "ChangeableObjectList.asset";
		
		/// <summary>
		/// Taken from the bundle itself, while packageName comes from the constructor argument, so
		/// the two can differ.
		/// </summary>
		public string AssetBundleName;
        private readonly string packageName;
        private const string RATING_DIALOG = "RatingDialog.prefab";

        private DLCExplorer dlcExplorer;

        /// <summary>
        /// assetBundle must be non-null, since its name is read here.
        /// </summary>
        public StoryDLC(AssetBundle assetBundle, string name)
        {
            dlcExplorer = new DLCExplorer(assetBundle);
            AssetBundleName = assetBundle.name;
            packageName = name;
        }

        public string GetPackageName()
        {
            return packageName;
        }
		
        public ChapterDLCConfig GetChapterDlcConfig()
        {
            return dlcExplorer.GetAsset<ChapterDLCConfig>(CHAPTER_DLC_CONFIG);
        }

        public Fungus.CharacterPoolConfig GetCharacterPoolConfig()
        {
            return dlcExplorer.GetAsset<Fungus.CharacterPoolConfig>(CHARACTER_POOL_PATH);
        }

        public BGPieceList GetBGDlcConfig()
        {
            return dlcExplorer.GetAsset<BGPieceList>(BACKGROUND_DLC_CONFIG);
        }

        public MapElementConfigsList GetChangleableObjectDlcConfig()
        {
            return dlcExplorer.GetAsset<MapElementConfigsList>(CHANGEABLE_OBJETCS_DLC_CONFIG);
        }

        public AsyncOperation GetChangeableObjectDlcConfigAsync()
        {
            return dlcExplorer.GetAssetAsync<MapElementConfigsList>(CHANGEABLE_OBJETCS_DLC_CONFIG);
        }

        public GameObject GetRatingDialogPrefab()
        {
            return dlcExplorer.GetAsset<GameObject>(RATING_DIALOG);
        }
    }
}
