/*
 * Drives the step from the map into a Match3 level: the pre-game popup, its booster tutorial, the
 * scene load and the popup for buying a missing booster. ShowPreGame sends a player without lives
 * to the lives flow instead. ShowPreGamePopup creates the popup, asks PreGameTutorialScreenFlow
 * whether native ads stay on and whether a tutorial runs on show, and loads the Match3 scene when
 * the player presses play. Unlike the MonoBehaviour flows, the singleton here is a plain object
 * created on first access.
 */
using System;
using Match3;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.ScreenFlow
{
    public class PreGameScreenFlow
    {
        private static PreGameScreenFlow _instance;

        public const string PREGAME_POPUP_ID = "preGame";
        public const string NOT_ENOUGH_BOOSTER_ID = "notEnoughBoosterPopup";
        const String MATCH3_SCENE_NAME = "Match3";

        const String PLAYER_BOUGHT_GAME_BOOSTER_LOCATION = "kPlayerBought";

        /// <summary>
        /// Overwritten by each ShowPreGamePopup, so HidePreGame only reaches the most recent popup.
        /// </summary>
        PreGamePopup _preGamePopup;

        public static PreGameScreenFlow instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PreGameScreenFlow();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Lives are tested with &gt; 0, so zero or a negative count both go to the refill popup,
        /// which is queued rather than forced.
        /// </summary>
        public void ShowPreGame()
        {
            // Check if player has lives to show pregame screen.
            if (PlayerStatus.GetCurrentLives() > 0)
                instance.ShowPreGamePopup();
            else
            {
                LivesScreenFlow.instance.ShowLivesPopup();
            }
        }

        public PreGamePopup ShowPreGamePopup()
        {
            _preGamePopup = ScreenManager.instance.ShowPopup<PreGamePopup>(PREGAME_POPUP_ID);
            FenleLix.Assert(_preGamePopup != null, "Assertion Failed!");
            // A new tutorial flow is made for each popup, and with it a fresh load of the saved
            // set of shown tutorials.
            var preGameScreenTutorialFlow = new PreGameTutorialScreenFlow(_preGamePopup);

            // Native ads are turned off whenever the current stage has an unseen booster tutorial,
            // even if the enableNewBoosters switch below keeps that tutorial from running.
            if (preGameScreenTutorialFlow.ShoudShowTutorial())
            {
                _preGamePopup.DisableNativeAds();
            }

            // A null remote value becomes an empty string before it reaches StringUtils.ToBool.
            string enableNewBoosters = RemoteConfig.BoosterRemoteConfig.GetConfig().enableNewBoosters ?? String.Empty;
            if (StringUtils.ToBool(enableNewBoosters))
            {
                // The tutorial starts from OnShow, after the popup is displayed, rather than
                // during creation.
                _preGamePopup.OnShow += delegate ()
                {
                    preGameScreenTutorialFlow.TryShowPreGameTutorial();
                };
            }

            _preGamePopup.OnPlay += delegate ()
            {
                // Interaction is turned off first so further taps are ignored while the scene load
                // starts and the popup hides.
                _preGamePopup.SetInteractable(false);
                StartMatch3();
                _preGamePopup.Hide();
                global::CityBuilding.CityBuildingHUDController.instance.DisableHUD();
            };
            return _preGamePopup;
        }

        /// <summary>
        /// Sets the last_level_started user property to the current stage index, then asks
        /// ScreenManager to load the Match3 scene.
        /// </summary>
        public void StartMatch3()
        {
            TPAnalytics.Instance.SetUserProperty("last_level_started", PlayerStatus.GetCurrentStageIndex().ToString());
            ScreenManager.instance.LoadScene(MATCH3_SCENE_NAME, 3);
        }

        /// <summary>
        /// If the popup is already open, it is returned unchanged, with no new handlers and no
        /// toggle reset, so repeated taps neither stack popups nor add duplicate purchase handlers.
        /// </summary>
        public NotEnoughBoosterPopUp ShowNotEnoughBoosterPopup(BoosterInfo.PreGameBoosters booster, Toggle boosterButton, Sprite iconSprite = null, PreGameContext context = PreGameContext.PreGame)
        {
            var preGameNotEnoughBoosterPopup = ScreenManager.instance.GetShownPopup<NotEnoughBoosterPopUp>(NOT_ENOUGH_BOOSTER_ID);
            if (preGameNotEnoughBoosterPopup != null)
                return preGameNotEnoughBoosterPopup;

            preGameNotEnoughBoosterPopup = ScreenManager.instance.ShowPopup<NotEnoughBoosterPopUp>(NOT_ENOUGH_BOOSTER_ID);
            FenleLix.Assert(preGameNotEnoughBoosterPopup != null, "Assertion Failed!");
            // The toggle is switched off while the purchase is pending and turned back on only
            // when the purchase is accepted; null is allowed for callers without a toggle.
            if (boosterButton != null)
                boosterButton.isOn = false;

            preGameNotEnoughBoosterPopup.SetUpPopup(booster, iconSprite, context);

            preGameNotEnoughBoosterPopup.OnAcceptEventHandler += delegate() {
                // Calls UpdatePreGameBooster with 3 and the purchase location tag, then sets the
                // analytics flag for that booster; a booster value without a case, such as NONE,
                // sets no flag.
                PlayerStatus.UpdatePreGameBooster(booster, 3, PLAYER_BOUGHT_GAME_BOOSTER_LOCATION);
                var analytics = Valroren.Analytics.Match3Statistics.Instance;
                switch(booster)
                {
                    case BoosterInfo.PreGameBoosters.LINE_AREA:
                        Valroren.Analytics.PlayerPreGameParameters.FruitAndJamPurchased = true;
                    break;
                    case BoosterInfo.PreGameBoosters.MORE_MOVES:
                        Valroren.Analytics.PlayerPreGameParameters.ExtraMovesPurchased = true;
                    break;
                    case BoosterInfo.PreGameBoosters.RAINBOW:
                        Valroren.Analytics.PlayerPreGameParameters.RainbowPurchased = true;
                    break;
                    case BoosterInfo.PreGameBoosters.DOUBLE_LINE:
                        Valroren.Analytics.PlayerPreGameParameters.DoubleLinePurchased= true;
                    break;
                    case BoosterInfo.PreGameBoosters.DOUBLE_AREA:
                        Valroren.Analytics.PlayerPreGameParameters.DoubleAreaPurchased= true;
                    break;
                    case BoosterInfo.PreGameBoosters.RAINBOW_AREA:
                        Valroren.Analytics.PlayerPreGameParameters.RainbowAreaPurchased = true;
                    break;
                }

                if (boosterButton != null)
                    boosterButton.isOn = true;
            };
            // Runs on every hide, whether or not the purchase was accepted, and makes the toggle
            // tappable again.
            preGameNotEnoughBoosterPopup.OnHide += delegate()
            {
                if (boosterButton != null)
                    boosterButton.interactable = true;
            };
            return preGameNotEnoughBoosterPopup;
        }

        /// <summary>
        /// Does nothing when no pre-game popup has been shown yet.
        /// </summary>
        public void HidePreGame()
        {
            if (_preGamePopup != null)
                _preGamePopup.Hide();
        }
    }
}
