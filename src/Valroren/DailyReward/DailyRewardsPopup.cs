/*
 * Runs the daily reward pop-up: a row of flower buttons to pick from and a strip of day cells
 * showing streak progress. Start draws this visit's rewards from the reward manager, creates the
 * flowers and cells, and hooks OnShow. On show, it either enables picking or, when a day was lost,
 * first plays the lost-day animations and resets the strip. A pick locks touch and the back key,
 * gives the won pack to the picked flower and claims it, and reveals the drawn missed packs on the
 * other flowers. Losing application focus hides the pop-up.
 */
using System.Collections.Generic;
using I2.Loc;
using DG.Tweening;
using Spine;
using Valroren.CityBuilding;
using Valroren.DailyReward;
using Valroren.Utils;
using FendaDex;
using UnityEngine;
using Spine.Unity;

namespace Valroren.DailyReward
{

    public class DailyRewardsPopup : PopupBase
    {
        [Header("Flower button")]
        public RectTransform buttonContent;
        public DailyRewardEntry flowerButtonPrefab;

        public const string DAY_PARAM_NAME = "value";

        [Header("DailyProgression")]
        public RectTransform progressionContent;
        public DailyProgressionCell progressionCell;


        DailyRewardManager _manager;
        DailyRewardResult _rewardsDraft;
        List<DailyRewardEntry> _flowerButtons;
        List<DailyProgressionCell> _progressionCells;

        /// <summary>
        /// Number of flowers created. A pick needs at least flowerNumber - 1 missed packs in the
        /// draft.
        /// </summary>
        public int flowerNumber = 6;
        /// <summary>
        /// Number of day cells. The golden checks elsewhere use day 5 and cell index 4 directly,
        /// not this value.
        /// </summary>
        public int numberOfDays = 5;

        /// <summary>
        /// Reward days are 1-based and cells 0-based, so day 3 maps to cell 2. A day outside
        /// 1..numberOfDays throws from the list indexer.
        /// </summary>
        public DailyProgressionCell GetCurrentDayCell()
        {
            int referenceDay = _manager.GetCurrentRewardDay() - 1;
            return _progressionCells[referenceDay];
        }

        void OnButtonClicked(DailyRewardEntry clickedButton)
        {
            TPTouchLocker.LockScreen(AppManager.instance.lockScreenPrefab);
            TPBackKeyManager.EnableHandleBackKey(false);

            int missedRewardPackIndex = 0;

            // For example, 6 flowers need at least 5 missed packs.
            FenleLix.Assert(_flowerButtons.Count - 1 <= _rewardsDraft.missedRewardPacks.Count, "Not enough missed rewards have been drafted");
            foreach (DailyRewardEntry flowerButton in _flowerButtons)
            {
                RewardPack pack;
                if (flowerButton.Equals(clickedButton))
                {
                    pack = _rewardsDraft.wonRewardPack;
                    // Only the won pack animates. This pop-up is passed in so the prizes can fly
                    // to the HUD and the pop-up can hide.
                    flowerButton.rewardPrizeHolder.SetPrizePackIcon(pack, this, true);
                    _manager.ClaimReward(pack);
                }
                else
                {
                    // Missed packs are handed out in flower order, skipping the picked flower.
                    pack = _rewardsDraft.missedRewardPacks[missedRewardPackIndex];
                    missedRewardPackIndex++;

                    flowerButton.rewardPrizeHolder.SetPrizePackIcon(pack);
                    flowerButton.ApplyMissedRewardTint();
                }

                flowerButton.SetButtonInteractable(false);
                // Every flower, picked or not, is disabled and opened. Missed flowers open with
                // the no-effects animations set by ApplyMissedRewardTint.
                flowerButton.TransitionToOpen();
            }
        }

        void InitializeFlowerButtons()
        {
            _flowerButtons = new List<DailyRewardEntry>();

            // All flowers are golden only when the current reward day is 5.
            bool isGolden = _manager.GetCurrentRewardDay() == 5;

            for (int i = 0; i < flowerNumber; i++)
            {
                DailyRewardEntry flowerEntry = TPApp.InstanceManager.InstantiateAs<DailyRewardEntry>(flowerButtonPrefab, buttonContent);

                flowerEntry.SetIsGoldenFlower(isGolden);
                flowerEntry.OnButtonClicked += OnButtonClicked;
                flowerEntry.SetPopup(this);

                _flowerButtons.Add(flowerEntry);
            }
        }

        void EnableFlowerButtons()
        {
            foreach (DailyRewardEntry flowerButton in _flowerButtons)
            {
                flowerButton.SetButtonInteractable(true);
            }
        }


