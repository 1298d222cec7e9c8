/*
 * Runs a one-time tutorial, on top of a given pre-game popup, for a booster that unlocks at the
 * player's current stage. The tutorial shows only when the remote EnableTutorial text parses as
 * true, a booster's unlock stage equals the current stage index and no saved record says that
 * tutorial was shown. TryShowPreGameTutorial then locks touches to that booster's button, creates
 * the tutorial prefab, records the tutorial as shown and dispatches EnterPreGameTutorial. Hiding
 * the popup or choosing a booster removes the touch lock and dispatches
 * HidePreGameBoosterTutorial.
 */
using System;
using Match3;
using FendaDex;
using FendaDex.Events;
using UnityEngine;
using I2.Loc;
using Valroren.RemoteConfig;

namespace Valroren.ScreenFlow
{
    public class PreGameTutorialScreenFlow  {

        private PreGamePopup preGamePopup;
        private GameObject tutorialInstance;
        private PreGameTutorialPersistence persistence;
        private UITouchLocker uiTouchLocker;

        private string preGameBoosterTutorialPath = "PreGameBoosterTutorial";

        public PreGameTutorialScreenFlow(PreGamePopup preGamePopup)
        {
            this.preGamePopup = preGamePopup;
            this.persistence = new PreGameTutorialPersistence();
        }

        public bool TryShowPreGameTutorial()
        {
            BoosterInfo.PreGameBoosters booster = default(BoosterInfo.PreGameBoosters);

            if (!ShouldShowTutorial(out booster))
            {
                return false;
            }

            SetupTutorial(booster);

            // Once a booster is chosen, the begin-hide handler is removed. HideTutorial leaves
            // tutorialInstance set, so without this removal a later hide would dispatch the hide
            // event a second time.
            preGamePopup.OnBeginHide += HideTutorial;
            preGamePopup.OnBoosterSelected += () => {
                HideTutorial();
                preGamePopup.OnBeginHide -= HideTutorial;
            };

            // Marked as shown as soon as it starts, so it does not repeat even if the player
            // closes the popup without choosing a booster.
            persistence.SetBoosterTutorialAsShown(booster);

            PreGameBoosterButton boosterButton = preGamePopup.GetBoosterButton(booster);

            EnterPreGameTutorial enterPreGameTutorial;
            enterPreGameTutorial = new EnterPreGameTutorial
            {
                BoosterType = booster,
                BoosterButton = boosterButton
            };
            TPEventManager.DispatchEvent(enterPreGameTutorial);
            return true;
        }

        /// <summary>
        /// Public check that discards the chosen booster; PreGameScreenFlow uses it to decide
        /// whether native ads stay on.
        /// </summary>
        public bool ShoudShowTutorial()
        {
            BoosterInfo.PreGameBoosters booster = default(BoosterInfo.PreGameBoosters);

            return ShouldShowTutorial(out booster);
        }

        private bool ShouldShowTutorial(out BoosterInfo.PreGameBoosters booster)
        {
            var remoteConfig = PreGameTutorialRemoteConfig.GetConfig();
            bool isEnable;
            // A missing config or text that does not parse counts as disabled. Example: "True"
            // parses as enabled, while "yes" fails to parse and disables the tutorial.
            if (remoteConfig == null || !bool.TryParse(remoteConfig.EnableTutorial, out isEnable))
            {
                isEnable = false;
            }
            
            
            if(!isEnable)
            {
                booster = BoosterInfo.PreGameBoosters.NONE;
                return false;
            }
            booster = this.GetTutorialBooster();
            // NONE means no booster unlocks at this stage, so no tutorial is shown.
            return booster != BoosterInfo.PreGameBoosters.NONE && !persistence.WasBoosterTutorialShown(booster);
        }

        private void SetupTutorial(BoosterInfo.PreGameBoosters booster)
        {
            PreGameBoosterButton boosterButton = preGamePopup.GetBoosterButton(booster);

            // The lock is added to the popup and kept in a field so HideTutorial can destroy it
            // later.
            uiTouchLocker = preGamePopup.gameObject.AddComponent<UITouchLocker>();
            uiTouchLocker.EnableTouchLock(boosterButton.gameObject);

            GameObject preGameTutorialPrefab = Resources.Load<GameObject>(this.preGameBoosterTutorialPath);
            
            // The tutorial prefab is loaded from Resources and created with no parent; the
            // instance is kept so HideTutorial can tell that setup ran.
            this.tutorialInstance = TPApp.InstanceManager.Instantiate(preGameTutorialPrefab, null, worldPositionStays: false);
        }

        private void HideTutorial()
        {
            // Returns without dispatching when no tutorial was ever created.
            if (this.tutorialInstance == null)
                return;

            // Only the touch lock is destroyed here; the tutorial object itself is not destroyed
            // by this method.
            UnityEngine.Object.Destroy(uiTouchLocker);
            TPEventManager.DispatchEvent<HidePreGameBoosterTutorial>();
        }

        /// <summary>
        /// Stage indices are compared by exact equality, in the order double area, double line,
        /// rainbow area, so the first match wins. Example: current stage 12, with double area and
        /// double line both unlocking at 12, gives DOUBLE_AREA, and stage 13 with no match gives
        /// NONE.
        /// </summary>
        private BoosterInfo.PreGameBoosters GetTutorialBooster()
        {
            BoosterRemoteConfig remoteConfig = BoosterRemoteConfig.GetConfig();
            int currentStageIndex = PlayerStatus.GetCurrentStageIndex();
            var unlockDoubleArea = remoteConfig.unlockPreGameDoubleArea;
            var unlockDoubleLine = remoteConfig.unlockPreGameDoubleLine;
            var unlockRainbowArea = remoteConfig.unlockPreGameRainbowArea;
            BoosterInfo.PreGameBoosters booster = BoosterInfo.PreGameBoosters.NONE;

            if (currentStageIndex == unlockDoubleArea)
            {
                booster = BoosterInfo.PreGameBoosters.DOUBLE_AREA;
            }
            else if (currentStageIndex == unlockDoubleLine)
            {
                booster = BoosterInfo.PreGameBoosters.DOUBLE_LINE;
            }
            else if (currentStageIndex == unlockRainbowArea)
            {
                booster = BoosterInfo.PreGameBoosters.RAINBOW_AREA;
            }
            return booster;
        }
    }

    /// <summary>
    /// Event with no data, dispatched by HideTutorial when the booster tutorial ends.
    /// </summary>
    internal class HidePreGameBoosterTutorial : TPEvent
    {
    }
}
