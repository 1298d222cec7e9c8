/*
 * Translates booster kinds into the credit types they are recorded under, using one fixed table
 * for pre-game boosters and one for in-game boosters. Both Try methods work the same way: a hit
 * sets the out value and returns true, and a miss sets it to null and returns false.
 */
using System.Collections.Generic;
using FendaDex;

namespace Match3
{
    public static class BoosterUtils
    {
        /// <summary>
        /// Six pre-game boosters have a credit type; a booster value not listed here makes the
        /// lookup fail.
        /// </summary>
        private static readonly Dictionary<BoosterInfo.PreGameBoosters, TPCreditType> preGameCredits = new Dictionary<BoosterInfo.PreGameBoosters, TPCreditType>
        {
            { BoosterInfo.PreGameBoosters.MORE_MOVES, TPCreditType.preGameBoosterMoreMoves },
            { BoosterInfo.PreGameBoosters.LINE_AREA, TPCreditType.preGameBoosterLineArea },
            { BoosterInfo.PreGameBoosters.RAINBOW, TPCreditType.preGameBoosterRainbow },
            { BoosterInfo.PreGameBoosters.DOUBLE_LINE, TPCreditType.preGameBoosterDoubleLine },
            { BoosterInfo.PreGameBoosters.DOUBLE_AREA, TPCreditType.preGameBoosterDoubleArea },
            { BoosterInfo.PreGameBoosters.RAINBOW_AREA, TPCreditType.preGameBoosterRainbowArea }
        };

        /// <summary>
        /// Only three in-game boosters are mapped here.
        /// </summary>
        private static readonly Dictionary<BoosterInfo.InGameBoosters, TPCreditType> inGameCredits = new Dictionary<BoosterInfo.InGameBoosters, TPCreditType>
        {
            { BoosterInfo.InGameBoosters.POPSICLE, TPCreditType.inGameBoosterPopsicle },
            { BoosterInfo.InGameBoosters.POPSICLE_LINE, TPCreditType.inGameBoosterPopsicleLine },
            { BoosterInfo.InGameBoosters.RAINBOW, TPCreditType.inGameBoosterRainbow }
        };

        public static bool TryGetPreGameBoosterCreditType(BoosterInfo.PreGameBoosters booster, out TPCreditType? creditType)
        {
            TPCreditType found;
            // A miss yields null rather than the enum's default value, so HasValue on the next
            // line is the result.
            creditType = preGameCredits.TryGetValue(booster, out found) ? found : (TPCreditType?)null;
            return creditType.HasValue;
        }

        public static bool TryGetInGameBoosterCreditType(BoosterInfo.InGameBoosters booster, out TPCreditType? creditType)
        {
            TPCreditType found;
            creditType = inGameCredits.TryGetValue(booster, out found) ? found : (TPCreditType?)null;
            return creditType.HasValue;
        }
    }
}
