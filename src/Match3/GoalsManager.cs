/*
 * Tracks a stage's collect goals per piece id, plus one treasure goal, and raises events when
 * their counts change. Init builds the goals from a StageConfig and must run before UpdateGoals,
 * since UpdateGoals reads the piece config that Init stores. UpdateGoals credits each destroyed
 * piece to its goal, either directly or through its bubble or matchable id. The other methods
 * report progress, force a win or loss state, and fill the analytics event. Goal state objects are
 * shared with event listeners and with the dictionary getter, so changes made to them are seen by
 * every holder.
 */
using System;
using System.Collections.Generic;
using Valroren.Analytics;

namespace Match3
{
    public class GoalsManager
    {
        private const string TREASURE_GOAL_NAME = "Seahorse";

        /// <summary>
        /// Each new GoalsManager replaces this static reference, so it points at the most recently
        /// constructed instance.
        /// </summary>
        public static GoalsManager instance { get; private set; }

        public event Action<CollectGoalState> OnUpdatePieceGoal;
        public event Action<CollectGoalState> OnUpdateTreasureGoal;

        private Dictionary<int, CollectGoalState> _pieceGoals;
        private CollectGoalState _treasureGoal;
        private PieceConfig _pieceConfig;

        public GoalsManager()
        {
            instance = this;
            _pieceGoals = new Dictionary<int, CollectGoalState>();
            _treasureGoal = new CollectGoalState();
        }

        public void Init(StageConfig stageConfig, LogicalBoard logicalBoard)
        {
            _pieceConfig = logicalBoard.piecesConfig;
            _pieceGoals.Clear();

            // Entries with zero or negative amounts are ignored, and repeated piece ids are
            // merged: entries of 10 and 15 for one id give a single goal of 25.
            foreach (GoalCollectPieceEntry goalEntry in stageConfig.collectGoals)
            {
                if (goalEntry.amount <= 0)
                {
                    continue;
                }

                CollectGoalState goalState;
                if (_pieceGoals.TryGetValue(goalEntry.pieceId, out goalState))
                {
                    goalState.goal += goalEntry.amount;
                    continue;
                }

                _pieceGoals.Add(goalEntry.pieceId, new CollectGoalState
                {
                    id = goalEntry.pieceId,
                    collected = 0,
                    goal = goalEntry.amount
                });
            }

            // The treasure goal is the number of treasure entries in the stage, or 0 when the list
            // is null; a goal of 0 is met from the start.
            _treasureGoal = new CollectGoalState
            {
                id = -1,
                collected = 0,
                goal = stageConfig.collectTreasures != null ? stageConfig.collectTreasures.Count : 0
            };
        }

        /// <summary>
        /// An id counts as a goal when it has its own goal, when it is a bubble and a general
        /// bubble goal exists, or when it is matchable and its matchable id has a goal.
        /// </summary>
        public bool IsAGoal(int pieceOrMatchableId)
        {
            if (pieceOrMatchableId == -1)
            {
                return false;
            }

            if (_pieceGoals.ContainsKey(pieceOrMatchableId))
            {
                return true;
            }

            PieceConfigEntry pieceConfig;
            if (_pieceConfig == null || !_pieceConfig.knownPieces.TryGetValue(pieceOrMatchableId, out pieceConfig))
            {
                return false;
            }

            // Unlike UpdateGoals, this checks only the general bubble goal for a bubble, not the
            // bubble's matchable id.
            if (pieceConfig.isBubble)
            {
                return _pieceGoals.ContainsKey(_pieceConfig.generalBubbleId);
            }

            return pieceConfig.matchable && pieceConfig.matchableId != -1 && _pieceGoals.ContainsKey(pieceConfig.matchableId);
        }

        public void UpdateGoals(List<DestroyedPiece> destroyedPieces, List<int> discoveredTreasures)
        {
            for (int i = 0; i < destroyedPieces.Count; i++)
            {
                int pieceId = destroyedPieces[i].piece.id;

                // A piece with its own goal is credited once and skips the bubble and matchable
                // checks below.
                if (_pieceGoals.ContainsKey(pieceId))
                {
                    CollectPiece(pieceId);
                    continue;
                }

                PieceConfigEntry pieceConfig;
                // Unknown ids and -1 are ignored here, but _pieceConfig must already be set by
                // Init.
                if (pieceId == -1 || !_pieceConfig.knownPieces.TryGetValue(pieceId, out pieceConfig))
                {
                    continue;
                }

                // One destroyed bubble can credit two goals: the general bubble goal and the goal
                // of its matchable id.
                if (pieceConfig.isBubble)
                {
                    if (_pieceGoals.ContainsKey(_pieceConfig.generalBubbleId))
                    {
                        CollectPiece(_pieceConfig.generalBubbleId);
                    }
                    if (pieceConfig.matchableId != -1 && _pieceGoals.ContainsKey(pieceConfig.matchableId))
                    {
                        CollectPiece(pieceConfig.matchableId);
                    }
                }
                else if (pieceConfig.matchable && pieceConfig.matchableId != -1 && _pieceGoals.ContainsKey(pieceConfig.matchableId))
                {
                    CollectPiece(pieceConfig.matchableId);
                }
            }

            // The treasure event fires only when at least one treasure was found in this update.
            if (discoveredTreasures.Count > 0)
            {
                _treasureGoal.collected += discoveredTreasures.Count;
                if (OnUpdateTreasureGoal != null)
                {
                    OnUpdateTreasureGoal(_treasureGoal);
                }
            }
        }

