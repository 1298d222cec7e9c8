/*
 * Collects the bundle system's fixed names and keys, together with static tables that classify
 * each reward id as currency, pre-game booster or in-game booster and translate booster reward ids
 * to BoosterInfo flag values.
 */
using System.Collections.Generic;
using Match3;

namespace ModularBundle {
	public class ModularBundleConstants {
		public const int MAX_NUMBER_BUNDLE_BONUS_ITEMS = 3;
		public const string BUNDLE_THEMES_PATH = "Bundles";

		public const string BUNDLE_THEMES_LIST = "bundleThemesList";
		public const string BUNDLE_ITEMS_LIST = "bundleItemsList";

		public const string ACTIVE_BUNDLE_OFFER_FILE = "activeBundleOffer";

		public const string TRIGGER_LAST_OFFER_DATE_KEY = "triggerLastOfferedDateKey";

		public enum ModularBundleRewardTypes {
			Currency,
			PreGameBooster,
			InGameBooster
		}

        /// <summary>
        /// Keys are the reward ids used in ModularBundleConfig.bundleRewards. GetTotalSCAmount
        /// indexes this table with every reward key, so an id missing here throws
        /// KeyNotFoundException, and only Currency entries add to the total.
        /// </summary>
        public static Dictionary<string, ModularBundleRewardTypes> rewardTypes = new Dictionary<string, ModularBundleRewardTypes>()
		{
            { "sc1", ModularBundleRewardTypes.Currency },
            { "sc2", ModularBundleRewardTypes.Currency },
            { "sc3", ModularBundleRewardTypes.Currency },
            { "sc4", ModularBundleRewardTypes.Currency },
            { "sc5", ModularBundleRewardTypes.Currency },

            { "pregame_moremoves", ModularBundleRewardTypes.PreGameBooster },
            { "pregame_linearea", ModularBundleRewardTypes.PreGameBooster },
            { "pregame_rainbow", ModularBundleRewardTypes.PreGameBooster },
            { "pregame_doubleline", ModularBundleRewardTypes.PreGameBooster },
            { "pregame_doublearea", ModularBundleRewardTypes.PreGameBooster },
            { "pregame_rainbowarea", ModularBundleRewardTypes.PreGameBooster },
            
            { "ingame_popsicle", ModularBundleRewardTypes.InGameBooster },
            { "ingame_popsicle_line", ModularBundleRewardTypes.InGameBooster },
            { "ingame_rainbow", ModularBundleRewardTypes.InGameBooster }
        };

		/// <summary>
		/// Covers the same three ids that rewardTypes marks InGameBooster, each mapped to a single
		/// flag.
		/// </summary>
		public static Dictionary<string, BoosterInfo.InGameBoosters> rewardInGameBoosterMapping = new Dictionary<string, BoosterInfo.InGameBoosters> {
			{ "ingame_popsicle", BoosterInfo.InGameBoosters.POPSICLE },
			{ "ingame_popsicle_line", BoosterInfo.InGameBoosters.POPSICLE_LINE },
			{ "ingame_rainbow", BoosterInfo.InGameBoosters.RAINBOW }
		};

		/// <summary>
		/// Covers the six ids marked PreGameBooster, each mapped to exactly one flag, so a combined
		/// value such as ALL never comes from a single reward.
		/// </summary>
		public static Dictionary<string, BoosterInfo.PreGameBoosters> rewardPreGameBoosterMapping = new Dictionary<string, BoosterInfo.PreGameBoosters>() {
			{ "pregame_moremoves", BoosterInfo.PreGameBoosters.MORE_MOVES },
			{ "pregame_linearea", BoosterInfo.PreGameBoosters.LINE_AREA },
			{ "pregame_rainbow", BoosterInfo.PreGameBoosters.RAINBOW },
			{ "pregame_doubleline", BoosterInfo.PreGameBoosters.DOUBLE_LINE },
			{ "pregame_doublearea", BoosterInfo.PreGameBoosters.DOUBLE_AREA },
			{ "pregame_rainbowarea", BoosterInfo.PreGameBoosters.RAINBOW_AREA }
		};
	}
}
