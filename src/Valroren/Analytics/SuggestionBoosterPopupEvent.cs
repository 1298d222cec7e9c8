/*
 * Analytics event named booster_suggestion_offered. It records the stage index, the level config
 * id and the offered booster's name.
 */
using FendaDex;

namespace Valroren.Analytics
{
    public class SuggestionBoosterPopupEvent : TPAnalyticsEvent
    {
        public SuggestionBoosterPopupEvent(int gameLvlID, string gameLvlConfigId, string boosterOffer) : base(10)
        {
            AddParameter("game_level_id", gameLvlID);
            AddParameter("game_level_config_id", gameLvlConfigId);
            AddParameter("booster_offered", boosterOffer);
        }

        protected override string EventName => "booster_suggestion_offered";
    }
}
