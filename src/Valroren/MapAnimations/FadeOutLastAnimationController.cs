/*
 * Transition controller with order 5, a default category delay of 1.8 s and a default animation
 * delay of 0.1 s, using the base animation behaviour.
 */
using UnityEngine;
using Valroren.MapAnimations;

namespace Valroren.MapAnimations
{
    public class FadeOutLastAnimationController : SingleAnimationController
    {
        private const float DEFAULT_CATEGORY_DELAY = 1.8f;
        private const float DEFAULT_ANIMATION_DELAY = 0.1f;

        void Awake ()
        {
            SetDelays(DEFAULT_CATEGORY_DELAY, DEFAULT_ANIMATION_DELAY);
            order = 5;
        }
    }
}
