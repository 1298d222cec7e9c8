/*
 * Defines the game_level_finished event: callers set the level, move, currency, duration and
 * reshuffle fields and fill three objective lists, and Submit turns each list element into an
 * indexed parameter before submitting.
 */
using System.Collections.Generic;
using FendaDex;

namespace Valroren.Analytics {
    public class GameLevelFinishedEvent : TPAnalyticsEvent {
        public double gameLevelId;
        public List<string> objectiveTypes;
        public List<double> objectiveGoals;
        public List<double> objectiveGoalsReached;
        public double extraMovesRetries;
        public double movesUsed;
        public double movesLeft;
        public double movesPurchased;
        public bool didQuit;
        public double softCurrencySpent;
        public double softCurrencyEarned;
        public double duration;
        public double autoReshuffleInARow;
        public double autoReshuffleCount;
        public bool autoReshuffleEndGame;
        public string eventId;
        public string FinishStatus;
        public int Attempt;
        
        /// <summary>
        /// The lists start empty, so a Submit with no objectives adds no objective parameters.
        /// </summary>
        public GameLevelFinishedEvent() : base(10) {
            objectiveTypes = new List<string>();
            objectiveGoals = new List<double>();
            objectiveGoalsReached = new List<double>();
        }

        protected override string EventName {
            get { return "game_level_finished"; }
        }

        /// <summary>
        /// Hides the base Submit because it is not an override; call it on a GameLevelFinishedEvent
        /// reference so the parameters are added. The lists are not cleared afterwards.
        /// </summary>
        public void Submit() {
            AddParameter("game_level_id", gameLevelId);
            // The three lists are indexed separately and may differ in length; e.g. two types, two
            // goals and two reached values give objective_type_0 and _1, objective_goal_0 and _1,
            // and objective_goal_reached_0 and _1.
            for (int i = 0; i < objectiveTypes.Count; i++) {
                AddParameter(string.Format("objective_type_{0}", i), objectiveTypes[i]);
            }
            for (int i = 0; i < objectiveGoals.Count; i++) {
                AddParameter(string.Format("objective_goal_{0}", i), objectiveGoals[i]);
            }
            for (int i = 0; i < objectiveGoalsReached.Count; i++) {
                AddParameter(string.Format("objective_goal_reached_{0}", i), objectiveGoalsReached[i]);
            }
            AddParameter("extra_moves_retries", extraMovesRetries);
            AddParameter("moves_used", movesUsed);
            AddParameter("moves_left", movesLeft);
            AddParameter("moves_purchased", movesPurchased);
            AddParameter("did_quit", didQuit);
            AddParameter("soft_currency_spent", softCurrencySpent);
            AddParameter("soft_currency_earned", softCurrencyEarned);
            AddParameter("duration", duration);
            AddParameter("auto_reshuffle_in_a_row", autoReshuffleInARow);
            AddParameter("auto_reshuffle_count", autoReshuffleCount);
            AddParameter("auto_reshuffle_end_game", autoReshuffleEndGame);
            AddParameter("event_id", eventId);
            AddParameter("finish_status", FinishStatus);
            AddParameter("attempt", Attempt);
            
            base.Submit();
        }
    }
}
