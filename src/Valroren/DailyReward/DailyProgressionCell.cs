/*
 * Drives one cell's Spine animation on track 0 of a child SkeletonGraphic and hides its flower
 * icon at start. Init must run first because it caches the SkeletonGraphic, and until then every
 * transition and callback method does nothing. The TransitionTo methods replace whatever is
 * playing, while the AddTransitionTo methods queue behind the current entry. The two that take a
 * delegate attach it only to the End event of the entry they queued.
 */
using Spine;
using Spine.Unity;
using FendaDex;
using UnityEngine;
using AnimationState = Spine.AnimationState;

namespace Valroren.DailyReward
{
    public class DailyProgressionCell : MonoBehaviour
    {
        #region Inspector

        [Header("Animation config"), SpineAnimation] public string idleAnimation;
        [SpineAnimation] public string activeAnimation;
        [SpineAnimation] public string activeOutAnimation;
        [SpineAnimation] public string completeAnimation;
        [SpineAnimation] public string idleLostAnimation;
        [SpineAnimation] public string lostOutAnimation;

        public GameObject flowerIcon;

        #endregion

        const int TRACK_INDEX = 0;

        SkeletonGraphic _skeletonGraphic;

        public void Init()
        {
            _skeletonGraphic = GetComponentInChildren<SkeletonGraphic>();
            FenleLix.Assert(_skeletonGraphic != null, "DailyProgressionCell: missing SkeletonGraphic");

            if (flowerIcon != null)
            {
                flowerIcon.SetActive(false);
            }
        }

        #region Transitions

        public void TransitionToComplete()
        {
            SetAnimation(completeAnimation, true);
        }

        public void TransitionToActive()
        {
            SetAnimation(activeAnimation, true);
        }

        public void TransitionToIdle()
        {
            SetAnimation(idleAnimation, true);
        }

        /// <summary>
        /// Plays the out animation once and queues the complete animation to loop after it; with a
        /// delay of 0, Spine starts it when the out animation finishes.
        /// </summary>
        public void TransitionToActiveOut()
        {
            SetAnimation(activeOutAnimation, false);
            AddAnimation(completeAnimation, true, 0f);
        }

        public void AddTransitionToIdleLost()
        {
            AddAnimation(idleLostAnimation, false, 0f);
        }

        public void AddTransitionToLostOut()
        {
            AddAnimation(lostOutAnimation, false, 0f);
        }

        /// <summary>
        /// The callback fires when the queued entry stops being applied, which for a looping entry
        /// means another entry replaced it or the track was cleared. If the name is empty or Init
        /// has not run, no entry exists and the callback never fires.
        /// </summary>
        public void AddTransitionToActive(AnimationState.TrackEntryDelegate onTransitionEnd, float delay)
        {
            TrackEntry entry = AddAnimation(activeAnimation, true, delay);
            if (entry != null && onTransitionEnd != null)
            {
                entry.End += onTransitionEnd;
            }
        }

        public void AddTransitionToIdle(AnimationState.TrackEntryDelegate onTransitionEnd, float delay)
        {
            TrackEntry entry = AddAnimation(idleAnimation, true, delay);
            if (entry != null && onTransitionEnd != null)
            {
                entry.End += onTransitionEnd;
            }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Subscribes to the End event of the whole AnimationState, so the callback runs for every
        /// entry that ends; each call adds another subscription, so pair it with
        /// RemoveStateEndCallback.
        /// </summary>
        public void SetStateEndCallback(AnimationState.TrackEntryDelegate callback)
        {
            if (_skeletonGraphic != null)
            {
                _skeletonGraphic.AnimationState.End += callback;
            }
        }

        public void RemoveStateEndCallback(AnimationState.TrackEntryDelegate callback)
        {
            if (_skeletonGraphic != null)
            {
                _skeletonGraphic.AnimationState.End -= callback;
            }
        }

        #endregion

        /// <summary>
        /// Returns null instead of calling Spine when the name is empty, so an unset Inspector
        /// field skips that step.
        /// </summary>
        TrackEntry SetAnimation(string animationName, bool loop)
        {
            if (_skeletonGraphic == null || string.IsNullOrEmpty(animationName))
            {
                return null;
            }

            return _skeletonGraphic.AnimationState.SetAnimation(TRACK_INDEX, animationName, loop);
        }

        TrackEntry AddAnimation(string animationName, bool loop, float delay)
        {
            if (_skeletonGraphic == null || string.IsNullOrEmpty(animationName))
            {
                return null;
            }

            return _skeletonGraphic.AnimationState.AddAnimation(TRACK_INDEX, animationName, loop, delay);
        }
    }
}
