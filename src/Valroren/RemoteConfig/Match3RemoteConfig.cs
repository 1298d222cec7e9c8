using System;

namespace Valroren.RemoteConfig
{
    [Serializable()]
    public class Match3RemoteConfig : GenericRemoteConfig<Match3RemoteConfig>
    {
        public int lastStageOfMatch3;
        // Amount of SC earned per bonus special piece
        public int bonusCoinAmountBySpecialPiece;
        // SC earned per not played move
        public int bonusEndGameCoin;

        /// <summary>
        /// Reads the "Match3RemoteConfigNew" key; Match3RemoteConfigLegacy hides this method to
        /// read the older "Match3RemoteConfig" key.
        /// </summary>
        public static Match3RemoteConfig GetConfig()
        {
            return GenericRemoteConfig<Match3RemoteConfig>.GetConfig("Match3RemoteConfigNew");
        }
    }
}
