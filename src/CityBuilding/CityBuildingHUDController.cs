/*
 * Decides which HUD elements the city-building map shows and hands display to the shared
 * HUDController. Init must run first: it registers the static instance, caches the HUD and bundle
 * managers and subscribes to bundle start and stop events. While a start tutorial is pending, the
 * HUD stays empty until UnlockHUD clears the lock. Otherwise EnableHUD shows the map group, top
 * bar and mission tablet, and unlocks the bundle button only when an offer is active.
 */
using System;
using System.Collections.Generic;
using Fungus;
using Match3;
using ModularBundle;
using FendaDex;
using UnityEngine;
using Valroren.HUD;
using Valroren.ScreenFlow;

namespace CityBuilding
{
    public class CityBuildingHUDController : MonoBehaviour
    {
        #region Private variables

        private const string MAP_HUD_GROUP = "MapHUD";
        private const string TOPBAR_ELEMENT_ID = "TopBar";
        private const string MISSION_TABLET_ELEMENT_ID = "MissionTablet";
        private const string BUNDLE_BUTTON_ELEMENT_ID = "ModularBundleButton";

        private HUDController _hudController;
        private ModularBundleManager _bundleManager;

        /// <summary>
        /// Element ids shown by default once unlocked; the bundle button is unlocked separately
        /// according to the active offer.
        /// </summary>
        private List<string> _defaultHUDState = new List<string> { MAP_HUD_GROUP, TOPBAR_ELEMENT_ID, MISSION_TABLET_ELEMENT_ID };
        private CanvasLayer _defaultCanvasLayer = CanvasLayer.POPUP;

        /// <summary>
        /// True while the start tutorial is pending; only UnlockHUD clears it.
        /// </summary>
        private bool _isLocked;

        #endregion

        public static CityBuildingHUDController instance
        {
            get; private set;
        }

        public void Init()
        {
            instance = this;
            _hudController = HUDController.instance;
            _isLocked = IsTutorialPending();
            _bundleManager = ModularBundleManager.instance;
            _bundleManager.OnBundleStart += SetupBundleButton;
            _bundleManager.OnBundleStop += LockBundleButton;

            EnableHUD();
        }

        /// <summary>
        /// Logs and returns if Init has not run. When locked, every element is hidden. Otherwise
        /// the bundle button's unlock state is set before the default state is applied. The button
        /// is also configured right away when an offer has already started, so it is set up even
        /// without an OnBundleStart event.
        /// </summary>
        public void EnableHUD()
        {
            if (_hudController == null)
            {
                FenleLix.LogError("CityBuildingHUDController: not initialized");
                return;
            }

            if (_isLocked)
            {
                _hudController.SetDefaultAsNoElements(true);
                return;
            }

            ActiveBundleOfferConfig offer = _bundleManager.GetActiveOffer();
            _hudController.SetElementUnlock(BUNDLE_BUTTON_ELEMENT_ID, offer != null);
            _hudController.SetDefaultHUDState(ref _defaultHUDState, _defaultCanvasLayer, true);
            if (offer != null && offer.HasStarted())
            {
                SetupBundleButton();
            }
        }

        public void DisableHUD()
        {
            DisableHUD(null);
        }

        /// <summary>
        /// Without Init the callback still runs at once, so callers are not left waiting. Otherwise
        /// it is handed to the HUDController to run when its HUD animation finishes.
        /// </summary>
        public void DisableHUD(Action onHUDHidden)
        {
            if (_hudController == null)
            {
                FenleLix.LogError("CityBuildingHUDController: not initialized");
                if (onHUDHidden != null)
                {
                    onHUDHidden();
                }
                return;
            }

            _hudController.SetDefaultAsNoElements(true);

            if (onHUDHidden != null)
            {
                _hudController.RunWhenHUDAnimationIsFinished(onHUDHidden);
            }
        }

        /// <summary>
        /// Static entry point for callers without a reference; it only warns when no controller has
        /// been initialized.
        /// </summary>
        public static void UnlockHUD()
        {
            if (instance == null)
            {
                FenleLix.LogWarning("CityBuildingHUDController: there is no HUD to unlock");
                return;
            }

            instance._isLocked = false;
            instance.EnableHUD();
        }

        #region Private methods

        private void SetupBundleButton()
        {
            HUDElement bundleButton = _hudController.GetInstantiatedElement(BUNDLE_BUTTON_ELEMENT_ID);
            bundleButton.GetComponent<ModularBundleButton>().SetupBundle(_bundleManager.GetActiveModularBundleConfig());
        }

        /// <summary>
        /// Locks the button whatever the transaction outcome.
        /// </summary>
        private void LockBundleButton(bool transactionSucceeded)
        {
            _hudController.LockElement(BUNDLE_BUTTON_ELEMENT_ID);
        }

        /// <summary>
        /// True only when the mission manager has a narrative to play, the narrative with id -1
        /// exists with a Fungus action, and that action's Flowchart declares the
        /// HAS_STARTED_MATCH3_ONCE_KEY variable. Any missing piece gives false and leaves the HUD
        /// unlocked.
        /// </summary>
        private bool IsTutorialPending()
        {
            MissionManager missionManager = MissionManager.Instance;
            if (missionManager == null || !missionManager.HasNarrativeToPlay())
            {
                return false;
            }

            NarrativeConfig startNarrative = missionManager.GetNarrativeUnlockById(-1);
            if (startNarrative == null || startNarrative.fungusAction == null)
            {
                return false;
            }

            Flowchart flowchart = startNarrative.fungusAction.GetComponentInChildren<Flowchart>();
            return flowchart != null && flowchart.HasVariable(MissionManager.HAS_STARTED_MATCH3_ONCE_KEY);
        }

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Unsubscribes the handlers added in Init so the bundle manager does not call into a
        /// destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            if (_bundleManager != null)
            {
                _bundleManager.OnBundleStart -= SetupBundleButton;
                _bundleManager.OnBundleStop -= LockBundleButton;
            }
        }

        #endregion
    }
}
