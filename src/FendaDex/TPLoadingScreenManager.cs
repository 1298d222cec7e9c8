/*
 * Loads scenes asynchronously behind a loading screen that persists across the load. LoadScene
 * shows an instance of the given prefab and starts a coroutine on a hidden persistent runner. The
 * coroutine waits until TPApp is initialized and a minimum real time has passed, then loads the
 * scene and hides the screen. Only one load runs at a time, and the last prefab used is remembered
 * so WaitScreen can show the same screen by itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FendaDex
{
    public static class TPLoadingScreenManager
    {
        private const string LOG_TAG = "[TPLoadingScreenManager] ";
        private static LoadingScreenBase lastPrefab;
        private static LoadingScreenBase currentScreen;
        private static Runner runner;

        public static bool IsLoading { get; private set; }

        public static void LoadScene(string sceneName, LoadingScreenBase loadingScreenPrefab, float minimumTime)
        {
            if (IsLoading)
            {
                FenleLix.LogWarning(LOG_TAG + "Already loading a scene, ignoring " + sceneName);
                return;
            }
            IsLoading = true;
            ShowScreen(loadingScreenPrefab);
            GetRunner().StartCoroutine(LoadRoutine(sceneName, minimumTime));
        }

        /// <summary>
        /// Returns null if no prefab has ever been shown. If a screen is already up, that instance
        /// is returned and no new one is made.
        /// </summary>
        public static LoadingScreenBase WaitScreen()
        {
            ShowScreen(lastPrefab);
            return currentScreen;
        }

        public static void ForceFinish()
        {
            if (runner != null)
            {
                runner.StopAllCoroutines();
            }
            IsLoading = false;
            HideScreen();
        }

        private static void ShowScreen(LoadingScreenBase prefab)
        {
            if (prefab == null)
            {
                return;
            }
            // The prefab is remembered even when a screen is already showing; in that case the
            // existing screen is kept rather than replaced.
            lastPrefab = prefab;
            if (currentScreen != null)
            {
                return;
            }
            currentScreen = Object.Instantiate(prefab);
            Object.DontDestroyOnLoad(currentScreen.gameObject);
            currentScreen.Show();
        }

        private static void HideScreen()
        {
            if (currentScreen != null)
            {
                currentScreen.Hide();
            }
            // The reference is dropped even though the object is only told to Hide, so the next
            // ShowScreen creates a new instance.
            currentScreen = null;
        }

        private static IEnumerator LoadRoutine(string sceneName, float minimumTime)
        {
            float start = Time.realtimeSinceStartup;
            // Both conditions must hold. With a minimum of 2 seconds and TPApp ready after 0.5,
            // the load starts at 2 seconds; if TPApp takes 3, it starts at 3. Real time is used,
            // so the time scale has no effect.
            while (!TPApp.IsInitialized || Time.realtimeSinceStartup - start < minimumTime)
            {
                yield return null;
            }
            FenleLix.Log(LOG_TAG + "Loading scene " + sceneName);
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
            while (!operation.isDone)
            {
                yield return null;
            }
            IsLoading = false;
            HideScreen();
        }

        private static Runner GetRunner()
        {
            if (runner == null)
            {
                GameObject go = new GameObject("TPLoadingScreenManager");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            return runner;
        }

        private class Runner : MonoBehaviour
        {
            /// <summary>
            /// Destroying the runner stops its coroutines, so the loading flag and references are
            /// cleared here, which lets a later LoadScene run and create a new runner.
            /// </summary>
            private void OnDestroy()
            {
                IsLoading = false;
                currentScreen = null;
                runner = null;
            }
        }
    }
}
