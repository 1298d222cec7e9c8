/*
 * Plain data record for one stage's batch result: the settings the bot ran with plus the
 * aggregated figures. BatchAggregateOutput fills it and CSVReport writes it as one CSV row.
 */
namespace Match3.StageEditor {
    public class BatchAttemptRunOutput {
        public string StageName;
        public string StageHash;
        public int StageTargetMoves;
        public int MovesTested;
        public AutomaticPlayerProfile BotProfile;
        public float BotIntelligence;
        public int NumberOfAttempts;
        public bool DoubleFruitEnabled;
        public bool MissingFruitEnabled;
        public bool UseTenMoreMoves;
        public int MovesThreshold;
        public int DelayedMovesThreshold;
        public int MissingFruitMinimumProbability;
        public double WinRate;
        public int MinimumWinMoves;
        public double WinAverageMoves;
        /// <summary>
        /// Share of lost attempts that still collected at least 85% of the counted goals.
        /// </summary>
        public double FuuFactor;
        public double UsedFiveMoreMovesPercentage;
        public double UsedTenMoreMovesPercentage;
    }
}