        /// <summary>
        /// Second step of the lost-day chain, run when the idle-lost animation ends: queues the
        /// lost-out transition and swaps the end callback to the final step.
        /// </summary>
        void LostOutEndCallback(TrackEntry trackEntry)
        {
            int referenceDay = _manager.GetLostRewardDay() - 1;
            _progressionCells[referenceDay].AddTransitionToLostOut();
            _progressionCells[referenceDay].RemoveStateEndCallback(LostOutEndCallback);
            _progressionCells[referenceDay].SetStateEndCallback(LostOutEndCallback2);
        }
        /// <summary>
        /// Final step: clears the manager's lost-day flag and moves the strip back to day one,
        /// which also enables the flowers.
        /// </summary>
        void LostOutEndCallback2(TrackEntry trackEntry)
        {
            int referenceDay = _manager.GetLostRewardDay() - 1;
            _progressionCells[referenceDay].RemoveStateEndCallback(LostOutEndCallback2);
            _manager.CleanLostDayFlag();
            UpdateCellsStateOnDayLost(_manager.GetLostRewardDay());
        }

        void InitializeProgression()
        {
            CreateProgressionCells();
            InitializeCellsState();

            // With a lost day, the flowers stay disabled until the lost-day chain ends. Otherwise
            // they are enabled as soon as the pop-up shows.
            if (_manager.DidLoseRewardDay())
            {
                OnShow += () =>
                {
                    TPApp.Audio.PlaySound("sfx_interface_dailyrewards_streak_lose");
                    
                    int referenceDay = _manager.GetLostRewardDay() - 1;
                    _progressionCells[referenceDay].AddTransitionToIdleLost();
                    // The first step of the chain waits for this cell's state animation to end.
                    _progressionCells[referenceDay].SetStateEndCallback(LostOutEndCallback);
                };
            }
            else
            {
                OnShow += () =>
                {
                    TPApp.Audio.PlaySound("sfx_interface_dailyrewards_streak_ok");
                    EnableFlowerButtons();
                };
            }
        }

        /// <summary>
        /// Cells before the shown day are marked complete, that day's cell active, and later cells
        /// idle. On a lost day, the lost day is shown instead of the current one. Example: day 3
        /// gives complete, complete, active, idle, idle.
        /// </summary>
        void InitializeCellsState()
        {
            int currentDay = _manager.GetCurrentRewardDay();

            if (_manager.DidLoseRewardDay())
            {
                currentDay = _manager.GetLostRewardDay();
            }

            for (int i = 0; i < numberOfDays; i++)
            {
                if (i < currentDay - 1) //already completed
                {
                    _progressionCells[i].TransitionToComplete();
                }
                else if (i == currentDay - 1)
                {
                    _progressionCells[i].TransitionToActive();
                }
                else
                {
                    _progressionCells[i].TransitionToIdle();
                }

                var paramManager = _progressionCells[i].GetComponentInChildren<LocalizationParamsManager>();
                // Each cell's label gets its 1-based day number.
                paramManager.SetParameterValue(DAY_PARAM_NAME, (i + 1).ToString());
            }

            // On the last day, the golden loop sound plays until the pop-up hides.
            if (numberOfDays == _manager.GetCurrentRewardDay())
            {
                var goldenLoopHandle = TPApp.Audio.PlaySound("sfx_interface_dailyrewards_goldenflower_loop");
                OnHide += () =>
                {
                    goldenLoopHandle.Stop();
                };
            }
        }

        /// <summary>
        /// Example: with lost day 3, cell 0 becomes active, cells 1, 3 and 4 go idle, and cell 2
        /// keeps its lost-out state.
        /// </summary>
        void UpdateCellsStateOnDayLost(int referenceDay)
        {
            for (int i = 0; i < numberOfDays; i++)
            {
                if (i == 0)
                {
                    _progressionCells[i].AddTransitionToActive(null, 2f);
                }
                else if (i != referenceDay - 1)
                {
                    _progressionCells[i].AddTransitionToIdle(null, 2f);
                }
            }

            EnableFlowerButtons();
        }

        void CreateProgressionCells()
        {
            _progressionCells = new List<DailyProgressionCell>();

            for (int i = 0; i < numberOfDays; i++)
            {
                var cell = TPApp.InstanceManager.InstantiateAs<DailyProgressionCell>(progressionCell, progressionContent);
                cell.Init();
                _progressionCells.Add(cell);
                // Cell index 4, which is day five, shows the flower icon.
                if (i == 4)
                {
                    _progressionCells[i].flowerIcon.SetActive(true);
                }
            }
        }


        // Use this for initialization
        void Start()
        {
            Setup();

            _manager = DailyRewardManager.instance;
            // The draft is drawn once per pop-up. It holds the won pack and the missed packs
            // handed out when the player picks.
            _rewardsDraft = _manager.DrawRewards();

            InitializeFlowerButtons();
            InitializeProgression();
        }

        private void OnApplicationFocus(bool focus)
        {
            if (!focus)
            {
                HidePopUp();
            }
        }
    }
}
