/*
 * Collects per-level match-3 analytics in a lazily created singleton: start and finish events,
 * special-piece usage counters, drink goal progress and grass-over-treasure tracking. Reset swaps
 * every event and helper for a fresh object and restarts the level clock, and the private
 * constructor calls it once. During play, callers feed destroyed pieces and special-piece uses and
 * set the win or lose status. LogGameLevelFinishEvents then stamps the duration since the last
 * Reset and submits both finish events. CalculateProgression turns collect goals into a progress
 * figure and counts drinks by distance travelled once InitDrinkProgress has run.
 */
using System;
using System.Collections.Generic;
using Match3;
using Match3.StageEditor;
using UnityEngine;

namespace Valroren.Analytics
{
    public class Match3Statistics
    {
        private const string FINISH_STATUS_WIN = "win";
        private const string FINISH_STATUS_LOSE = "lose";

        private static Match3Statistics instance;

        public static Match3Statistics Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Match3Statistics();
                }
                return instance;
            }
        }

        public GameLevelStartedEvent GameLevelStartedEvent { get; private set; }
        public GameLevelFinishedEvent GameLevelFinishedEvent { get; private set; }
        public GameLevelFinished2Event GameLevelFinished2Event { get; private set; }
        public DrinkGoalProgress DrinkGoalProgress { get; private set; }
        public MultiLevelStatisticsHelper MultiLevelStatisticsHelper { get; private set; }

        /// <summary>
        /// Real time at the last Reset; the finish duration is measured from here.
        /// </summary>
        private float levelStartTime;
        /// <summary>
        /// Set only by InitDrinkProgress and cleared by Reset; while false, drink goals count as
        /// plain collected amounts.
        /// </summary>
        private bool drinkProgressInitialized;

        private Match3Statistics()
        {
            Reset();
        }

        public void Reset()
        {
            GameLevelStartedEvent = new GameLevelStartedEvent();
            GameLevelFinishedEvent = new GameLevelFinishedEvent();
            GameLevelFinished2Event = new GameLevelFinished2Event();
            DrinkGoalProgress = new DrinkGoalProgress();
            MultiLevelStatisticsHelper = new MultiLevelStatisticsHelper();

            drinkProgressInitialized = false;
            // realtimeSinceStartup is unaffected by Time.timeScale, so slowed gameplay does not
            // shrink the measured duration.
            levelStartTime = Time.realtimeSinceStartup;
        }

        public void InitDrinkProgress(int totalDrinkGoals, Match3BoardGraph boardGraph)
        {
            DrinkGoalProgress.Init(totalDrinkGoals, boardGraph);
            drinkProgressInitialized = true;
        }

        public void CountDestroyedPieces(List<DestroyedPiece> destroyedPieces, int juiceId)
        {
            // Each destroyed piece goes to the grass helper, and pieces with the juice id also
            // advance drink progress at their own grid cell.
            foreach (DestroyedPiece destroyed in destroyedPieces)
            {
                MultiLevelStatisticsHelper.GrassAnalyticsHelper.DestroyGrassOverTreasure(destroyed.piece);
                if (destroyed.piece.id == juiceId)
                {
                    DrinkGoalProgress.CollectDrink(new GridPosition(destroyed.piece.x, destroyed.piece.y));
                }
            }
        }

        public void SetLevelFinishedStatus(bool won)
        {
            string finishStatus = won ? FINISH_STATUS_WIN : FINISH_STATUS_LOSE;
            GameLevelFinishedEvent.FinishStatus = finishStatus;
            GameLevelFinished2Event.FinishStatus = finishStatus;
        }

        public void LogGameLevelFinishEvents()
        {
            // Rounded to whole seconds, e.g. 83.6 seconds since Reset is sent as 84.
            GameLevelFinishedEvent.duration = Math.Round(Time.realtimeSinceStartup - levelStartTime);
            GameLevelFinishedEvent.Submit();
            GameLevelFinished2Event.Submit();
        }

        #region Special Pieces

        public void AddToRainbowCounter(int amount)
        {
            // Adds any amount, while the other counters step by one.
            GameLevelFinished2Event.rainbowPieceUsed += amount;
        }

        public void AddToLineCounter()
        {
            GameLevelFinished2Event.horizontalStripedPieceUsed++;
        }

        public void AddToCollumnCounter()
        {
            GameLevelFinished2Event.verticalStripedPieceUsed++;
        }

        public void AddToAreaCounter()
        {
            GameLevelFinished2Event.jamPieceUsed++;
        }

        #endregion

        #region Goals Progression

        /// <summary>
        /// Sums goal amounts as a double, the scale CalculateProgression is measured against; goals
        /// of 10 and 5 give 15.
        /// </summary>
        public double GetGoals(List<GoalCollectPieceEntry> collectGoals)
        {
            double goals = 0;
            foreach (GoalCollectPieceEntry goal in collectGoals)
            {
                goals += goal.amount;
            }
            return goals;
        }

        public double CalculateProgression(List<GoalCollectPieceEntry> collectGoals)
        {
            GoalsManager goalsManager = GoalsManager.instance;
            if (goalsManager == null)
            {
                // Without a goals manager nothing can be read, so progress is 0 instead of an
                // error.
                return 0;
            }

            // With no board the juice id is -1, so drink handling applies only to a goal using
            // that id.
            int juiceId = LogicalBoard.Instance != null ? LogicalBoard.Instance.piecesConfig.JuiceId : -1;

            double progression = 0;
            foreach (GoalCollectPieceEntry goal in collectGoals)
            {
                // Capped at the goal amount, so surplus on one goal cannot make up for another; 12
                // collected of 10 counts as 10.
                int collected = Math.Min(goalsManager.GetNumberOfCollectedPieces(goal.pieceId), goal.amount);
                if (goal.pieceId == juiceId && drinkProgressInitialized)
                {
                    progression += GetDrinkProgression(goal.amount, collected);
                }
                else
                {
                    progression += collected;
                }
            }
            return progression;
        }

        // Drinks count by the share of their way to the vanish tiles already travelled
        private double GetDrinkProgression(int drinkGoal, int collectedDrinks)
        {
            double initialDistance = DrinkGoalProgress.GetSumInitialMinDistanceToVanisher();
            // A zero, negative, infinite or NaN starting distance makes the ratio meaningless, so
            // drinks fall back to the collected count.
            if (initialDistance <= 0 || double.IsInfinity(initialDistance) || double.IsNaN(initialDistance))
            {
                return collectedDrinks;
            }

            double currentDistance = DrinkGoalProgress.GetSumMinClosestDistanceToVanisher();
            // Share of the starting distance already covered, clamped to 0..1; a start of 20 and a
            // current 5 give 0.75.
            double travelled = 1.0 - currentDistance / initialDistance;
            travelled = Math.Max(0.0, Math.Min(1.0, travelled));

            // Never below the collected count: with a goal of 4, 1 collected and 0.75 travelled,
            // the result is 3.
            return Math.Max(collectedDrinks, travelled * drinkGoal);
        }

        #endregion
    }
}
