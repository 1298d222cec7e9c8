/*
 * Defines the double_coins_ads_watched event, recording the level id, level config id and soft
 * currency earned; parameters are added in the constructor.
 */
using FendaDex;

namespace Valroren.Analytics {
    public class DoubleCoinAdsWatchedEvent : TPAnalyticsEvent {
        public DoubleCoinAdsWatchedEvent(int gameLevelId, string gameLevelConfigId, int scEarned) : base(10) {
            AddParameter("game_level_id", gameLevelId);
            AddParameter("game_level_config_id", gameLevelConfigId);
            AddParameter("soft_currency_earned", scEarned);
        }
        
        protected override string EventName {
            get { return "double_coins_ads_watched"; }
        }
    }
}
