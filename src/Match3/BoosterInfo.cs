/*
 * Defines bit-flag sets of pre-game, in-game and end-game boosters, plus a field holding the
 * active pre-game boosters that TogglePreGameBooster switches on or off.
 */
namespace Match3 {
    public class BoosterInfo {

        #region Public Variables

        [System.Flags]
        public enum PreGameBoosters : int {
            NONE = 0,
            MORE_MOVES = 1 << 0,
            LINE_AREA = 1 << 1,
            RAINBOW = 1 << 2,
            DOUBLE_LINE = 1 << 3,
            DOUBLE_AREA = 1 << 4,
            RAINBOW_AREA = 1 << 5,
            /// <summary>
            /// ALL_LEGACY is the low three bits (value 7) and ALL is the next three (value 56), so
            /// neither contains the other.
            /// </summary>
            ALL_LEGACY = MORE_MOVES | LINE_AREA | RAINBOW,
            ALL = DOUBLE_LINE | DOUBLE_AREA | RAINBOW_AREA
        }

        [System.Flags]
        public enum InGameBoosters : int {
            NONE = 0,
            POPSICLE = 1 << 0,
            POPSICLE_LINE = 1 << 1,
            RAINBOW = 1 << 2
        }

        [System.Flags]
        public enum EndGameBoosters : int {
            /// <summary>
            /// AREA is zero, so it cannot be tested as a flag, because any value contains it.
            /// </summary>
            AREA = 0,
            LINE_COLUMN = 1 << 0,
            POPSICLE = 1 << 1,
            POPSICLE_LINE = 1 << 2,
            RAINBOW = 1 << 3,
        }

        public PreGameBoosters activePreGameBoosters;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets bits with OR or clears them with AND NOT. A combined value switches several
        /// boosters at once, and NONE changes nothing.
        /// </summary>
        public void TogglePreGameBooster(PreGameBoosters booster, bool status) {
            if(status) {
                activePreGameBoosters |= booster;
            } else {
                activePreGameBoosters &= (~booster);
            }
        }
        #endregion
    }
}
