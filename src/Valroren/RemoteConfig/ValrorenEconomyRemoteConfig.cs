/*
 * Routes every economy config request to either the current or the legacy remote key. Each
 * accessor reads the integer stored under "LegacyEconomy" at call time. Only the value 2 selects
 * the legacy subclass, and any other value gets the current config. The legacy types derive from
 * the current ones, so callers read the same fields whichever key was used, and a change to the
 * stored value takes effect on the next lookup.
 */
using FendaDex.Persistence;

namespace Valroren.RemoteConfig
{
    public class ValrorenEconomyRemoteConfig
    {
        /// <summary>
        /// Example: with LegacyEconomy set to 2 this loads the "ShopRemoteConfig" key, and with 0
        /// or 1 it loads "ShopRemoteConfigNew".
        /// </summary>
        public static ShopRemoteConfig GetShopRemoteConfig()
        {
            // Read fresh on every call rather than cached, so the choice always matches the
            // currently stored preference.
            var remoteConfigType = TPPlayerPrefs.Instance.Get<int>("LegacyEconomy");
            switch (remoteConfigType)
            {
                // Legacy
                case 2:
                    return ShopRemoteConfigLegacy.GetConfig();
                default:
                    return ShopRemoteConfig.GetConfig();
            }
        }
        
        /// <summary>
        /// Uses the same switch as the shop accessor, so only the value 2 picks the legacy booster
        /// config.
        /// </summary>
        public static BoosterRemoteConfig GetBoosterRemoteConfig()
        {
            var remoteConfigType = TPPlayerPrefs.Instance.Get<int>("LegacyEconomy");
            switch (remoteConfigType)
            {
                // Legacy
                case 2:
                    return BoosterRemoteConfigLegacy.GetConfig();
                default:
                    return BoosterRemoteConfig.GetConfig();
            }
        }

        public static BundleOffersRemoteConfig GetBundleOffersRemoteConfig()
        {
            var remoteConfigType = TPPlayerPrefs.Instance.Get<int>("LegacyEconomy");
            switch (remoteConfigType)
            {
                // Legacy
                case 2:
                    return BundleOffersRemoteConfigLegacy.GetConfig();
                default:
                    return BundleOffersRemoteConfig.GetConfig();
            }
        }

        public static LivesRemoteConfig GetLivesRemoteConfig()
        {
            var remoteConfigType = TPPlayerPrefs.Instance.Get<int>("LegacyEconomy");
            switch (remoteConfigType)
            {
                // Legacy
                case 2:
                    return LivesRemoteConfigLegacy.GetConfig();
                default:
                    return LivesRemoteConfig.GetConfig();
            }
        }

        /// <summary>
        /// Example: LegacyEconomy set to 2 loads the "Match3RemoteConfig" key, and any other value
        /// loads "Match3RemoteConfigNew".
        /// </summary>
        public static Match3RemoteConfig GetMatch3RemoteConfig()
        {
            var remoteConfigType = TPPlayerPrefs.Instance.Get<int>("LegacyEconomy");
            switch (remoteConfigType)
            {
                // Legacy
                case 2:
                    return Match3RemoteConfigLegacy.GetConfig();
                default:
                    return Match3RemoteConfig.GetConfig();
            }
        }

        public static MapVideoAdRemoteConfig GetMapVideoAdRemoteConfig()
        {
            var remoteConfigType = TPPlayerPrefs.Instance.Get<int>("LegacyEconomy");
            switch (remoteConfigType)
            {
                // Legacy
                case 2:
                    return MapVideoAdRemoteConfigLegacy.GetConfig();
                default:
                    return MapVideoAdRemoteConfig.GetConfig();
            }
        }

        public static DailyRewardRemoteConfig GetDailyRewardRemoteConfig()
        {
            var remoteConfigType = TPPlayerPrefs.Instance.Get<int>("LegacyEconomy");
            switch (remoteConfigType)
            {
                // Legacy
                case 2:
                    return DailyRewardRemoteConfigLegacy.GetConfig();
                default:
                    return DailyRewardRemoteConfig.GetConfig();
            }
        }

        /// <summary>
        /// The coin amount shown in the Facebook connect feedback popup is read through here, so
        /// that text follows the same legacy switch.
        /// </summary>
        public static FacebookConnectRewardRemoteConfig GetFacebookConnectRewardRemoteConfig()
        {
            var remoteConfigType = TPPlayerPrefs.Instance.Get<int>("LegacyEconomy");
            switch (remoteConfigType)
            {
                // Legacy
                case 2:
                    return FacebookConnectRewardRemoteConfigLegacy.GetConfig();
                default:
                    return FacebookConnectRewardRemoteConfig.GetConfig();
            }
        }

        public static AdsRemoteConfig GetAdsRemoteConfig()
        {
            var remoteConfigType = TPPlayerPrefs.Instance.Get<int>("LegacyEconomy");
            switch (remoteConfigType)
            {
                // Legacy
                case 2:
                    return AdsRemoteConfigLegacy.GetConfig();
                default:
                    return AdsRemoteConfig.GetConfig();
            }
        }
    }
}
