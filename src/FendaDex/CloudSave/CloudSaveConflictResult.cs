namespace FendaDex.CloudSave
{
    /// <summary>
    /// Immutable outcome of a save conflict: the chosen solution, and whether the user rather than
    /// the game picked it.
    /// </summary>
    public struct CloudSaveConflictResult
    {
        public readonly CloudSaveConflictSolution Solution;

        /// <summary>
        /// Indicates whether the solution was defined by the user
        /// (could be a game restriction? therefore false, or free choice; true.)
        /// </summary>
        public readonly bool SolutionByUser;

        public CloudSaveConflictResult(CloudSaveConflictSolution solution, bool solutionByUser)
        {
            this.Solution = solution;
            this.SolutionByUser = solutionByUser;
        }
    }
}
