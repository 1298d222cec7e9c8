/*
 * Sequences transition animations for map elements. Each SingleAnimationController sits on an
 * object with an Animator, has an order group and two delays, and starts its animation by firing a
 * Create or Destroy trigger. StateAnimationController collects the controllers beneath it in Init
 * and sorts them by order, then by world x. On a state transition it schedules each controller
 * through TPTimer: a group starts at its first member's category delay, and each later member
 * waits animationDelay longer than the one before. Init must run before the transition methods,
 * because they read the sorted array.
 */
using System;
using FendaDex;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace Valroren.MapAnimations
{
    public abstract class SingleAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Set by OnEnded and never cleared here, so AllAnimationsEnded is true only once every
        /// controller has called OnEnded.
        /// </summary>
        public bool animationEnded = false;
        public enum AnimationsInOrder
        {
            LightPostAnimationController = 0,
            GardenAnimationController = 1
        }

        public enum AnimationsOutOrder
        {
            FadeOutAnimationController = 0,
            GrassBouncingOutAnimationController = 1,
            RockSticksAndWoodBouncingAnimationController = 2,
            BouncingOutAnimationController = 3,
            SweepOutAnimationController = 4,
            FadeOutLastAnimationController = 5
        }

        public const string DESTROY_ANIMATION_TRIGGER = "Destroy";
        public const string CREATE_ANIMATION_TRIGGER = "Create";

        public System.Action OnAnimationEnded;

        /// <summary>
        /// Group number used both for sorting and for deciding when a new category delay starts.
        /// Subclasses set it in Awake.
        /// </summary>
        public int order { get; protected set; }

        /// <summary>
        /// -1 marks a delay as unset. SetDelays fills only delays still at -1, so a value set in
        /// the inspector overrides the subclass default.
        /// </summary>
        public float categoryDelay = -1f;

        public float animationDelay = -1f;

        public virtual void StartTransitionOutAnimation()
        {
            Animator anim = GetComponent<Animator>();
            anim.SetTrigger(DESTROY_ANIMATION_TRIGGER);
        }

        public virtual void StartTransitionInAnimation()
        {
            Animator anim = GetComponent<Animator>();
            // The object is activated before the trigger is set, because the Animator of an
            // inactive object does not run.
            gameObject.SetActive(true);
            anim.SetTrigger(CREATE_ANIMATION_TRIGGER);
        }

        public void OnEnded()
        {
            animationEnded = true;
            if (OnAnimationEnded != null)
                OnAnimationEnded();
        }
        
        /// <summary>
        /// Does nothing here. Some subclasses override it to deactivate their object, which
        /// StartTransitionInAnimation later reactivates.
        /// </summary>
        public virtual void ApplyInitialState()
        {
            
        }

        protected void SetDelays(float newCategoryDelay, float newAnimationDelay)
        {
            if(categoryDelay == -1f)
            {
                categoryDelay = newCategoryDelay;
            }

            if(animationDelay == -1f)
            {
                animationDelay = newAnimationDelay;
            }
        }
    }

    public class StateAnimationController : MonoBehaviour
    {
        public float animationsDelayTime = 0.2f;

        private SingleAnimationController[] _animations;
        
        public bool hasInAnimations { get; private set; }
        public bool hasOutAnimations { get; private set; }

        private bool _initialized;

        class SortAnimationComparer : Comparer<SingleAnimationController>
        {
            /// <summary>
            /// Sorts by ascending order, then left to right by world x within the same order, so
            /// later-scheduled members lie further right.
            /// </summary>
            public override int Compare(SingleAnimationController controller1, SingleAnimationController controller2)
            {
                if (controller1.order > controller2.order)
                    return 1;

                if (controller1.order < controller2.order)
                    return -1;
                
                return controller1.transform.position.x.CompareTo(controller2.transform.position.x);
            }
        }

        private void SortAnimations()
        {
            IComparer compararor = new SortAnimationComparer();
            Array.Sort(_animations, compararor);
        }
        
        public void StateTransitionOut()
        {
            // Needs at least one controller. Example: orders 0, 0, 1 with category delays 0, 0,
            // 0.4 and animation delays of 0.1 start at 0 s, 0.1 s and 0.4 s, because the running
            // delay resets at each new order.
            SingleAnimationController lastController = _animations[0]; //start with the first controller
            float animationController_Delay = lastController.categoryDelay;

            foreach(SingleAnimationController animationController in _animations)
            {
                if(lastController.order != animationController.order)
                {
                    animationController_Delay = animationController.categoryDelay; //only change category_delay if the animation is in a new category
                }

                TPTimer.RunWithDelay(animationController_Delay, animationController.StartTransitionOutAnimation);

                animationController_Delay += animationController.animationDelay;
                lastController = animationController;
            }
        }

        /// <summary>
        /// Same scheduling as StateTransitionOut, applied to each controller's
        /// StartTransitionInAnimation.
        /// </summary>
        public void StateTransitionIn()
        {
            SingleAnimationController lastController = _animations[0]; //start with the first controller
            float animationController_Delay = lastController.categoryDelay;

            foreach(SingleAnimationController animationController in _animations)
            {
                if(lastController.order != animationController.order)
                {
                    animationController_Delay = animationController.categoryDelay; //only change category_delay if the animation is in a new category
                }

                TPTimer.RunWithDelay(animationController_Delay, animationController.StartTransitionInAnimation);

                animationController_Delay += animationController.animationDelay;
                lastController = animationController;
            }
        }
        
        /// <summary>
        /// Unlike the transition methods, this tolerates a null array. It lets controllers hide
        /// themselves before a transition in.
        /// </summary>
        public void ApplyInAnimationStartState()
        {
            if (_animations != null)
            {
                foreach (SingleAnimationController animationController in _animations)
                {
                    animationController.ApplyInitialState();
                }
            }
        }
        
        /// <summary>
        /// Returns false as soon as any controller has not called OnEnded.
        /// </summary>
        public bool AllAnimationsEnded()
        {
            foreach(SingleAnimationController animationController in _animations)
            {
                if(animationController.animationEnded == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Matches any Animator parameter named Destroy, whatever its type. One match on any
        /// controller is enough.
        /// </summary>
        bool HasOutAnimations()
        {
            if (_animations == null)
            {
                return false;
            }

            foreach (var controller in _animations)
            {
                var animationParameter = controller.gameObject.GetComponent<Animator>().parameters;
            
                foreach (var parameter in animationParameter)
                {
                    if (parameter.name.Equals(SingleAnimationController.DESTROY_ANIMATION_TRIGGER))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same check as HasOutAnimations, but for the Create parameter.
        /// </summary>
        bool HasInAnimations()
        {
            if (_animations == null)
            {
                return false;
            }

            foreach (var controller in _animations)
            {
                var animationParameter = controller.gameObject.GetComponent<Animator>().parameters;

                foreach (var parameter in animationParameter)
                {
                    if (parameter.name.Equals(SingleAnimationController.CREATE_ANIMATION_TRIGGER))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void Init()
        {
            // The guard makes Init safe to call early, and Start's own call then does nothing.
            if (_initialized)
                return;
            
            // Without includeInactive, GetComponentsInChildren returns only active components,
            // including any on this object. If none are found, _animations stays as it was, which
            // is null the first time.
            if (GetComponentsInChildren<SingleAnimationController>().Length > 0)
            {
                _animations = GetComponentsInChildren<SingleAnimationController>();
                SortAnimations();
            }

            hasInAnimations  = HasInAnimations();
            hasOutAnimations = HasOutAnimations();

            _initialized = true;
        }

        public void Start()
        {
            Init();
        }
    }
}
