using System.Collections.Generic;

namespace Match3.StageEditor
{
    /// <summary>
    /// Plain data holder for one automatic player run; every field is public and nothing in this
    /// class fills or checks it.
    /// </summary>
    public class AutomaticPlayerOutput
    {
        public int moves;
        public int movesLeft;
        /// <summary>
        /// Info for each goal in the current stage.
        /// </summary>
        public List<GoalStatus> goals;
        /// <summary>
        /// Tells the number of Special Items that were created by the Automatic Player. 
        /// </summary>
        public int specialPiecesCreated;
        /// <summary>
        /// Gives the number of times a shuffle has been applied on the stage.
        /// </summary>
        public int shuffles;
        public bool won;

        public bool WonWithMoreMoves;

        public GoalStatus DrinkGoalStatus;
    }
}
