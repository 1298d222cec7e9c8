/*
 * Facebook connect reward settings from remote config: an unlock stage index and an scReward
 * amount. GetConfig loads the key FacebookConnectRewardRemoteConfigNew, and the Legacy subclass
 * hides it to load FacebookConnectRewardRemoteConfig into its own type.
 */
using System;

namespace Valroren.RemoteConfig
{
    [Serializable]
    public class FacebookConnectRewardRemoteConfig : GenericRemoteConfig<FacebookConnectRewardRemoteConfig>
    {
        public int unlockStageIndex;
        public int scReward;

        public static FacebookConnectRewardRemoteConfig GetConfig()
        {
            return GetConfig("FacebookConnectRewardRemoteConfigNew");
        }
    }

    public class FacebookConnectRewardRemoteConfigLegacy : FacebookConnectRewardRemoteConfig
    {
        public static new FacebookConnectRewardRemoteConfigLegacy GetConfig()
        {
            return GetConfig<FacebookConnectRewardRemoteConfigLegacy>("FacebookConnectRewardRemoteConfig");
        }        
    }
}
