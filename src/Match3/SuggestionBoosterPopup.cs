/*
 * Popup that suggests one pre-game booster after a lost level. Init stores the offered booster,
 * and SetupGoals turns on its image and sends the offered analytics event. UseButtonAction opens
 * the game-over popup, preselects the matching booster there, sends the accepted event and hides
 * this popup. Show registers a hide handler that opens the game-over popup when none with the
 * gameOver id is shown.
 */
using System;
using FendaDex;
using UnityEngine;

namespace Match3
{
    public class SuggestionBoosterPopup : PopupBase
    {
        /// <summary>
        /// Scene objects, one per offerable booster. SetupGoals activates only the one matching the
        /// offer and never deactivates the others.
        /// </summary>
        public GameObject MoreMovesImage;
        public GameObject LineAreaBoosterImage;
        public GameObject RainbowImage;
        public GameObject DoubleAreaImage;
        public GameObject DoubleLineImage;
        public GameObject RainbowAreaImage;


        /// <summary>
        /// Id the hide handler looks up to tell whether a game-over popup is already shown.
        /// </summary>
        private const string GAMEOVER_POPUP_ID = "gameOver";
        /// <summary>
        /// Set only by Init; before Init it holds the enum's default value.
        /// </summary>
        private BoosterHint.BoosterPossible OfferBooster;


        private void SetupGoals()
        {
            // Stays empty when no branch matches, and the analytics event is then sent with an
            // empty booster name.
            string booster = string.Empty;
            var boosterRemoteConfig = Valroren.RemoteConfig.ValrorenEconomyRemoteConfig.GetBoosterRemoteConfig();
            // The remote flag picks which set of three boosters is checked. When it is on, only
            // the double-area, double-line and rainbow-area offers are recognised; when it is off,
            // only more-moves, line-area and rainbow. Example: with the flag on, a MOREMOVES offer
            // activates no image.
            if (boosterRemoteConfig.enableNewBoosters.ToBool())
            {
                if(OfferBooster == BoosterHint.BoosterPossible.DOUBLEAREABOOSTER)
                {
                    DoubleAreaImage.SetActive(true);
                    booster = "DoubleAreaBooster";
                }
                else if (OfferBooster == BoosterHint.BoosterPossible.DOUBLELINEBOOSTER)
                {
                    DoubleLineImage.SetActive(true);
                    booster = "DoubleLineBooster";
                }
                else if (OfferBooster == BoosterHint.BoosterPossible.RAINBOWAREABOOSTER)
                {
                    RainbowAreaImage.SetActive(true);
                    booster = "RainbowAreaBooster";
                }

            }
            else if (OfferBooster == BoosterHint.BoosterPossible.MOREMOVES)
            {
                MoreMovesImage.SetActive(true);
                booster = "MoreMoves";

            }
            else if (OfferBooster == BoosterHint.BoosterPossible.LINEAREABOOSTER)
            {
                LineAreaBoosterImage.SetActive(true);
                booster = "LineAreaBooster";
            }
            else if (OfferBooster == BoosterHint.BoosterPossible.RAINBOW)
            {
                RainbowImage.SetActive(true);
                booster = "Rainbow";
            }

            // Reported once per SetupGoals call, with the current stage index, the level config id
            // and the booster name chosen above.
            StageConfig stageConfig = Match3Controller.instance.stageConfig;
            Valroren.Analytics.SuggestionBoosterPopupEvent gameOverEvent = new Valroren.Analytics.SuggestionBoosterPopupEvent(
                PlayerStatus.GetCurrentStageIndex(),
                stageConfig.GetGameLevelConfigId(false),
                booster
                );
            gameOverEvent.Submit();
        }


        public void UseButtonAction()
        {
            string booster = string.Empty;
            // Opened before HidePopUp below, so the game-over popup can already be found when the
            // hide handler checks for it, and a second one is not opened.
            GameOverPopup panel = Match3ScreenFlowController.instance.ShowGameOverPopup();
            var boosterRemoteConfig = Valroren.RemoteConfig.ValrorenEconomyRemoteConfig.GetBoosterRemoteConfig();
            // Same flag split as SetupGoals. The ifs are independent, but OfferBooster holds a
            // single value, so at most one matches.
            if (boosterRemoteConfig.enableNewBoosters.ToBool())
            {
                if (OfferBooster == BoosterHint.BoosterPossible.DOUBLEAREABOOSTER)
                {
                    booster = "DoubleAreaBooster";
                    panel.SelectBooster(BoosterInfo.PreGameBoosters.DOUBLE_AREA);
                }
                if(OfferBooster == BoosterHint.BoosterPossible.DOUBLELINEBOOSTER)
                {
                    panel.SelectBooster(BoosterInfo.PreGameBoosters.DOUBLE_LINE);
                    booster = "DoubleLineBooster";
                }
                if (OfferBooster == BoosterHint.BoosterPossible.RAINBOWAREABOOSTER)
                {
                    panel.SelectBooster(BoosterInfo.PreGameBoosters.RAINBOW_AREA);
                    booster = "RainbowAreaBooster";
                }
                
            }
            else
            {
                if (OfferBooster == BoosterHint.BoosterPossible.MOREMOVES)
                {
                    booster = "MoreMoves";
                    panel.SelectBooster(BoosterInfo.PreGameBoosters.MORE_MOVES);
                }
                if (OfferBooster == BoosterHint.BoosterPossible.LINEAREABOOSTER)
                {
                    panel.SelectBooster(BoosterInfo.PreGameBoosters.LINE_AREA);
                    booster = "LineAreaBooster";
                }
                if (OfferBooster == BoosterHint.BoosterPossible.RAINBOW)
                {
                    panel.SelectBooster(BoosterInfo.PreGameBoosters.RAINBOW);
                    booster = "Rainbow";
                }
            }
            StageConfig stageConfig = Match3Controller.instance.stageConfig;
            Valroren.Analytics.SuggestionBoosterPopupAcceptedEvent gameOverEvent = new Valroren.Analytics.SuggestionBoosterPopupAcceptedEvent(
                PlayerStatus.GetCurrentStageIndex(),
                stageConfig.GetGameLevelConfigId(false),
                booster
                );
            gameOverEvent.Submit();
            HidePopUp();
        }


        /// <summary>
        /// Call this once the popup exists, so the images and the offered event reflect this
        /// booster.
        /// </summary>
        public void Init(BoosterHint.BoosterPossible offerBooster)
        {
            OfferBooster = offerBooster;
            SetupGoals();
        }

        /// <summary>
        /// Hides the popup without selecting any booster or sending the accepted event.
        /// </summary>
        public void Close()
        {
            HidePopUp();
        }



        /// <summary>
        /// Each call adds another handler with +=, so showing the same instance twice registers the
        /// check twice.
        /// </summary>
        public override void Show(Action callback = null)
        {
            base.Show(callback);

            /// In case user don't go through any of the other two options in Game Over popup, continue with default game over panel
            OnHide += () =>
            {
                if (Valroren.ScreenFlow.ScreenManager.instance.GetShownPopup<Match3.GameOverPopup>(GAMEOVER_POPUP_ID) == null)
                {
                    Match3ScreenFlowController.instance.ShowGameOverPopup();
                }
            };

        }



        /// <summary>
        /// Runs the base Setup when Unity starts this component.
        /// </summary>
        void Start()
        {
            Setup();
        }

        /// <summary>
        /// Passes Unity's Awake through to the base class.
        /// </summary>
        void Awake()
        {
            base.Awake();
        }


    }
}
