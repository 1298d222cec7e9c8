/*
 * Controller with order 1 and default delays of 0 s and 0.1 s. Its initial state deactivates the
 * object until a transition in reactivates it.
 */
using UnityEngine;
using Valroren.MapAnimations;

namespace Valroren.MapAnimations
{
    public class GardenAnimationController : SingleAnimationController
    {
        private const float DEFAULT_CATEGORY_DELAY = 0f;
        private const float DEFAULT_ANIMATION_DELAY = 0.1f;

        void Awake ()
        {
            SetDelays(DEFAULT_CATEGORY_DELAY, DEFAULT_ANIMATION_DELAY);
            order = 1;
        }

        public override void ApplyInitialState()
        {
            gameObject.SetActive(false);
        }
    }
}
