/*
 * Defines the game_level_finished_2 event as public fields that callers fill in after a level
 * ends; Submit adds each field as one parameter and then submits through the base class. Counts of
 * striped, jam and rainbow pieces and of power-ups are doubles, while pre-game booster use and the
 * DoubleLine, DoubleArea and RainbowArea usage are flags.
 */
using FendaDex;

namespace Valroren.Analytics {
    public class GameLevelFinished2Event : TPAnalyticsEvent {
        public double gameLevelId;
        public double horizontalStripedPieceUsed;
        public double verticalStripedPieceUsed;
        public double jamPieceUsed;
        public double rainbowPieceUsed;
        public bool preExtraMovesUsed;
        public bool preFruitAndJamUsed;
        public bool preRainbowUsed;
        public double popsiclePowerUpUsed;
        public double stripedPopsiclePowerUpUsed;
        public double rainbowPowerUpUsed;
        public string gameLevelConfigId;
        public bool isHardLevel;
        public string eventId;
        public string missingFruitMoves;
        public string doubleFruitMoves;
        public int missingFruitActivations;
        public int doubleFruitActivations;
        public string FinishStatus;
        public int Attempt;
        public bool DoubleLineUsed;
        public bool DoubleAreaUsed;
        public bool RainbowAreaUsed;
        
        public GameLevelFinished2Event() : base(10) {
        }

        protected override string EventName {
            get { return "game_level_finished_2"; }
        }

        /// <summary>
        /// Declared without override, so it hides the base Submit and only runs when called on a
        /// GameLevelFinished2Event reference; through a base reference the event would be submitted
        /// without these parameters.
        /// </summary>
        public void Submit() {
            AddParameter("game_level_id", gameLevelId);
            AddParameter("horizontal_striped_piece_used", horizontalStripedPieceUsed);
            AddParameter("vertical_striped_piece_used", verticalStripedPieceUsed);
            AddParameter("jam_piece_used", jamPieceUsed);
            AddParameter("rainbow_piece_used", rainbowPieceUsed);
            AddParameter("pre_extra_moves_used", preExtraMovesUsed);
            AddParameter("pre_fruit_and_jam_used", preFruitAndJamUsed);
            AddParameter("pre_rainbow_used", preRainbowUsed);
            AddParameter("popsicle_power_up_used", popsiclePowerUpUsed);
            AddParameter("striped_popsicle_power_up_used", stripedPopsiclePowerUpUsed);
            AddParameter("rainbow_power_up_used", rainbowPowerUpUsed);
            AddParameter("game_level_config_id", gameLevelConfigId);
            AddParameter("is_hard_level", isHardLevel);
            AddParameter("event_id", eventId);
            // Missing-fruit and double-fruit moves are sent as strings, next to integer activation
            // counts.
            AddParameter("missing_fruit_moves", missingFruitMoves);
            AddParameter("double_fruit_moves", doubleFruitMoves);
            AddParameter("missing_fruit_activations", missingFruitActivations);
            AddParameter("double_fruit_activations", doubleFruitActivations);
            AddParameter("finish_status", FinishStatus);
            AddParameter("attempt", Attempt);
            AddParameter("double_line_used", DoubleLineUsed);
            // DoubleAreaUsed and RainbowAreaUsed are reported under the double_jam_used and
            // rainbow_jam_used keys, so analytics queries must use those names.
            AddParameter("double_jam_used", DoubleAreaUsed);
            AddParameter("rainbow_jam_used", RainbowAreaUsed);

            base.Submit();
        }
    }
}
