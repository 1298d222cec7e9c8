/*
 * Declares how native ad network wrappers are registered with a mediation config and then listed
 * back.
 */
using System.Collections.Generic;

namespace FendaDex.Ads.Networks
{
    internal interface INativeAdNetworkMediator
    {
        void RegisterNetworks(IEnumerable<INativeAdNetworkWrapper> networks, Config.AdMediationConfig config);

        IEnumerable<INativeAdNetworkWrapper> GetNativeNetworkWrappers();
    }
}
