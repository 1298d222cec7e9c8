/*
 * Builds the reward chest popup in one of two states chosen by Init. INFO lists the event rewards
 * in the rewards panel beside an idling chest. CLAIM opens the chest and flies a copy of each
 * reward along the animation points into the panel, using staggered DOTween paths and sounds. Both
 * states read the rewards from the current parallel event config, and each state turns on its own
 * set of scene objects.
 */
namespace Valroren.SpecialEvents
{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections.Generic;
    using FendaDex;
    using I2.Loc;
    using static FendaDex.TPApp;
    using UniRx;
    using Spine.Unity;
    using Valroren.Utils;
    using Valroren.Skins;
    using DG.Tweening;
    using Valroren.ScreenFlow;
    using Valroren.Localization;

    /// <summary>
    /// Handles the reward popup from the Parallel Progression.
    /// </summary>
    public class ParallelProgressionRewardPopup : PopupBase
    {
        #region CONSTANTS

        private const string CHEST_OPEN_ANIMATION_NAME = "open";
        private const string CHEST_OPEN_IDLE_ANIMATION_NAME = "open_idle";
        private const string CHEST_IDLE_ANIMATION_NAME = "idle";

        private const string CHEST_OPEN_AUDIO_KEY = "ParallelProgressionRewardOpen";
        private const string CHEST_LOOP_AUDIO_KEY = "ParallelProgressionRewardLoop";
        private const string CHEST_REWARD_OUT_AUDIO_KEY = "ParallelProgressionRewardOut";
        private const string CHEST_REWARD_ARRIVE_AUDIO_KEY = "ParallelProgressionRewardArrive";

        #endregion        

        #region Inspector variables

        public enum RewardPopupState
        {
            INFO,
            CLAIM,
        }

        public CustomEaseCurve tweenEase;
        /// <summary>
        /// Waypoints that every claimed reward follows in order; only their local x and y are used.
        /// </summary>
        public Transform[] rewardAnimationPoints;
        public Button claimButton;
        public GameObject[] infoStateObjects;
        public GameObject[] claimStateObjects;
        public SkeletonGraphic chestSpine;
        public Transform rewardsPanel;
        public SpecialEventRewardUI rewardBoosterUIPrefab;
        public SpecialEventRewardUI rewardCurrencyUIPrefab;

        #endregion

        #region Private variables

        private RewardPopupState _currentState;
        private ParallelProgressionEvent _parallelEventConfig;
        private Sequence _rewardClaimSequence;
        /// <summary>
        /// Set by the sequence's closing callback, so it stays null if the popup closes before the
        /// rewards finish.
        /// </summary>
        private TPAudioHandle chestLoopHandle;

        #endregion

        /// <summary>
        /// Must be called once right after the popup is shown, because fields such as the event
        /// config are unset until then. Each call adds another HidePopUp listener to the claim
        /// button.
        /// </summary>
        public void Init(RewardPopupState popupState)
        {
            _parallelEventConfig = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager.eventConfig;
            _currentState = popupState;
            claimButton.onClick.AddListener(HidePopUp);
            SetupPopupState();
        }

        #region Private methods

        /// <summary>
        /// The object sets are toggled before the setup runs, so the setup's own changes, such as
        /// hiding the claim button in INFO, are applied last and win.
        /// </summary>
        private void SetupPopupState()
        {
            foreach (GameObject stateObject in infoStateObjects)
            {
                stateObject.SetActive(_currentState == RewardPopupState.INFO);
            }

            foreach (GameObject stateObject in claimStateObjects)
            {
                stateObject.SetActive(_currentState == RewardPopupState.CLAIM);
            }

            switch (_currentState)
            {
                case RewardPopupState.INFO:
                    SetupInfoState();
                    break;
                case RewardPopupState.CLAIM:
                    SetupClaimState();
                    break;
            }
        }

        private void SetupClaimState()
        {
            _rewardClaimSequence = CreateRewardAnimationSequence();
            _rewardClaimSequence.Play();

            AudioSkin chestOpenSkin = SkinManager.GetAudioSkin(CHEST_OPEN_AUDIO_KEY);
            TPApp.Audio.PlaySound(chestOpenSkin.AudioKey, true, -1);

            chestSpine.AnimationState.SetAnimation(0, CHEST_OPEN_ANIMATION_NAME, false);
            chestSpine.AnimationState.AddAnimation(0, CHEST_OPEN_IDLE_ANIMATION_NAME, true, 0);
        }

        private void SetupInfoState()
        {
            // The info state has nothing to claim, so the claim button is hidden and the rewards
            // are placed straight into the panel without animation.
            claimButton.gameObject.SetActive(false);

            foreach(SpecialEventReward rewardConfig in _parallelEventConfig.rewards)
            {
                InstantiateRewardLayout(rewardConfig, rewardsPanel);
            }            

            chestSpine.AnimationState.SetAnimation(0, CHEST_IDLE_ANIMATION_NAME, true);
        }

