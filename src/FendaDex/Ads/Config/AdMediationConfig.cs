/*
 * Mediation settings keyed by AdContextKey; since keys compare by placement, a freshly created key
 * finds the matching context.
 */
using System.Collections.Generic;

namespace FendaDex.Ads.Config
{
    internal class AdMediationConfig
    {
        public AdMediationConfig(Dictionary<AdContextKey, AdContextConfig> contextsConfig)
        {
            ContextsConfig = contextsConfig;
        }

        public Dictionary<AdContextKey, AdContextConfig> ContextsConfig { get; private set; }
    }
}
