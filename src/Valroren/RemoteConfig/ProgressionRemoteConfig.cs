/*
 * Describes per-stage overrides fetched remotely and checks them against a local reference stage.
 * The progression map holds, per key, a level config id and a RemoteStageConfig. ValidateStage
 * compares that entry's collect goals with the goals of a local StageConfig. It returns a readable
 * error string for the first problem found, or null when the entry passes or has no goals to
 * check.
 */
using Match3;
using System;
using System.Collections.Generic;

namespace Valroren.RemoteConfig
{
    [Serializable()]
    public class RemoteStageConfig
    {
        // Number of basic moves for level
        public int numberOfMoves;
        public List<GoalCollectPieceEntry> collectGoals;
        public string hardLevel;
        public string MissingFruitEnabled;
        public string DoubleFruitEnabled;
        public string MovesThreshold;
        public string DelayedMovesThreshold;
        public string MinimumDropProbability;
    }

    [Serializable()]
    public class ProgressionRemoteConfig : GenericRemoteConfig<ProgressionRemoteConfig>
    {
        public Dictionary<string, ProgressionStageConfig> progression;

        public class ProgressionStageConfig
        {
            public string gameLevelConfigId;
            public RemoteStageConfig stageConfig;

            public string ValidateStage(StageConfig referenceStageConfig)
            {
                // A missing stage config or goal list means there is nothing to validate, so the
                // entry counts as passing.
                if (stageConfig == null || stageConfig.collectGoals == null)
                    return null;
                // Only an excess is rejected, so fewer remote goals than the reference is allowed.
                // Example: 3 remote goals against 2 reference goals gives "goals amount 3 (2
                // expected)".
                if (stageConfig.collectGoals.Count > referenceStageConfig.collectGoals.Count)
                    return $"goals amount {stageConfig.collectGoals.Count} ({referenceStageConfig.collectGoals.Count} expected)";

                List<int> refPieceIds = new List<int>();
                foreach (GoalCollectPieceEntry refGoal in referenceStageConfig.collectGoals)
                {
                    refPieceIds.Add(refGoal.pieceId);
                }

                List<int> pieceIds = new List<int>();
                // Each goal must name a reference piece, ask for a positive amount and appear
                // once, and the first goal that breaks a rule ends the check.
                foreach (GoalCollectPieceEntry goal in stageConfig.collectGoals)
                {
                    if (!refPieceIds.Contains(goal.pieceId))
                        return string.Format("pieceId {0} not an objective", goal.pieceId);
                    if (goal.amount <= 0)
                        return string.Format("pieceId {0} amount = {1}", goal.pieceId, goal.amount);
                    // Runs after the objective and amount checks, so a repeated piece that also
                    // has amount 0 reports the amount error instead.
                    if (pieceIds.Contains(goal.pieceId))
                        return string.Format("duplicated pieceId {0}", goal.pieceId);
                    pieceIds.Add(goal.pieceId);
                }

                return null;
            }
        }
    }
}
