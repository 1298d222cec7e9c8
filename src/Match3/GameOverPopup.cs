/*
 * Drives the retry popup shown after a lost level. Booster toggles go through the pre-game base in
 * the Retry context, and Play starts the retry once. A rewarded video can grant a random inactive
 * pre-game booster and reload the Match3 screen. If every booster is already active, the video
 * button only shows a short tooltip. Close runs OnRefuse and then hides. Start must run before
 * WatchRewardVideo, because it creates the ad mediator.
 */
using System.Collections.Generic;
using System.Linq;
using Valroren.Analytics;
using Valroren.Ads;
using FendaDex;
using FendaDex.Ads;
using UnityEngine;
using UnityEngine.UI;

namespace Match3
{
    public class GameOverPopup : PreGamePopup
    {
        [Header("GameOver")]
        public static readonly string ADS_LOCATION_SCREEN = "GameOver";

        public Button rewardVideoButton;
        public GameObject rewardVideoTooltip;
        public GameObject rewardVideoShadowOverlay;
        public Animator rewardFXAnimator;
        public float tooltipTime = 0.25f;

        /// <summary>
        /// Holds the pending auto-hide so that a new tooltip request can pause the old timer before
        /// starting its own.
        /// </summary>
        TPStopWatch tooltipTimer = null;

        public System.Action OnRefuse;

        /// <summary>
        /// Keeps repeated taps from starting the retry more than once per popup instance.
        /// </summary>
        bool playClicked;

        private IncentivizedAdMediatorWrapper adMediator;

        protected override void SelectBooster(Toggle boosterButton)
        {
            base.SelectBooster(boosterButton, PreGameContext.Retry);

            // When every pre-game booster is active the video has nothing left to grant. The
            // shadow overlay then replaces the reward effect, and otherwise any open tooltip is
            // closed.
            if (rewardVideoButton.gameObject.activeSelf)
            {
                bool activateTooltip = TPSingleton<PlayerStatus>.Instance.playerBoosters.activePreGameBoosters == BoosterInfo.PreGameBoosters.ALL;

                rewardVideoShadowOverlay.SetActive(activateTooltip);
                rewardFXAnimator.gameObject.SetActive(activateTooltip == false);

                if (activateTooltip == false)
                {
                    EnableRewardVideoTooltip(false);
                }
            }
        }

        protected override void InsertGoalLayout()
        {

            PieceConfig currentPieceConfig = LogicalBoard.Instance.piecesConfig;
            Dictionary<int, CollectGoalState> collectGoalData = GoalsManager.instance.GetPieceCollectGoalsDictionary();

            foreach (KeyValuePair<int, CollectGoalState> goalState in collectGoalData)
            {
                GoalHolderLayout goalHolder = TPApp.InstanceManager.InstantiateAs<GoalHolderLayout>(goalsPrefab);
                // SetParent keeps world scale by default, which can change the local scale, so the
                // scale is reset to one afterwards.
                goalHolder.transform.SetParent(goalsHolder.transform);
                // The icon is looked up in knownPieces by the goal's piece id.
                goalHolder.UpdateLayout(goalState.Value, currentPieceConfig.knownPieces[goalState.Value.id].hudIcon);
                goalHolder.transform.localScale = Vector3.one;
            }

            /////////TREASURE GOAL
            CollectGoalState treasureGoal = GoalsManager.instance.GetTreasureCollectGoalStatus();

            // A treasure row is added only when the level actually has a treasure goal.
            if (treasureGoal.goal > 0)
            {
                GoalHolderLayout treasureHolder = TPApp.InstanceManager.InstantiateAs<GoalHolderLayout>(goalsPrefab);
                treasureHolder.transform.SetParent(goalsHolder.transform);
                treasureHolder.UpdateLayout(treasureGoal, GoalsUIController.instance.treasureCollectSprite);
                treasureHolder.transform.localScale = Vector3.one;
            }
        }

        protected override int SetCurrentStage(out StageConfig stageConfig)
        {
            int currentLevel;
            stageConfig = ProgressionController.GetCurrentStage(out currentLevel);
            PlayerPrefs.SetString("currentStage", stageConfig.name); // To maintain player progress across game sessions
            return currentLevel;
        }

