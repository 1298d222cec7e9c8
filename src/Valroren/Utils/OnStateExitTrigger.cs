/*
 * On an Animator state, raises OnStateExitEvent when Unity reports that the state is exiting; with
 * no subscriber nothing happens.
 */
using System;
using UnityEngine;

namespace Valroren.Utils
{
    public class OnStateExitTrigger : StateMachineBehaviour
    {
        public Action OnStateExitEvent;

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (OnStateExitEvent != null)
            {
                OnStateExitEvent();
            }
        }
    }
}
