/*
 * Ad settings read from remote config as JSON, with the flags and percentages held as strings.
 * GetConfig reads the key AdsRemoteConfigNew, and the Legacy subclass hides it to read the older
 * AdsRemoteConfig key into its own type.
 */
using System;

namespace Valroren.RemoteConfig
{
    [Serializable]
    public class AdsRemoteConfig : GenericRemoteConfig<AdsRemoteConfig>
    {
        public string EnableMapAds;

        public string EnableMatch3Ads;

        public string EnableEngGameDoubleRewardAds;
    
        public string RewardBonusPercentage;
        
        public string EnableHardLevelIncreaseReward;

        public string HardLevelRewardBonusPercentage;

        public static AdsRemoteConfig GetConfig()
        {
            return GetConfig<AdsRemoteConfig>("AdsRemoteConfigNew");
        }
    }

    public class AdsRemoteConfigLegacy : AdsRemoteConfig
    {
        public static new AdsRemoteConfigLegacy GetConfig()
        {
            return GetConfig<AdsRemoteConfigLegacy>("AdsRemoteConfig");
        }        
    }
}
