/*
 * Runs the end-of-level step. Every entry blocks touch input. On the first entry only, it waits
 * for the goals-completed banner, replaces the goals panel with the coin panel, adds the end-game
 * coin bonus and then invokes the stored callback. Later entries invoke the callback at once.
 */
using DG.Tweening;
using UnityEngine;
using System;

using FendaDex;
using Valroren.RemoteConfig;

namespace Match3
{
    public class EndGameState : StateMachineBehaviour
    {
        public float tweenDuration = 1f;
        public float delayDuration = 1f;
        public GameObject prefab;
        public float collectSpeed = 2f;

        [Header("CollectCoin")]
        public GameObject collectCoinFx;
        public Vector3 curveFactor;
        public Vector3 curveRandomFactor;
        public Vector2 randomDelay;

        private Action _callback;
        /// <summary>
        /// Cleared on the first entry, so the banner and bonus are granted once per instance of
        /// this behaviour.
        /// </summary>
        private bool _firstTime = true;
        private Sequence stageCompleteBonus;
        private VisualBoard _visualBoard;

        /// <summary>
        /// Must run before the state is entered, since both branches call the stored callback.
        /// </summary>
        public void SetupEndGameState(Action endGameCallback)
        {
            stageCompleteBonus = DOTween.Sequence();
            _callback = endGameCallback;
            _visualBoard = VisualBoard.Instance;
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            Match3Controller.instance.SetTouchInteraction(false);

            if (_firstTime)
            {
                _firstTime = false;
                Match3ScreenFlowController.instance.ShowGoalsCompletedBanner(() =>
                {
                    GoalsUIController.instance.HideCollectGoals();
                    GoalsUIController.instance.ShowCollectCoinsUI();

                    var coinBonus = ValrorenEconomyRemoteConfig.GetMatch3RemoteConfig().bonusEndGameCoin;
                    if (Match3Controller.instance.stageConfig.IsHardLevel())
                    {
                        // Hard levels scale the remote bonus; Math.Round rounds halves to even, so
                        // 7.5 becomes 8 and 6.5 becomes 6.
                        coinBonus = (int)Math.Round(coinBonus * Match3Constants.HARD_LEVEL_BONUS_MULTIPLIER);
                    }

                    GoalsUIController.instance.IncreaseCoinCollectGoal(coinBonus);

                    _callback();
                });
            }
            else
            {
                _callback();
            }
        }
    }
}
