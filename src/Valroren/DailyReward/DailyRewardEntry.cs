/*
 * One pickable flower in the daily reward pop-up: a Spine-animated button that loops an idle
 * animation, opens when picked, and holds a prize display for the pack it reveals. The pop-up
 * creates each flower and sets golden or pink and its owner. Start then picks the matching
 * animation set and skin, wires the click, and builds a lookup from reward type to animation info.
 * Opening plays the open animation once, after which an End handler switches to the looping open
 * idle and unsubscribes itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Spine.Unity;
using Valroren.Utils;
using FendaDex;
using Spine;
using UnityEngine;

namespace Valroren.DailyReward
{
    [RequireComponent(typeof(Button), typeof(Graphic), typeof(CanvasGroup))]
    public class DailyRewardEntry : MonoBehaviour
    {
        #region Actions
        /// <summary>
        /// Raised with this entry on click. The pop-up subscribes here to reveal the packs on all
        /// flowers.
        /// </summary>
        public Action<DailyRewardEntry> OnButtonClicked;
        #endregion

        #region Inspector

        [Header("Animation config"), SpineBone] public string bone;
        [SpineAnimation] public string openAnimation;
        [SpineAnimation] public string openIdleAnimation;
        [SpineAnimation] public string idleAnimation;

        [SpineAnimation] public string pinkOpenAnimation;
        [SpineAnimation] public string pinkOpenIdleAnimation;
        [SpineAnimation] public string pinkIdleAnimation;

        [SpineAnimation] public string goldenOpenAnimation;
        [SpineAnimation] public string goldenOpenIdleAnimation;
        [SpineAnimation] public string goldenIdleAnimation;

        [SpineAnimation] public string openAnimationNoFx;
        [SpineAnimation] public string openIdleAnimationNoFx;
        [SpineSkin] public string skin;
        /// <summary>
        /// Used as the disabled button color and the prize tint on flowers the player did not pick.
        /// </summary>
        public Color missedRewardTint;

        #endregion

        /// <summary>
        /// The idle loop starts after a random delay between these bounds, so the flowers' loops
        /// don't begin together.
        /// </summary>
        public const float IDLE_DELAY_MIN = 0.4f;
        public const float IDLE_DELAY_MAX = 1.0f;
        public const string LAST_DAY_SKIN_NAME = "golden";
        public const string DEFAULT_SKIN_NAME = "pink_flower";

        [Header("Prizes")]
        public List<RewardAnimationInfo> rewardAnimationInfo;
        public DailyRewardPrize rewardPrizeHolder;

        CanvasGroup _canvasGroup;
        SkeletonGraphic _skeletonGraphic;
        private Button _button;
        RewardPack _rewardPack;
        /// <summary>
        /// Built in Start from rewardAnimationInfo. A later entry with the same reward type
        /// replaces an earlier one.
        /// </summary>
        Dictionary<RewardType, RewardAnimationInfo> _animationInfoCache;
        DailyRewardsPopup _popup;
        private bool _isGoldenFlower;

        /// <summary>
        /// Must be set before Start runs, because Start reads it to choose the animations and the
        /// skin.
        /// </summary>
        public void SetIsGoldenFlower(bool setValue)
        {
            _isGoldenFlower = setValue;
        }

        public void SetPopup(DailyRewardsPopup popup)
        {
            _popup = popup;
        }

        public void SetButtonInteractable(bool setValue)
        {
            // _canvasGroup is assigned only in Start, so this works only after Start has run.
            _canvasGroup.interactable = setValue;
        }

        /// <summary>
        /// Swaps the open animations for the no-effects variants. It has to run before
        /// TransitionToOpen for the swap to be used, which is the order the pop-up calls them in.
        /// </summary>
        public void ApplyMissedRewardTint()
        {
            var buttonColor = _button.colors;
            buttonColor.disabledColor = missedRewardTint;
            _button.colors = buttonColor;
            rewardPrizeHolder.TintPrizes(missedRewardTint);
            openAnimation = openAnimationNoFx;
            openIdleAnimation = openIdleAnimationNoFx;
        }

        public void TransitionToOpenIdle(TrackEntry trackEntry)
        {
            _skeletonGraphic.AnimationState.SetAnimation(0, openIdleAnimation, true);
            // Removes itself so later animation ends don't restart the open idle.
            _skeletonGraphic.AnimationState.End -= TransitionToOpenIdle;
        }

        public void TransitionToOpen()
        {
            _skeletonGraphic.AnimationState.SetAnimation(0, openAnimation, false);
            _skeletonGraphic.AnimationState.End += TransitionToOpenIdle;
        }

        /// <summary>
        /// Appends one info per pack item, in item order, to the given list and returns that same
        /// list. It needs the cache from Start, and throws KeyNotFoundException for an item type
        /// with no cached info.
        /// </summary>
        public List<RewardAnimationInfo> GetAnimationInfo(RewardPack pack, ref List<RewardAnimationInfo> animationInfo)
        {
            for (int i = 0, count = pack.itens.Count; i < count; i++)
            {
                animationInfo.Add(_animationInfoCache[pack.itens[i].type]);
            }

            return animationInfo;
        }

        private void ButtonClicked()
        {
            // The current day's cell leaves its active state before the pop-up's click listener
            // runs.
            _popup.GetCurrentDayCell().TransitionToActiveOut();
            OnButtonClicked?.Invoke(this);

            if (_isGoldenFlower)
            {
                TPApp.Audio.PlaySound("sfx_interface_dailyrewards_goldenflower_pick");
            }
            else
            {
                TPApp.Audio.PlaySound("sfx_interface_dailyrewards_flower_pick");
            }
        }


        // Use this for initialization
        void Start()
        {
            _skeletonGraphic = GetComponent<SkeletonGraphic>();
            _button = GetComponent<Button>();

            if (_isGoldenFlower)
            {
                idleAnimation = goldenIdleAnimation;
                openAnimation = goldenOpenAnimation;
                openIdleAnimation = goldenOpenIdleAnimation;
                _skeletonGraphic.Skeleton.SetSkin(LAST_DAY_SKIN_NAME);
            }
            else
            {
                idleAnimation = pinkIdleAnimation;
                openAnimation = pinkOpenAnimation;
                openIdleAnimation = pinkOpenIdleAnimation;
                _skeletonGraphic.Skeleton.SetSkin(DEFAULT_SKIN_NAME);
            }

            FenleLix.Assert(_skeletonGraphic != null);
            FenleLix.Assert(_button != null);

            _button.onClick.AddListener(ButtonClicked);

            TPTimer.RunWithDelay(UnityEngine.Random.Range(IDLE_DELAY_MIN,IDLE_DELAY_MAX), () =>
            {
                _skeletonGraphic.AnimationState.SetAnimation(0, idleAnimation, true);
            });

            // The prize display stays hidden until SetPrize activates it when the pack is
            // revealed.
            rewardPrizeHolder.gameObject.SetActive(false);
            rewardPrizeHolder.SetFlowerButton(this);

            _animationInfoCache = new Dictionary<RewardType, RewardAnimationInfo>();

            foreach (RewardAnimationInfo r in rewardAnimationInfo)
            {
                _animationInfoCache[r.rewardType] = r;
            }

            _canvasGroup = GetComponent<CanvasGroup>();

            // Starts non-interactable. The pop-up enables all flowers once its show sequence
            // allows a pick.
            SetButtonInteractable(false);
        }

    }
}
