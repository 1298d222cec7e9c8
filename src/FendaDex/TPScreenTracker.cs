/*
 * Keeps a three-step history of screen names (current, previous and the one before) and publishes
 * each change to analytics as user properties, the active screen and a "screen" event. A screen is
 * either the active scene or the most recently added popup. Loading a scene clears all popups and
 * makes the scene current. Setup runs lazily on the first call or on Awake, reading the active
 * scene and subscribing to scene loads.
 */
namespace FendaDex
{
    using System;
    using System.Collections.Generic;
    using UnityEngine.SceneManagement;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    /// Used to track what screen players are in.
    /// </summary>
    public class TPScreenTracker : MonoBehaviour
    {
        /// <summary>
        /// Open popups by name; duplicates are allowed and Remove takes out one entry at a time.
        /// </summary>
        static readonly List<string> popups = new List<string>();
        static bool initialized;
        static string currentScreen;
        static string lastScreen;
        static string penultimateScreen;
        static string currentScene;

        const string CLONE_STRING = "(Clone)";
        const string CURRENT_SCREEN = "current_screen";
        const string PREVIOUS_SCREEN = "previous_screen";
        const string PENULTIMATE_SCREEN = "previous_screen2";

        static UnityAction<Scene, LoadSceneMode> onSceneLoaded;

        /// <summary>
        /// Add a popup to track
        /// </summary>
        public static void AddPopup(string popupName)
        {
            if (!initialized)
            {
                Initialize();
            }

            popups.Add(popupName);
            SetCurrentScreen(popupName);
        }

        /// <summary>
        /// Remove a popup to be tracked
        /// </summary>
        public static void RemovePopup(string popupName)
        {
            if (!initialized)
            {
                Initialize();
            }

            // Removing a name that isn't listed does nothing, but an empty list still sends the
            // screen back to the scene.
            popups.Remove(popupName);

            // Only go back one level when last popup is removed (in case there are 2 at the same time)
            if (popups.Count < 1)
            {
                SetCurrentScreen(currentScene);
            }
        }

        static string CleanObjectName(string name)
        {
            // Instantiated objects have (Clone) in their name
            if (name.Contains(CLONE_STRING))
            {
                // For example "ShopPopup(Clone)" becomes "ShopPopup"; any text after the marker is
                // dropped too.
                return name.Substring(0, name.IndexOf(CLONE_STRING));
            }

            return name;
        }

        /// <summary>
        /// Shifts history before setting the new screen: with "Menu" current and "Shop" added,
        /// previous becomes "Menu" and the old previous moves to penultimate. Setting the same name
        /// again still counts as a change.
        /// </summary>
        static void SetCurrentScreen(string screenName)
        {
            if (lastScreen != null)
            {
                penultimateScreen = lastScreen;
                TPAnalytics.Instance.SetUserProperty(PENULTIMATE_SCREEN, penultimateScreen);
            }
            if (currentScreen != null)
            {
                lastScreen = currentScreen;
                TPAnalytics.Instance.SetUserProperty(PREVIOUS_SCREEN, lastScreen);
            }

            currentScreen = CleanObjectName(screenName);
            TPAnalytics.Instance.SetUserProperty(CURRENT_SCREEN, currentScreen);

            TPAnalytics.Instance.SetScreen(currentScreen);

            List<AnalyticsParameter> _params = new List<AnalyticsParameter>();
            _params.Add(new AnalyticsParameter("screen_name", currentScreen));

            TPAnalytics.Instance.SendEvent("screen", _params);
        }

        static void Initialize()
        {
            currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            SetCurrentScreen(currentScene);

            if (onSceneLoaded == null)
            {
                onSceneLoaded = delegate(Scene scene, LoadSceneMode mode)
                {
                    popups.Clear();
                    currentScene = scene.name;
                    SetCurrentScreen(scene.name);
                };
            }

            // Initialize only runs while the initialized flag is false, so this subscription is
            // added once.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += onSceneLoaded;

            initialized = true;
        }

        void Awake()
        {
            if (!initialized)
            {
                Initialize();
            }
        }
    }
}
