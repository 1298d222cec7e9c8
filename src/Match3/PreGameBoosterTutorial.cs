/*
 * Removes the pre-game booster tutorial overlay when a HidePreGameBoosterTutorial event arrives.
 * It fires the Exit trigger, then destroys the object after a delay equal to the length of the
 * animator state current on layer 0 at that moment. The listener is added in Awake and removed in
 * OnDestroy.
 */
using Match3.Analytics;
using Valroren.ScreenFlow;
using FendaDex;
using FendaDex.Events;
using UnityEngine;
using UnityEngine.Events;

namespace Match3 {
    public class PreGameBoosterTutorial : MonoBehaviour
    {
        private const string EXIT_ANIMATION_TRIGGER = "Exit";

        private Animator animator;
        
        private void HideTutorial(TPEvent hideEvent) {
            animator.SetTrigger(EXIT_ANIMATION_TRIGGER);

            var animationState = animator.GetCurrentAnimatorStateInfo(0);
            var delayTime = animationState.length;
            
            TPTimer.RunWithDelay(delayTime, () => {
                TPApp.InstanceManager.Destroy(gameObject);
            });
        }
        
        private void Awake() {
            animator = GetComponent<Animator>();
            
            TPEventManager.AddEventListener<HidePreGameBoosterTutorial>(HideTutorial);
        }

        private void OnDestroy() {
            TPEventManager.RemoveEventListener<HidePreGameBoosterTutorial>(HideTutorial);
        }
    }
}
