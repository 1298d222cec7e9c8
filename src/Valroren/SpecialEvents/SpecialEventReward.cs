/*
 * Serializable reward entry pairing a reward kind with an amount and an icon. ClaimReward grants
 * it through PlayerStatus, as an in-game booster, a pre-game booster or soft currency, tagged with
 * a fixed source string. IsLocked reports whether the matching booster is still locked for the
 * player. Both switches map each enum value to the same booster, so a new kind needs a case in
 * each.
 */
using System;
using Match3;
using FendaDex;
using UnityEngine;

namespace Valroren.SpecialEvents
{
    [Serializable]
    public class SpecialEventReward
    {
        /// <summary>
        /// Unity serializes enum fields by their integer value, so reordering or inserting entries
        /// shifts what existing assets store; new kinds belong at the end, after the last three.
        /// </summary>
        public enum EventRewardType
        {
            // Pre Game Boosters
            PRE_GAME_MORE_MOVES,
			PRE_GAME_LINE_AREA,
			PRE_GAME_RAINBOW,
			
			// In Game Boosters
			IN_GAME_POPSICLE,
			IN_GAME_POPSICLE_LINE,
			IN_GAME_RAINBOW,
			
			// Soft Currency
			SOFT_CURRENCY,

			PRE_GAME_DOUBLE_LINE,
			PRE_GAME_DOUBLE_AREA,
			PRE_GAME_RAINBOW_AREA
        }
        
        public EventRewardType reward;
        /// <summary>
        /// Stored as a float but truncated on claim, so 2.9 grants 2.
        /// </summary>
        public float amount;
        public Sprite icon;

        /// <summary>
        /// Passed as the source to every PlayerStatus grant call below.
        /// </summary>
        private const string REWARD_SOURCE = "EventReward";

        public void ClaimReward()
        {
            // A value outside the enum, such as an integer cast from asset data, matches no case
            // and grants nothing.
            switch ( this.reward )
            {
                case EventRewardType.IN_GAME_POPSICLE:
                    PlayerStatus.UpdateInGameBooster( BoosterInfo.InGameBoosters.POPSICLE, (int)this.amount, REWARD_SOURCE );
                    break;
                case EventRewardType.IN_GAME_POPSICLE_LINE:
                    PlayerStatus.UpdateInGameBooster( BoosterInfo.InGameBoosters.POPSICLE_LINE, (int)this.amount, REWARD_SOURCE );
                    break;
                case EventRewardType.IN_GAME_RAINBOW:
                    PlayerStatus.UpdateInGameBooster( BoosterInfo.InGameBoosters.RAINBOW, (int)this.amount, REWARD_SOURCE );
                    break;
                case EventRewardType.PRE_GAME_LINE_AREA:
                    PlayerStatus.UpdatePreGameBooster( BoosterInfo.PreGameBoosters.LINE_AREA, (int)this.amount, REWARD_SOURCE );
                    break;
                case EventRewardType.PRE_GAME_MORE_MOVES:
                    PlayerStatus.UpdatePreGameBooster( BoosterInfo.PreGameBoosters.MORE_MOVES, (int)this.amount, REWARD_SOURCE );
                    break;
                case EventRewardType.PRE_GAME_RAINBOW:
                    PlayerStatus.UpdatePreGameBooster( BoosterInfo.PreGameBoosters.RAINBOW, (int)this.amount, REWARD_SOURCE );
                    break;
                case EventRewardType.SOFT_CURRENCY:
                    // Soft currency goes through IncrementSC, the same call the QA tools use to
                    // add coins.
                    PlayerStatus.IncrementSC( (int)this.amount, REWARD_SOURCE );
                    break;
                case EventRewardType.PRE_GAME_DOUBLE_LINE:
                        PlayerStatus.UpdatePreGameBooster(BoosterInfo.PreGameBoosters.DOUBLE_LINE, (int)this.amount, REWARD_SOURCE);
                        break;
                case EventRewardType.PRE_GAME_DOUBLE_AREA:
                        PlayerStatus.UpdatePreGameBooster(BoosterInfo.PreGameBoosters.DOUBLE_AREA, (int)this.amount, REWARD_SOURCE);
                        break;
                case EventRewardType.PRE_GAME_RAINBOW_AREA:
                        PlayerStatus.UpdatePreGameBooster(BoosterInfo.PreGameBoosters.RAINBOW_AREA, (int)this.amount, REWARD_SOURCE);
                        break;
            }
        }

        public bool IsLocked()
        {
            switch ( this.reward )
            {
                case EventRewardType.IN_GAME_POPSICLE:
                    return PlayerStatus.IsBoosterLocked( BoosterInfo.InGameBoosters.POPSICLE );
                case EventRewardType.IN_GAME_POPSICLE_LINE:
                    return PlayerStatus.IsBoosterLocked( BoosterInfo.InGameBoosters.POPSICLE_LINE );
                case EventRewardType.IN_GAME_RAINBOW:
                    return PlayerStatus.IsBoosterLocked( BoosterInfo.InGameBoosters.RAINBOW );
                case EventRewardType.PRE_GAME_LINE_AREA:
                    return PlayerStatus.IsBoosterLocked( BoosterInfo.PreGameBoosters.LINE_AREA );
                case EventRewardType.PRE_GAME_MORE_MOVES:
                    return PlayerStatus.IsBoosterLocked( BoosterInfo.PreGameBoosters.MORE_MOVES );
                case EventRewardType.PRE_GAME_RAINBOW:
                    return PlayerStatus.IsBoosterLocked( BoosterInfo.PreGameBoosters.RAINBOW );
                case EventRewardType.SOFT_CURRENCY:
                    // Soft currency is never locked; every booster kind defers to PlayerStatus.
                    return false;
                case EventRewardType.PRE_GAME_DOUBLE_LINE:
                        return PlayerStatus.IsBoosterLocked(BoosterInfo.PreGameBoosters.DOUBLE_LINE);
                case EventRewardType.PRE_GAME_DOUBLE_AREA:
                        return PlayerStatus.IsBoosterLocked(BoosterInfo.PreGameBoosters.DOUBLE_AREA);
                case EventRewardType.PRE_GAME_RAINBOW_AREA:
                        return PlayerStatus.IsBoosterLocked(BoosterInfo.PreGameBoosters.RAINBOW_AREA);
            }

            // Reached only by values outside the enum, which count as unlocked.
            return false;
        }
    }
}
