using System;

namespace Valroren.RemoteConfig
{
    [Serializable()]
    public class ShopRemoteConfig : GenericRemoteConfig<ShopRemoteConfig>
    {
        // Shop offer that played chose
        public int shopBestOffer;
        // Shop offer that played chose more
        public int shopMorePopular;

        /// <summary>
        /// Reads "ShopRemoteConfigNew"; ShopRemoteConfigLegacy hides this method to read the older
        /// "ShopRemoteConfig" key.
        /// </summary>
        public static ShopRemoteConfig GetConfig()
        {
            return GenericRemoteConfig<ShopRemoteConfig>.GetConfig("ShopRemoteConfigNew");
        }
    }
}
