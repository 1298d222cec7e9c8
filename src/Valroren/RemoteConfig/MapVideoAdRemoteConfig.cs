/*
 * Map video ad interval and reward range from remote config, read from the key
 * MapVideoAdRemoteConfigNew. MapVideoAdRemoteConfigLegacy hides GetConfig to read
 * MapVideoAdRemoteConfig into its own type instead.
 */
using System;

namespace Valroren.RemoteConfig
{
    [Serializable]
    public class MapVideoAdRemoteConfig : GenericRemoteConfig<MapVideoAdRemoteConfig>
    {
        public int mapVideoAdMinimumInterval;
        public int mapVideoAdRewardAmountMin;
        public int mapVideoAdRewardAmountMax;

        public static MapVideoAdRemoteConfig GetConfig()
        {
            return GetConfig("MapVideoAdRemoteConfigNew");
        }
    }

    public class MapVideoAdRemoteConfigLegacy : MapVideoAdRemoteConfig
    {        
        public static new MapVideoAdRemoteConfigLegacy GetConfig()
        {
            return GetConfig<MapVideoAdRemoteConfigLegacy>("MapVideoAdRemoteConfig");
        }
    }
}
