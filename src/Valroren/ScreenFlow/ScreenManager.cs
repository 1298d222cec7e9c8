using System.Collections.Generic;
using System.Linq;
using FendaDex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Valroren.ScreenFlow
{
    /// <summary>
    /// Screen manager.
    /// </summary>
    public class ScreenManager : MonoBehaviour
    {
        #region Class Methods
        
        /// <summary>
        /// Init this singleton.
        /// </summary>
        private void Init()
        {
            // Instantiating the prefab in the instance getter triggers Awake, which runs Init, and
            // the getter then calls Init again; this flag makes that second call return at once.
            if (_initialized)
            {
                return;
            }

            // Set here as well, so a manager whose Awake runs outside the getter becomes the
            // singleton.
            _instance = this; 
            
            TPApp.InstanceManager.DontDestroyOnLoad (gameObject);
            
            //canvas
            _canvasLayers = new Dictionary<CanvasLayer, Canvas> (3);
            // Every CanvasLayer must be registered, because ShowPopup indexes _canvasLayers by a
            // config's layer and a missing key throws KeyNotFoundException.
            SetupCanvasLayer (CanvasLayer.DEFAULT);
            SetupCanvasLayer (CanvasLayer.POPUP);
            SetupCanvasLayer (CanvasLayer.OVERLAY);
            
            //config
            ScreenConfig[] screenConfigs = Resources.LoadAll<ScreenConfig> (SCREEN_CONFIGS_PATH);
            FenleLix.Assert (screenConfigs != null && screenConfigs.Length > 0, "ScreenManager: there should be at least one screen config!");
            _screenConfigs = new Dictionary<string, ScreenConfig> (screenConfigs.Length);

            foreach (ScreenConfig screenConfig in screenConfigs)
            {
                // Ids must be unique across ScreenConfig assets; Dictionary.Add throws
                // ArgumentException on a duplicate.
                _screenConfigs.Add (screenConfig.id, screenConfig);
            }

            // These two stay in step: ShowPopup adds to both, and PopPopupFromStack, HideAllPopups
            // and ResetStack remove from both.
            _shownScreens = new Dictionary<string, TPScreenBase> (4);
            _screenStack = new Stack<string> (4);

            screenScheduler = new ScreenScheduler();
            
            // Every scene load destroys shown popups and clears the schedule; unsubscribed in
            // OnDestroy.
            SceneManager.sceneLoaded += ResetOnSceneChange;
            
            _initialized = true;
        }

        /// <summary>
        /// Retrieves the shown popup with the given id.
        /// </summary>
        /// <returns>The shown popup.</returns>
        /// <param name="id">Identifier.</param>
        public TPScreenBase GetShownPopup(string id)
        {
            TPScreenBase popup;
            if (_shownScreens.TryGetValue (id, out popup))
            {
                return popup;
            }

            return null;
        }

        /// <summary>
        /// Retrieves the shown popup with the given id.
        /// </summary>
        /// <returns>The shown popup.</returns>
        /// <param name="id">Identifier.</param>
        public T GetShownPopup<T> (string id) where T : PopupBase
        {
            TPScreenBase popup = GetShownPopup (id);
            
            // 'as' gives null when the screen exists but is not a T.
            return popup != null ? popup as T : null;
        }

        /// <summary>
        /// Loads the scene.
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        /// <param name="loadingTime">Loading time.</param>
        /// <param name="prefab">Prefab.</param>
        public void LoadScene (string sceneName, float loadingTime = 3f, LoadingScreenBase prefab = null)
        {
            // The caller's prefab replaces the serialized default only when it is not null.
            LoadingScreenBase loadingScreen = loadingScreenPrefab;
            if (prefab != null)
            {
                loadingScreen = prefab;
            }
            
            TPLoadingScreenManager.LoadScene (sceneName, loadingScreen, loadingTime);
        }

        /// <summary>
        /// Show a popup given its id. If the popup is already showing, return the instance.
        /// </summary>
        /// <param name="id">Identifier of the popup to be shown.</param>
        /// <param name="onBeginShowCallback">Callback to invoke when starting to show the popup.</param>
        /// <typeparam name="T">type of the popup to be shown.</typeparam>
        /// <returns>returns the instance of the new popup instantiated.</returns>
        public T ShowPopup<T>(string id, System.Action onBeginShowCallback = null) where T: TPScreenBase
        {
            TPScreenBase popup = ShowPopup(id, onBeginShowCallback);

            return popup != null ? popup as T : null;
        }

        /// <summary>
        /// Shows at once when nothing is shown; otherwise queues the id by its config priority, and
        /// scheduleCallback gets the screen only when it is finally shown.
        /// </summary>
        public void SchedulePopup (string id, System.Action onBeginShowCallback = null, System.Action<TPScreenBase> scheduleCallback = null)
        {
            if (_shownScreens.Count > 0)
            {
                // When queuing, the id must have a config, since its priority is read directly.
                ScreenConfig screenConfig = GetScreenConfig(id);
                screenScheduler.InsertPopupInQueue(id, onBeginShowCallback, scheduleCallback, screenConfig.priority);
            }
            else
            {
                TPScreenBase requestedScreen = ShowPopup(id, onBeginShowCallback);
                scheduleCallback?.Invoke(requestedScreen);
            }
        }
        
        /// <summary>
        /// Show a popup given its id. If the popup is already showing, return the instance.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="onBeginShowCallback">Callback to invoke when starting to show the popup.</param>
        /// <returns></returns>
        public TPScreenBase ShowPopup (string id, System.Action onBeginShowCallback = null)
        {
            // An unknown id logs an error and returns null instead of throwing.
            if (!_screenConfigs.ContainsKey (id))
            {
                FenleLix.LogError (string.Format ("ScreenManager: does not have a config for the referenced id ({0})", id));
                return null;
            }
            
            // An already shown screen is returned unchanged: no second instance, and
            // onBeginShowCallback is not invoked.
            if (_shownScreens.ContainsKey(id))
            {
                return _shownScreens[id];
            }
            
            //get referenced config from dictionary
            ScreenConfig screenConfig = _screenConfigs[id];

            // A non-stackable screen hides everything shown before it; stackable ones open on top.
            if (!screenConfig.stackable)
            {
                HideAllPopups();
            }
            
            TPScreenBase newPopup;
            //instantiate popup from prefab if it's not already on the stack
            if (screenConfig.prefab is PopupBase)
            {
                // PopupBase prefabs use their own instantiation helper; other screens are parented
                // under the layer canvas without keeping world position.
                newPopup = PopupBase.InstantiatePopUp (screenConfig.prefab as PopupBase, _canvasLayers[screenConfig.canvasLayer]);
            }
            else
            {
                newPopup = TPApp.InstanceManager.InstantiateAs<TPScreenBase>(screenConfig.prefab, _canvasLayers[screenConfig.canvasLayer].transform, false);
            }
            
            FenleLix.Assert (newPopup != null, string.Format ("ScreenManager: new popup is null! Reference config is {0}", screenConfig));
            
            //add start show event to invoke the delegate
            newPopup.OnBeginShow += () =>
            {
                // Touches stay locked from the start of the show animation until OnShow unlocks
                // them.
                TPTouchLocker.LockScreen(AppManager.instance.lockScreenPrefab);
                onBeginShowCallback?.Invoke();
            };
            
            //add show event to reset touch locker
            newPopup.OnShow += () =>
            {
                TPTouchLocker.UnlockScreen ();
            };
            
            // Registered before Show runs, so handlers fired during Show already see this screen
            // as shown and on top.
            _shownScreens.Add (screenConfig.id, newPopup);
            _screenStack.Push (screenConfig.id);

            //once it's going to hide, remove it from stack and let it free to be destroyed
            newPopup.OnBeginHide += () => _hidingScreenId = screenConfig.id;
            // The handler just above runs first, because multicast delegates invoke in
            // subscription order, so _hidingScreenId names this screen by the time
            // PopPopupFromStack reads it.
            newPopup.OnBeginHide += PopPopupFromStack;
            
            //once it's totally ended the hide animation
            newPopup.OnHide += () =>
            {
                //Checks if there is any popup schedule, then invoke it again
                if (_shownScreens.Count == 0 && screenScheduler.HasPopupToShow())
                {
                    // A short pause after this hide finishes before the queued popup appears.
                    const float delay = 0.1f;
                    TPTimer.RunWithDelay(delay, CallScheduledScreens);
                }

                // The object is destroyed only after the hide animation ends; its entries were
                // removed at OnBeginHide.
                TPApp.InstanceManager.Destroy (newPopup.gameObject);
            };
            
            //show the new popup
            newPopup.Show ();
            
            NotifyChanges();
            
            return newPopup;
        }

        private void CallScheduledScreens ()
        {
            // Checked again because something else may have been shown during the delay.
            if (_shownScreens.Count == 0 && screenScheduler.HasPopupToShow())
            {
                ScreenRequest screenRequest = screenScheduler.GetNextPopupToShow();
                TPScreenBase requestedScreen = ShowPopup(screenRequest.ScreenId, screenRequest.OnBeginShow);
                screenRequest.RequestCallback?.Invoke(requestedScreen);
            }
        }
        
         /// <summary>
        /// Retrieves the layer's canvas.
        /// </summary>
        /// <returns>The canvas.</returns>
        /// <param name="layer">Layer.</param>
        public Canvas GetCanvas (CanvasLayer layer)
        {
            // Reads the serialized fields directly, so this works even before Init registers the
            // layers.
            switch (layer)
            {
                case CanvasLayer.DEFAULT:
                    return defaultCanvas;
                case CanvasLayer.POPUP:
                    return popupCanvas;
                case CanvasLayer.OVERLAY:
                    return overlayCanvas;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resets the stack.
        /// </summary>
        public void ResetStack ()
        {
            // Only forgets the screens; their objects are not hidden or destroyed.
            _screenStack.Clear ();
            _shownScreens.Clear ();
        }

        /// <summary>
        /// Gets the active popup.
        /// </summary>
        /// <returns>The active popup.</returns>
        public ScreenConfig GetActiveScreen ()
        {
            // Nothing shown gives null; otherwise the stack top is the most recently shown screen
            // still open.
            if (_shownScreens.Count == 0)
            {
                return null;
            }
            
            string screenId = _screenStack.Peek ();
            ScreenConfig currentScreen = _screenConfigs [screenId];
            return currentScreen;
        }

        /// <summary>
        /// Verifies whether there are active popups being shown.
        /// </summary>
        /// <returns><c>true</c>, if active screen was hased, <c>false</c> otherwise.</returns>
        public bool HasActiveScreen ()
        {
            return _shownScreens.Count > 0;
        }

        /// <summary>
        /// Adds the config.
        /// </summary>
        /// <param name="screenConfig">Screen config.</param>
        public void AddConfig (ScreenConfig screenConfig)
        {
            // Throws ArgumentException if the id is already registered.
            _screenConfigs.Add (screenConfig.id, screenConfig);
        }

        /// <summary>
        /// Verifies whether the screen config is present in the screen manager.
        /// </summary>
        /// <returns><c>true</c>, if config was hased, <c>false</c> otherwise.</returns>
        /// <param name="screenConfig">Screen config.</param>
        public bool HasConfig (ScreenConfig screenConfig)
        {
            if (screenConfig == null)
            {
                FenleLix.LogError (ERR_NULL_SCREEN_CONFIG);
                return false;
            }
            
            return _screenConfigs.ContainsKey (screenConfig.id);
        }

        /// <summary>
        /// Removes the config.
        /// </summary>
        /// <param name="screenConfig">Screen config.</param>
        public void RemoveConfig (ScreenConfig screenConfig)
        {
            // The null check comes first, so a null config is ignored without HasConfig logging an
            // error.
            if (screenConfig != null && HasConfig(screenConfig))
            {
                _screenConfigs.Remove (screenConfig.id);
            }
        }

        /// <summary>
        /// Retrieves the screen config with the given id.
        /// </summary>
        /// <returns>The screen config.</returns>
        /// <param name="screenId">Screen identifier.</param>
        public ScreenConfig GetScreenConfig(string screenId)
        {
            // Null for an unknown id.
            return _screenConfigs.ContainsKey (screenId) ? _screenConfigs[screenId] : null;
        }

        /// <summary>
        /// Retrieves all screen configs.
        /// </summary>
        /// <returns>The screen configs.</returns>
        public List<ScreenConfig> GetAllScreenConfigs()
        {
            return _screenConfigs.Values.ToList ();
        }

        /// <summary>
        /// Destroys all shown popups.
        /// </summary>
        public void DestroyAllPopups()
        {
            // Destroys without hide animations or hide events; DOTween.Validate afterwards drops
            // tweens whose targets are gone.
            foreach (TPScreenBase screenBase in _shownScreens.Values)
            {
                TPApp.InstanceManager.Destroy (screenBase.gameObject);
            }
            
            ResetStack ();
            DG.Tweening.DOTween.Validate ();
        }

        /// <summary>
        /// Returns if a screen is waiting to be shown.
        /// </summary>
        /// <param name="screenId">The identifier of the screen.</param>
        public bool IsScreenScheduled (string screenId)
        {
            return screenScheduler.IsScheduled (screenId);
        }

        /// <summary>
        /// Returns if a screen is active or is waiting to be shown.
        /// </summary>
        /// <param name="screedId">The identifier of the screen.</param>
        public bool IsScheduledOrActive (string screedId)
        {
            ScreenConfig activeScreen = GetActiveScreen();
            
            // && binds tighter than ||, so this means scheduled, or active with a matching id.
            return IsScreenScheduled (screedId) ||
                   activeScreen != null && activeScreen.id.Equals(screedId);
        } 
        
        /// <summary>
        /// Unschedules a screen.
        /// </summary>
        /// <param name="screenId">The identifier of the screen.</param>
        public void UnscheduleScreen (string screenId)
        {
            screenScheduler.RemovePopupFromQueue (screenId);
        }

        /// <summary>
        /// Resets ScreenManager values on scene change.
        /// </summary>
        /// <param name="scene">Scene.</param>
        /// <param name="mode">Mode.</param>
        private void ResetOnSceneChange (Scene scene, LoadSceneMode mode)
        {
            // Popups from the previous scene are destroyed, queued ones dropped, and every canvas
            // is rebound to the new scene's main camera.
            DestroyAllPopups ();
            screenScheduler.CleanSchedule();
            
            foreach (Canvas canvas in _canvasLayers.Values)
            {
                canvas.worldCamera = Camera.main;
            }
        }

        /// <summary>
        /// Log the current stack and the current shown popups.
        /// </summary>
        private void DebugLog()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append ("StackStatus \n");
            
            // Stack.ToArray lists from top to bottom, so the most recent screen prints first.
            string[] stacksStr = _screenStack.ToArray ();
            for (int i = 0; i < stacksStr.Length; i++)
            {
                stringBuilder.AppendFormat ("{0} \n", stacksStr[i]);
            }
            
            stringBuilder.Append ("ShownPopups \n");
            
            //log shown popups
            foreach (string key in _shownScreens.Keys)
            {
                stringBuilder.AppendFormat ("Key: {0} GO: {1} \n", key, _shownScreens[key].name);
            }

            Debug.Log (stringBuilder);
        }

        /// <summary>
        /// Setups the canvas layer.
        /// The default canvas is where the loading screen is drawn. (below the other layers)
        /// The popup canvas is where the popups and screens are drawn.
        /// The overlay canvas is where the shop, alert popup and loading scene are drawn. (above the other layers)
        /// </summary>
        /// <param name="layer">Layer.</param>
        private void SetupCanvasLayer (CanvasLayer layer)
        {
            // Each canvas is moved to the scene root and bound to the current main camera; the
            // overlay at plane distance 5 sits nearer the camera than the other two at 10.
            switch (layer)
            {
                case CanvasLayer.DEFAULT:
                    _canvasLayers.Add (CanvasLayer.DEFAULT, defaultCanvas);
                    defaultCanvas.worldCamera = Camera.main;
                    defaultCanvas.planeDistance = PLANE_DISTANCE_DEFAULT_CANVAS;
                    defaultCanvas.transform.SetParent(null, false);
                    break;
                case CanvasLayer.POPUP:
                    _canvasLayers.Add (CanvasLayer.POPUP, popupCanvas);
                    popupCanvas.worldCamera = Camera.main;
                    popupCanvas.planeDistance = PLANE_DISTANCE_POPUP_CANVAS;
                    popupCanvas.transform.SetParent(null, false);
                    break;
                case CanvasLayer.OVERLAY:
                    _canvasLayers.Add (CanvasLayer.OVERLAY, overlayCanvas);
                    overlayCanvas.worldCamera = Camera.main;
                    overlayCanvas.planeDistance = PLANE_DISTANCE_OVERLAY_CANVAS;
                    overlayCanvas.transform.SetParent(null, false);
                    break;
                default:
                    FenleLix.LogError ("ScreenManager: unexpected layer - " + layer);
                    break;
            }
        }

        /// <summary>
        /// Hides all popups.
        /// </summary>
        private void HideAllPopups()
        {
            foreach (TPScreenBase popup in _shownScreens.Values)
            {
                // PopPopupFromStack is detached first because it removes from _shownScreens, and
                // that would break this foreach; the collections are cleared in bulk below
                // instead.
                if (popup.IsShowing)
                {
                    popup.OnBeginHide -= PopPopupFromStack;
                    popup.Hide ();
                }
                else
                {
                    // A popup not currently showing has its OnHide delegates run directly, which
                    // destroys it without an animation.
                    popup.OnHide();
                }
            }

            _shownScreens.Clear ();
            _screenStack.Clear ();
        }

        /// <summary>
        /// Pops the popup from stack.
        /// </summary>
        private void PopPopupFromStack()
        {
            string screenId = _hidingScreenId;
            _shownScreens.Remove (screenId);
            // Removes the id wherever it sits. Where yields top to bottom, and the Stack
            // constructor pushes in order, so Reverse restores it: top-first C,B,A without B gives
            // C,A, reversed A,C, pushed back with C on top.
            _screenStack = new Stack<string> (_screenStack.Where (stackedId => stackedId != screenId).Reverse ());
            NotifyChanges();
        }

        private void NotifyChanges()
        {
            // Sends the new top screen's config, or null when nothing remains shown.
            if (OnActivePopupChanged != null)
            {
                if (_screenStack.Count > 0)
                {
                    string screenId = _screenStack.Peek();
                    ScreenConfig currentScreenConfig = _screenConfigs[screenId];
                    OnActivePopupChanged(currentScreenConfig);
                }
                else
                {
                    OnActivePopupChanged(null);
                }
            }
        }
        
        #endregion
        
        #region Private variables
        
        /// <summary>
        /// The instance.
        /// </summary>
        private static ScreenManager _instance;
        
        #endregion

        #region Constants

        public const string SCREEN_MANAGER_PATH = "ScreenFlows/ScreenManager";
        public const string SCREEN_CONFIGS_PATH = "ScreenConfigs/";
        
        public const float PLANE_DISTANCE_DEFAULT_CANVAS = 10f;
        public const float PLANE_DISTANCE_POPUP_CANVAS = 10f;
        public const float PLANE_DISTANCE_OVERLAY_CANVAS = 5f;
        
        private const string ERR_NULL_SCREEN_CONFIG = "ScreenManager: invalid (null) screen config!";
        #endregion

        #region Serialized Fields
        
        /// <summary>
        /// The default canvas.
        /// </summary>
        public Canvas defaultCanvas;

        /// <summary>
        /// The popup canvas.
        /// </summary>
        public Canvas popupCanvas;

        /// <summary>
        /// The overlay canvas.
        /// </summary>
        public Canvas overlayCanvas;
        
        /// <summary>
        /// The loading screen prefab.
        /// </summary>
        public LoadingScreenBase loadingScreenPrefab;

        #endregion

        #region Private Variables

        /// <summary>
        /// Shown screens.
        /// </summary>
        private Dictionary<string, TPScreenBase> _shownScreens;
        
        /// <summary>
        /// The screen stack.
        /// </summary>
        private Stack<string> _screenStack;
        
        /// <summary>
        /// Identifier of the screen that most recently began hiding.
        /// </summary>
        private string _hidingScreenId;
        
        /// <summary>
        /// The screen configs.
        /// </summary>
        private Dictionary<string, ScreenConfig> _screenConfigs;
        
        /// <summary>
        /// The canvas layers.
        /// </summary>
        private Dictionary<CanvasLayer, Canvas> _canvasLayers;

        /// <summary>
        /// The screen scheduler.
        /// </summary>
        private ScreenScheduler screenScheduler;
        
        /// <summary>
        /// Control variable to verify if class has been initialized
        /// </summary>
        private bool _initialized;
        
        /// <summary>
        /// Notifies when the current user interface has changed.
        /// </summary>
        public System.Action<ScreenConfig> OnActivePopupChanged;

        #endregion
        
        #region Properties
        
        /// <summary>
        /// Access to the singleton instance of the screen manager.
        /// </summary>
        public static ScreenManager instance
        {
            get
            {
                // The first access loads the ScreenManager prefab from Resources and instantiates
                // it; the prefab must carry this component.
                if (_instance == null)
                {
                    GameObject screenPrefab = Resources.Load<GameObject> (SCREEN_MANAGER_PATH);
                    FenleLix.Assert (screenPrefab != null, "ScreenManager: could not load prefab from Resources!");

                    GameObject screenManagerGO = TPApp.InstanceManager.Instantiate (screenPrefab);
                    FenleLix.Assert (screenManagerGO != null, "ScreenManager: could not instantiate Game Object from prefab!");

                    screenManagerGO.name = "ScreenManager";
                    _instance = screenManagerGO.GetComponent<ScreenManager> ();
                    FenleLix.Assert (_instance != null, "ScreenManager: is null!");

                    _instance.Init();
                }

                return _instance;
            }
            set 
            {
                // The setter only fills an empty slot; once an instance exists, it logs an error
                // and keeps the current one.
                if (_instance != null)
                {
                    FenleLix.LogError("ScreenManager: Should not create another instance");
                    return;
                }

                _instance = value;
            }
        }

        #endregion

        #region Unity Lifecycle

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// On destroy.
        /// </summary>
        private void OnDestroy()
        {
            // Pairs with the subscription in Init, so a destroyed manager is not called on later
            // scene loads.
            SceneManager.sceneLoaded -= ResetOnSceneChange;
        }
        
        #endregion
    }
}
