/*
 * Defines the booster_with_discount_offered analytics event, recording booster type, discount,
 * float level id and price, level config id and whether the level is hard, all added in the
 * constructor.
 */
using FendaDex;

namespace Valroren.Analytics {
    public class BoosterWithDiscountOfferedEvent : TPAnalyticsEvent {
        public BoosterWithDiscountOfferedEvent(string boosterType,  float discountOffered, float gameLevelId, float boosterPrice, string gameLevelConfigId, bool isHardLevel) : base(10) {
            AddParameter("booster_type", boosterType);
            AddParameter("discount_offered", discountOffered);
            AddParameter("game_level_id", gameLevelId);
            AddParameter("booster_price", boosterPrice);
            AddParameter("game_level_config_id", gameLevelConfigId);
            AddParameter("is_hard_level", isHardLevel);
        }
        
        protected override string EventName {
            get { return "booster_with_discount_offered"; }
        }
    }
}