        private Transform InstantiateRewardLayout(SpecialEventReward rewardConfig, Transform parent)
        {
            // Soft currency rewards use the currency layout; every other reward type uses the
            // booster layout.
            SpecialEventRewardUI rewardUIPrefab = (rewardConfig.reward != SpecialEventReward.EventRewardType.SOFT_CURRENCY) ? rewardBoosterUIPrefab : rewardCurrencyUIPrefab;
            SpecialEventRewardUI rewardUI = TPApp.InstanceManager.InstantiateAs<SpecialEventRewardUI>(rewardUIPrefab, parent, false);
            // The world position is reset to the origin; for claimed rewards the path tween then
            // drives the local position.
            rewardUI.transform.position = Vector3.zero;
            rewardUI.Init(rewardConfig);

            return rewardUI.transform;
        }

        /// <summary>
        /// Every reward tween is inserted at time 0 and staggered only by its own delay, so three
        /// rewards get delays of 0, 0.15 and 0.30 s. The whole sequence waits 1.2 s before
        /// starting, and the chest loop sound starts from a callback appended at its end.
        /// </summary>
        private Sequence CreateRewardAnimationSequence()
        {
            float rewardIntervalTime = 0.15f;
            float delayAnimationTime = 1.2f;
            Sequence sequence = DOTween.Sequence();

            float delay = 0f;
            foreach (SpecialEventReward rewardConfig in _parallelEventConfig.rewards)
            {
                Transform rewardObject = InstantiateRewardLayout(rewardConfig, this.transform);
                Tween rewardTween = CreateRewardAnimationTween(rewardObject, delay);
                delay += rewardIntervalTime;
                sequence.Insert(0, rewardTween);
            }
            
            sequence.SetDelay(delayAnimationTime);
            AudioSkin loopSkin = SkinManager.GetAudioSkin(CHEST_LOOP_AUDIO_KEY);
            sequence.AppendCallback(() => { chestLoopHandle = TPApp.Audio.PlaySound(loopSkin.AudioKey, true, -1); });            

            return sequence;
        }

        /// <summary>
        /// Builds one reward's flight. The reward starts at zero scale and, when the path starts,
        /// grows back to its original scale with an OutBack ease while the out sound plays. On
        /// arrival it gets a punch scale, is reparented into the rewards panel and plays the arrive
        /// sound.
        /// </summary>
        private Tween CreateRewardAnimationTween(Transform rewardObject, float delay)
        {
            List<Vector3> lockerPositions = new List<Vector3>();
            Vector3 defaultScale = rewardObject.localScale;

            rewardObject.localScale = Vector3.zero;

            for (int i = 0; i < rewardAnimationPoints.Length; i++)
            {
                Vector3 position = new Vector3(rewardAnimationPoints[i].transform.localPosition.x, rewardAnimationPoints[i].transform.localPosition.y, 0);
                lockerPositions.Add(position);
            }

            // A linear path through all points over 1 s, timed by the ease curve set in the
            // inspector.
            Tween tween = rewardObject.DOLocalPath(lockerPositions.ToArray(), 1.0f, PathType.Linear);
            tween.SetDelay(delay);
            tween.SetEase(tweenEase.customCurve);

            //OnStart
            AudioSkin outSkin = SkinManager.GetAudioSkin(CHEST_REWARD_OUT_AUDIO_KEY);
            tween.OnStart(() =>
            {
                float scaleAnimationTime = 0.6f;
                rewardObject.DOScale(defaultScale, scaleAnimationTime).SetEase(Ease.OutBack).Play();
                TPApp.Audio.PlaySound(outSkin.AudioKey, true, -1);
            });

            //OnComplete
            AudioSkin arriveSkin = SkinManager.GetAudioSkin(CHEST_REWARD_ARRIVE_AUDIO_KEY);
            tween.OnComplete(() =>
            {
                Vector3 punchRate = new Vector3(0.3f, 0.3f, 0);
                rewardObject.DOPunchScale(punchRate, 0.3f, 10, 1f).Play();
                rewardObject.SetParent(rewardsPanel.transform);
                TPApp.Audio.PlaySound(arriveSkin.AudioKey, true, -1);
            });

            return tween;
        }

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Unregisters the claim button, stops the chest loop only if it was started and is still
        /// playing, and passes the claim sequence to DOTween.Kill; the sequence is still null in
        /// the INFO state.
        /// </summary>
        private void OnDestroy()
        {
            claimButton.onClick.RemoveAllListeners();

            if (chestLoopHandle != null && chestLoopHandle.IsPlaying())
            {
                chestLoopHandle.Stop();
            }          

            DOTween.Kill(_rewardClaimSequence);
        }

        #endregion
    }
}
