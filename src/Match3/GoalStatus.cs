/*
 * Two plain records: one goal's display status, and the live collected/goal count for a collect
 * goal.
 */
namespace Match3
{
    public class GoalStatus
    {
        public string goalName;
        public double goal;
        public double collected;
        public int GoalId;
    }

    public class CollectGoalState
    {
        public int id = -1;
        public int collected;
        public int goal;
    }
}
