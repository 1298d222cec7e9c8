/*
 * Transition controller with order 1, a default category delay of 0.4 s and a default animation
 * delay of 0.1 s. It plays a grass sound before firing Destroy and keeps the base transition in.
 */
using UnityEngine;
using FendaDex;
using Valroren.MapAnimations;

namespace Valroren.MapAnimations
{
    public class GrassBouncingOutAnimationController : SingleAnimationController
    {
        private const float DEFAULT_CATEGORY_DELAY = 0.4f;
        private const float DEFAULT_ANIMATION_DELAY = 0.1f;

        void Awake ()
        {
            SetDelays(DEFAULT_CATEGORY_DELAY, DEFAULT_ANIMATION_DELAY);
            order = 1;
        }

        public override void StartTransitionOutAnimation()
        {
            TPApp.Audio.PlaySound("sfx_narrative_map_clean_grass", true);
            base.StartTransitionOutAnimation();
        }

        public override void StartTransitionInAnimation()
        {
            base.StartTransitionInAnimation();
        }
    }
}
