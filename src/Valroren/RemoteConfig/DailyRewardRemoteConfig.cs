/*
 * Daily reward settings from remote config: reward packs, a default gacha config with win and miss
 * lists, and custom gacha configs. Validate cross-checks the gacha lists against the packs. Every
 * option in the default and custom win and miss lists must equal some pack's rewardPackId, and the
 * first mismatch ends the check with a formatted message. GetConfig reads the key
 * DailyRewardRemoteConfigNew, while the Legacy subclass reads DailyRewardRemoteConfig.
 */
using System;
using System.Collections.Generic;

using Valroren.Utils;


namespace Valroren.RemoteConfig
{
	[Serializable]
	public class DailyRewardGachaConfig
	{
		public List<GachaOption> winList;
		public List<GachaOption> missList;
	}

    [Serializable]
    public class DailyRewardCustomGachaConfig : DailyRewardGachaConfig
    {
        public int rewardDay;
    }	

	[Serializable]
	public class DailyRewardRemoteConfig : GenericRemoteConfig<DailyRewardRemoteConfig>
	{
		/// <summary>
		/// The placeholders take the pack id, the config name and the list name. For example,
		/// option p9 in the default win list gives "DailyRewardRemoteConfig: invalid rewardPackId
		/// 'p9' on config defaultConfig.winlist."
		/// </summary>
		private static string ERROR_INVALID_REWARDPACK_ID = "DailyRewardRemoteConfig: invalid rewardPackId '{0}' on config {1}.{2}";

		public string resetSequenceOnMissedDay;

		public RewardPack[] rewardPacks;

		public DailyRewardGachaConfig defaultConfig;
		public DailyRewardCustomGachaConfig[] customConfigs;

		public string disabled;

		public static new DailyRewardRemoteConfig GetConfig()
		{
			return GetConfig("DailyRewardRemoteConfigNew");
		}
        
        /// <summary>
        /// Returns null with isValid true when every option checks out, and otherwise returns the
        /// message for the first invalid option with isValid false. The default lists are checked
        /// before the custom ones, and win lists before miss lists. Null configs and null lists are
        /// skipped, so a config with none of them is valid.
        /// </summary>
        public string Validate(out bool isValid)
        {
            // Check reward packs arrays in defaultConfig
            if (defaultConfig != null)
            {
				if (defaultConfig.winList != null)
				{
					foreach (GachaOption option in defaultConfig.winList)
					{
						if (!ValidateRewardPackId(option.option))
						{
							isValid = false;
                        	return String.Format(ERROR_INVALID_REWARDPACK_ID, option.option, "defaultConfig", "winlist");							
						}
					}	                
				}

				if (defaultConfig.missList != null)
				{
					foreach (GachaOption option in defaultConfig.missList)
					{
						if (!ValidateRewardPackId(option.option))
						{
							isValid = false;
                        	return String.Format(ERROR_INVALID_REWARDPACK_ID, option.option, "defaultConfig", "missList");							
						}
					}
				}
            }

            // Check reward packs arrays in customConfigs
            if (customConfigs != null)
            {
                foreach (var config in customConfigs)
                {
                    if (config.winList != null)
                    {
                        foreach (GachaOption option in config.winList)
                        {
                            if (!ValidateRewardPackId(option.option))
                            {
                                isValid = false;
                                return String.Format(ERROR_INVALID_REWARDPACK_ID, option.option, "customConfigs", "winList");
                            }
                        }
                    }

                    if (config.missList != null)
                    {
                        foreach (GachaOption option in config.missList)
                        {
                            if (!ValidateRewardPackId(option.option))
                            {
                                isValid = false;
                                return String.Format(ERROR_INVALID_REWARDPACK_ID, option.option, "customConfigs", "missList");
                            }
                        }
                    }
                }                    
            }
            
            isValid = true;
            return null;
        }
        
        private bool ValidateRewardPackId(string rewardPackId)
        {
            // Without reward packs no id can match, so any listed option makes Validate fail.
            if (rewardPacks == null)
            {
                return false;
            }

            foreach (var reward in rewardPacks)
            {
                // String == compares ordinally, so ids that differ only in case do not match.
                if (reward.rewardPackId == rewardPackId)
                {
                    return true;
                }
            }
            
            return false;
        }
	}

    public class DailyRewardRemoteConfigLegacy : DailyRewardRemoteConfig
    {
        public static new DailyRewardRemoteConfigLegacy GetConfig()
        {
            return GetConfig<DailyRewardRemoteConfigLegacy>("DailyRewardRemoteConfig");
        }        
    }
}
