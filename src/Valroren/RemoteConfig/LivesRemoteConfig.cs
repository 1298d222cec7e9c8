/*
 * Lives refill price and refill time from remote config. They are loaded from the key
 * LivesRemoteConfigNew, or from LivesRemoteConfig through the Legacy subclass's hiding GetConfig.
 */
using System;

namespace Valroren.RemoteConfig
{
    [Serializable]
    public class LivesRemoteConfig : GenericRemoteConfig<LivesRemoteConfig>
    {
        public int refillPrice;
        public float lifeRefillTime;

        public static LivesRemoteConfig GetConfig()
        {
            return GetConfig("LivesRemoteConfigNew");
        }
    }

    public class LivesRemoteConfigLegacy : LivesRemoteConfig
    {
        public static new LivesRemoteConfigLegacy GetConfig()
        {
            return GetConfig<LivesRemoteConfigLegacy>("LivesRemoteConfig");
        }
    }   
}