        protected override void Play()
        {
            if (!playClicked)
            {
                base.Play();
                PlayerPreGameParameters.IsRetry = true;
                playClicked = true;
            }
        }

        public void EnableRewardVideoOption(bool flag)
        {
            rewardVideoButton.gameObject.SetActive(flag);
            rewardFXAnimator.gameObject.SetActive(flag);
        }

        public void WatchRewardVideo()
        {
            bool hasAll = TPSingleton<PlayerStatus>.Instance.playerBoosters.activePreGameBoosters == BoosterInfo.PreGameBoosters.ALL;

            if (hasAll)
            {
                EnableRewardVideoTooltip(true);
            }
            else
            {
                // Interaction stays off until OnVideoFinished turns it back on, so the popup can't
                // be used while the ad is up.
                Match3Controller.instance.SetBGMLoop(false);

                _popupCanvasGroup.interactable = false;

                adMediator.ShowAd((new AdContextKey(ADS_LOCATION_SCREEN)), OnVideoFinished);
            }
        }

        private void EnableRewardVideoTooltip(bool flag)
        {
            rewardVideoTooltip.SetActive(flag);

            // Pausing and dropping the old timer stops an earlier request from hiding a tooltip
            // that was shown again later.
            if (tooltipTimer != null)
            {
                tooltipTimer.Pause();
                tooltipTimer = null;
            }

            if (flag)
            {
                tooltipTimer = TPTimer.RunWithDelay(tooltipTime, () => { rewardVideoTooltip.SetActive(false); });
            }
        }

        void OnVideoFinished(bool finishedAd)
        {
            Match3Controller.instance.SetBGMLoop(true);

            // Only a finished ad grants a booster and reloads the level as a retry. An ad that was
            // skipped or failed leads to the watch-video popup instead.
            if (finishedAd)
            {
                PickRandomBooster();
                PlayerPreGameParameters.IsRetry = true;
                Match3ScreenFlowController.instance.LoadScreen("Match3");
            }
            else
            {
                Match3ScreenFlowController.instance.ShowWatchVideoPopup();
            }

            _popupCanvasGroup.interactable = true;
        }

        public void Close()
        {
            if (OnRefuse != null)
                OnRefuse();

            HidePopUp();
        }

        void PickRandomBooster()
        {
            BoosterInfo.PreGameBoosters rndBooster = BoosterInfo.PreGameBoosters.ALL_LEGACY;

            BoosterInfo.PreGameBoosters baseBooster = BoosterInfo.PreGameBoosters.MORE_MOVES;

            List<BoosterInfo.PreGameBoosters> boostersToPick = new List<BoosterInfo.PreGameBoosters>(3);

            // Each pass tests one flag bit, shifting i left by one, and adds that bit to
            // baseBooster. The loop ends once the accumulated bits equal ALL_LEGACY. Bits the
            // player hasn't activated yet become the candidates.
            for (int i = (int)baseBooster; baseBooster != rndBooster; i <<= 1)
            {
                BoosterInfo.PreGameBoosters result = (BoosterInfo.PreGameBoosters)i;
                if ((TPSingleton<PlayerStatus>.Instance.playerBoosters.activePreGameBoosters & result) == 0)
                {
                    boostersToPick.Add(result);
                }
                baseBooster |= result;
            }

            // The int form of Random.Range excludes its upper bound, so any index of the list can
            // be picked.
            rndBooster = boostersToPick[UnityEngine.Random.Range(0, boostersToPick.Count)];

            // The pick is stored as the rewarded booster and switched on for the next game.
            TPSingleton<PlayerStatus>.Instance.rewardedBooster = rndBooster;
            TPSingleton<PlayerStatus>.Instance.playerBoosters.TogglePreGameBooster(rndBooster, true);
        }

        // Start is called before the first frame update
        protected void Start()
        {
            Setup();
            adMediator = IncentivizedAdMediatorWrapper.CreateWithTpApp();
            // Stops here in a debug build if the mediator couldn't be created.
            FenleLix.Assert(adMediator != null);
        }
    }
}
