/*
 * Holds the bundle offers from remote config. They are loaded from the key
 * BundleOffersRemoteConfigNew, or from BundleOffersRemoteConfig through the Legacy subclass's
 * hiding GetConfig.
 */
using System;

namespace Valroren.RemoteConfig
{
    [Serializable]
    public class BundleOffersRemoteConfig : GenericRemoteConfig<BundleOffersRemoteConfig>
    {
        public BundleOffer[] bundleOffers;

        public static BundleOffersRemoteConfig GetConfig()
        {
            return GetConfig("BundleOffersRemoteConfigNew");
        }        
    }

    public class BundleOffersRemoteConfigLegacy : BundleOffersRemoteConfig
    {
        public static new BundleOffersRemoteConfigLegacy GetConfig()
        {
            return GetConfig<BundleOffersRemoteConfigLegacy>("BundleOffersRemoteConfig");
        }        
    }
}
