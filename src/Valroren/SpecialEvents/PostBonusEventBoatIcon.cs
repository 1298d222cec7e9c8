/*
 * Plays the boat icon's "enter" and "idle" Spine animations on the `SkeletonGraphic` that
 * `RequireComponent` keeps on the same object. `Awake` caches that component and asserts it
 * exists. With `forceStart` set, each transition replaces whatever plays on the track at once and
 * ignores `delay`. Otherwise it queues the animation after the track's current entry, passing
 * `delay` through.
 */
using Match3;
using Spine;
using Spine.Unity;
using FendaDex;
using UnityEngine;

namespace Valroren.SpecialEvents
{
	[RequireComponent(typeof(SkeletonGraphic))]
    public class PostBonusEventBoatIcon : PostBonusIconBase
    {
        private const string SHIP_ENTER_ANIMATION_NAME = "enter";
        private const string SHIP_IDLE_ANIMATION_NAME = "idle";

        private const string ERR_NULL_SKELETON_GRAPHICS = "PostBonusEventBoatIcon: null skeleton graphics component!";

        private SkeletonGraphic _boatSpine;

        public override void TransitionToEnter(int track = 0, bool forceStart = false, bool loop = false, float delay = 0)
        {
            // `SetAnimation` replaces the current track entry at once, which is why `delay` is not
            // used on this branch.
            if (forceStart)
            {
                _boatSpine.AnimationState.SetAnimation(track, SHIP_ENTER_ANIMATION_NAME, loop);
            }
            else
            {
                // `AddAnimation` queues the clip after the current entry instead of cutting it
                // off.
                _boatSpine.AnimationState.AddAnimation(track, SHIP_ENTER_ANIMATION_NAME, loop, delay);
            }
        }

        public override void TransitionToIdle(int track = 0, bool forceStart = false, bool loop = false, float delay = 0)
        {
            if (forceStart)
            {
                _boatSpine.AnimationState.SetAnimation(track, SHIP_IDLE_ANIMATION_NAME, loop);
            }
            else
            {
                _boatSpine.AnimationState.AddAnimation(track, SHIP_IDLE_ANIMATION_NAME, loop, delay);
            }
        }

        private void Awake()
        {
            _boatSpine = GetComponent<SkeletonGraphic>();
            FenleLix.Assert(_boatSpine != null, ERR_NULL_SKELETON_GRAPHICS);
        }
    }
}