        /// <summary>
        /// With no piece goals and a treasure goal of 0, this returns true.
        /// </summary>
        public bool AreAllGoalsCompleted()
        {
            foreach (CollectGoalState goalState in _pieceGoals.Values)
            {
                if (goalState.collected < goalState.goal)
                {
                    return false;
                }
            }

            return _treasureGoal.collected >= _treasureGoal.goal;
        }

        public int GetPieceCollectGoal(int id)
        {
            CollectGoalState goalState;
            return _pieceGoals.TryGetValue(id, out goalState) ? goalState.goal : 0;
        }

        public int GetNumberOfCollectedPieces(int id)
        {
            CollectGoalState goalState;
            return _pieceGoals.TryGetValue(id, out goalState) ? goalState.collected : 0;
        }

        /// <summary>
        /// Returns the live dictionary itself, so any change made by a caller alters the tracked
        /// goals.
        /// </summary>
        public Dictionary<int, CollectGoalState> GetPieceCollectGoalsDictionary()
        {
            return _pieceGoals;
        }

        public CollectGoalState GetTreasureCollectGoalStatus()
        {
            return _treasureGoal;
        }

        public void GetCollectGoalsStatus(ref List<GoalStatus> goalsStatus)
        {
            goalsStatus.Clear();
            foreach (CollectGoalState goalState in _pieceGoals.Values)
            {
                goalsStatus.Add(new GoalStatus
                {
                    goalName = GetGoalName(goalState.id),
                    goal = goalState.goal,
                    collected = goalState.collected,
                    GoalId = goalState.id
                });
            }
        }

        public void LogGoalsAnalytics()
        {
            GameLevelFinishedEvent finishedEvent = Match3Statistics.Instance.GameLevelFinishedEvent;
            finishedEvent.objectiveTypes.Clear();
            finishedEvent.objectiveGoals.Clear();
            finishedEvent.objectiveGoalsReached.Clear();

            foreach (CollectGoalState goalState in _pieceGoals.Values)
            {
                finishedEvent.objectiveTypes.Add(GetGoalName(goalState.id));
                finishedEvent.objectiveGoals.Add(goalState.goal);
                // Collected counts can exceed the goal, so the reported amount is capped at the
                // goal.
                finishedEvent.objectiveGoalsReached.Add(Math.Min(goalState.collected, goalState.goal));
            }

            // The treasure goal is logged only when the stage actually has one.
            if (_treasureGoal.goal > 0)
            {
                finishedEvent.objectiveTypes.Add(TREASURE_GOAL_NAME);
                finishedEvent.objectiveGoals.Add(_treasureGoal.goal);
                finishedEvent.objectiveGoalsReached.Add(Math.Min(_treasureGoal.collected, _treasureGoal.goal));
            }
        }

        public void SetAllGoalsStatusForWinOrLose(bool win)
        {
            foreach (CollectGoalState goalState in _pieceGoals.Values)
            {
                // Every piece goal is set to full or zero and announced, so listeners refresh even
                // when the value is unchanged.
                goalState.collected = win ? goalState.goal : 0;
                if (OnUpdatePieceGoal != null)
                {
                    OnUpdatePieceGoal(goalState);
                }
            }

            _treasureGoal.collected = win ? _treasureGoal.goal : 0;
            // Unlike piece goals, the treasure event is skipped when there is no treasure goal.
            if (_treasureGoal.goal > 0 && OnUpdateTreasureGoal != null)
            {
                OnUpdateTreasureGoal(_treasureGoal);
            }
        }

        private void CollectPiece(int goalId)
        {
            // The indexer throws for an unknown id, so callers check ContainsKey first.
            CollectGoalState goalState = _pieceGoals[goalId];
            goalState.collected++;

            if (OnUpdatePieceGoal != null)
            {
                OnUpdatePieceGoal(goalState);
            }
        }

        private string GetGoalName(int goalId)
        {
            PieceConfigEntry pieceConfig;
            if (_pieceConfig == null || !_pieceConfig.knownPieces.TryGetValue(goalId, out pieceConfig))
            {
                return goalId.ToString();
            }

            // An empty goalAnalyticsName falls back to the config name; an unknown id is reported
            // as its number.
            return string.IsNullOrEmpty(pieceConfig.goalAnalyticsName) ? pieceConfig.name : pieceConfig.goalAnalyticsName;
        }
    }
}
