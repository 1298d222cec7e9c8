/*
 * Parsed ad configuration: a two-level string map of per-network parameters, plus the mediation
 * settings that TPAds passes to both mediators.
 */
using System.Collections.Generic;

namespace FendaDex.Ads.Config
{
    internal class AdConfig
    {
        public AdConfig(Dictionary<string, Dictionary<string, string>> networkSpecificParameters, AdMediationConfig mediationConfig)
        {
            NetworkSpecificParameters = networkSpecificParameters;
            MediationConfig = mediationConfig;
        }

        public Dictionary<string, Dictionary<string, string>> NetworkSpecificParameters { get; private set; }

        public AdMediationConfig MediationConfig { get; private set; }
    }
}
