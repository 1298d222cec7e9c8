/*
 * Settings for one ad context: a map from string keys to the ProbabilityConfig entries that filter
 * networks.
 */
using System.Collections.Generic;

namespace FendaDex.Ads.Config
{
    internal class AdContextConfig
    {
        public AdContextConfig(Dictionary<string, ProbabilityConfig> networkFilter)
        {
            NetworkFilter = networkFilter;
        }

        public Dictionary<string, ProbabilityConfig> NetworkFilter { get; private set; }
    }
}
