using UnityEngine;
using FendaDex;

namespace Match3
{
    public class IdleState : StateMachineBehaviour
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            //If there is no booster, enable the screen to receive inputs.
            if(TPSingleton<PlayerStatus>.Instance.playerBoosters.activePreGameBoosters == 0 && Match3Controller.instance.gameOver==false)
            {
                Match3Controller.instance.SetTouchInteraction(true);
            }

            VisualBoard.Instance.FillEmptyTiles();
            //We can calculate if there is any MatchHint available on the logical board and request the available ones.
            BoardAnimationController.instance.TriggerMatchHintCheck();

            // This forces a full collection every time the board goes idle.
            System.GC.Collect();


            Match3Controller.instance.Stabilize();
        }
    }
}
