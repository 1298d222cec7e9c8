/*
 * Reports which scene build index to load at startup. GetSceneToLoad returns 1, the same value as
 * TP_GAME_INITIALIZATION_SCENE_BUILD_INDEX.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FendaDex.GarroNor
{
    public class EditorStartUp
    {
        private const string SCENE_TO_LOAD_KEY = "sceneToLoad";
        /// <summary>
        /// These indices refer to the order of scenes in the build settings.
        /// </summary>
        private const int   TP_LIBRARY_INITIALIZATION_SCENE_BUILD_INDEX = 0;
        private const int   TP_GAME_INITIALIZATION_SCENE_BUILD_INDEX = 1;

        private static void SetSceneToLoadAfterPlayModeStartScene(int sceneBuildIndex)
        {
        }

        private static void SetTpInitializationSceneAsPlayModeStartScene()
        {
        }

        public static int GetSceneToLoad()
        {
            return 1;
        }
    }
}
