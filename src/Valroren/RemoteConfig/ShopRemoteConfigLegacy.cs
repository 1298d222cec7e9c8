/*
 * Loads the shop settings from the older remote key and returns them typed as the legacy subclass.
 */
namespace Valroren.RemoteConfig
{
    public class ShopRemoteConfigLegacy : ShopRemoteConfig
    {
        public static new ShopRemoteConfigLegacy GetConfig()
        {
            return GenericRemoteConfig<ShopRemoteConfig>.GetConfig<ShopRemoteConfigLegacy>("ShopRemoteConfig");
        }
    }
}
