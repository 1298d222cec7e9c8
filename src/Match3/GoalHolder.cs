/*
 * On Start, adds one copy of the layout prefab under this object for each piece-collect goal,
 * using that piece's HUD icon. It adds one more copy for the treasure goal when the treasure
 * target is above zero. Each copy is filled through GoalHolderLayout.UpdateLayout and reset to
 * unit scale.
 */
namespace Match3
{
    using UnityEngine;
    using UnityEngine.Assertions;

    public class GoalHolder : MonoBehaviour
    {
        public GoalHolderLayout layout;

        private void InsertGoalsUI()
        {
            var pieceConfig = LogicalBoard.Instance.piecesConfig;
            var goals = GoalsManager.instance.GetPieceCollectGoalsDictionary();
            foreach (var keyValue in goals)
            {
                var goalsUI = FendaDex.TPApp.InstanceManager.InstantiateAs<GoalHolderLayout>(layout, base.transform, false);
                // The icon is looked up in knownPieces by the goal's piece id.
                goalsUI.UpdateLayout(keyValue.Value, pieceConfig.knownPieces[keyValue.Value.id].hudIcon);
                goalsUI.transform.localScale = Vector3.one;
            }

            var treasureGoalStatus = GoalsManager.instance.GetTreasureCollectGoalStatus();

            // A treasure target of zero or less counts as no treasure goal, so no entry is added.
            if (treasureGoalStatus.goal > 0)
            {
                var goalsUI = FendaDex.TPApp.InstanceManager.InstantiateAs<GoalHolderLayout>(layout, base.transform, false);
                goalsUI.UpdateLayout(treasureGoalStatus, GoalsUIController.instance.treasureCollectSprite);
                goalsUI.transform.localScale = Vector3.one;
            }
        }

        private void Start()
        {
            InsertGoalsUI();
        }
    }
}
