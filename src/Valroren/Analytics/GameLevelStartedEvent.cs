/*
 * Defines the game_level_started event, with public fields for the level, retry state, objective
 * types, purchased and used boosters, starting moves and attempt; Submit copies them into
 * parameters, one per objective type, and then submits.
 */
using System.Collections.Generic;
using FendaDex;

namespace Valroren.Analytics {
    public class GameLevelStartedEvent : TPAnalyticsEvent {
        public int gameLevelId;
        public bool isRetry;
        public List<string> objectiveTypes;
        public bool extraMovesPurchased;
        public bool fruitAndJamPurchased;
        public bool rainbowPurchased;
        public bool extraMovesUsed;
        public bool fruitAndJamUsed;
        public bool rainbowUsed;
        public string gameLevelConfigId;
        public bool isHardLevel;
        public string eventId;
        public bool hasTeleport;
        public int StartingMoves;
        public int Attempt;
        public bool DoubleLinePurchased;
        public bool DoubleAreaPurchased;
        public bool RainbowAreaPurchased;
        public bool DoubleLineUsed;
        public bool DoubleAreaUsed;
        public bool RainbowAreaUsed;

        /// <summary>
        /// objectiveTypes starts empty; callers add to it before Submit.
        /// </summary>
        public GameLevelStartedEvent() : base(10) {
            objectiveTypes = new List<string>();
        }

        protected override string EventName {
            get { return "game_level_started"; }
        }

        /// <summary>
        /// Not an override, so it hides the base Submit; calling through a TPAnalyticsEvent
        /// reference would skip these parameters.
        /// </summary>
        public void Submit() {
            AddParameter("game_level_id", gameLevelId);
            AddParameter("is_retry", isRetry);
            // Each type gets its own key, e.g. two types give objective_type_0 and
            // objective_type_1.
            for (int i = 0; i < objectiveTypes.Count; i++) {
                AddParameter(string.Format("objective_type_{0}", i), objectiveTypes[i]);
            }
            AddParameter("extra_moves_purchased", extraMovesPurchased);
            AddParameter("fruit_and_jam_purchased", fruitAndJamPurchased);
            AddParameter("rainbow_purchased", rainbowPurchased);
            AddParameter("extra_moves_used", extraMovesUsed);
            AddParameter("fruit_and_jam_used", fruitAndJamUsed);
            AddParameter("rainbow_used", rainbowUsed);
            AddParameter("game_level_config_id", gameLevelConfigId);
            AddParameter("is_hard_level", isHardLevel);
            AddParameter("event_id", eventId);
            AddParameter("has_teleport", hasTeleport);
            AddParameter("starting_moves", StartingMoves);
            AddParameter("attempt", Attempt);
            // The DoubleArea and RainbowArea fields are reported under the double_jam and
            // rainbow_jam keys, for both purchased and used.
            AddParameter("double_line_purchased", DoubleLinePurchased);
            AddParameter("double_jam_purchased", DoubleAreaPurchased);
            AddParameter("rainbow_jam_purchased", RainbowAreaPurchased);
            AddParameter("double_line_used", DoubleLineUsed);
            AddParameter("double_jam_used", DoubleAreaUsed);
            AddParameter("rainbow_jam_used", RainbowAreaUsed);
            
            base.Submit();
        }
    }
}
