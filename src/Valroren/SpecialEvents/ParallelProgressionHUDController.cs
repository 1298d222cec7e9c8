/*
 * Scene component that publishes itself as the static instance and caches the HUD controller and
 * the current parallel event manager on Awake. On Start it passes the TopBar and CruiseMapHUD
 * names and the popup canvas layer to the HUD controller's SetDefaultHUDState. It also lets other
 * code block and restore touch and back-key input.
 */
namespace Valroren.SpecialEvents
{    
    using System.Collections.Generic;
    using UnityEngine;
    using FendaDex;
    using Valroren.ScreenFlow;
    using static FendaDex.TPApp;
    using Valroren.HUD;

    public class ParallelProgressionHUDController : MonoBehaviour
    {

        #region Private variables

        private HUDController _hudController;
        private ParallelProgressionEventManager _parallelEventManager;

        /// <summary>
        /// Passed by ref to SetDefaultHUDState, which may therefore replace this list.
        /// </summary>
        private List<string> _defaultHUDState = new List<string> { "TopBar", "CruiseMapHUD" };
        private CanvasLayer _defaultCanvasLayer = CanvasLayer.POPUP;

        #endregion        

        public static ParallelProgressionHUDController instance
        {
            get; private set;
        }

        public void EnableHUD()
        {
            _hudController.SetDefaultHUDState(ref _defaultHUDState, _defaultCanvasLayer, true);
        }

        /// <summary>
        /// Covers the screen with the app's lock prefab and turns off back-key handling;
        /// UnlockInteractions undoes both, so the two calls should be paired.
        /// </summary>
        public void LockInteractions()
        {
            TPTouchLocker.LockScreen(AppManager.instance.lockScreenPrefab);
            TPBackKeyManager.EnableHandleBackKey(false);
        }
        public void UnlockInteractions()
        {
            TPTouchLocker.UnlockScreen();
            TPBackKeyManager.EnableHandleBackKey(true);
        }

        #region Init Methods

        private void Init()
        {
            instance = this;
            _hudController = HUDController.instance;
            _parallelEventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;
        }

        #endregion

        #region MonoBehaviour

        void Awake()
        {
            Init();
        }

        private void Start()
        {   
            EnableHUD();
        }
        #endregion        
    }

}
