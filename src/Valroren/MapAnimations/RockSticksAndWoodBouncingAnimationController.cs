/*
 * Transition controller with order 2, a default category delay of 0.8 s and a default animation
 * delay of 0.1 s. It plays a rock, sticks and wood sound before firing Destroy and keeps the base
 * transition in.
 */
using UnityEngine;
using Valroren.MapAnimations;
using FendaDex;

namespace Valroren.MapAnimations
{
    public class RockSticksAndWoodBouncingAnimationController : SingleAnimationController
    {
        private const float DEFAULT_CATEGORY_DELAY = 0.8f;
        private const float DEFAULT_ANIMATION_DELAY = 0.1f;

        void Awake ()
        {
            SetDelays(DEFAULT_CATEGORY_DELAY, DEFAULT_ANIMATION_DELAY);
            order = 2;
        }

        public override void StartTransitionOutAnimation()
        {
            TPApp.Audio.PlaySound("sfx_narrative_map_clean_rock_sticks_wood", true);
            base.StartTransitionOutAnimation();
        }

        public override void StartTransitionInAnimation()
        {
            base.StartTransitionInAnimation();
        }
    }
}
