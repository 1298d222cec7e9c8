/*
 * Init takes probability configs keyed by ad network; GetOrder returns an ordered list of strings.
 */
using System.Collections.Generic;
using FendaDex.Ads.Config;

namespace FendaDex.Ads.Networks.Mediation
{
    internal interface IQueueGenerator
    {
        void Init(IDictionary<string, ProbabilityConfig> configsByAdNetwork);

        List<string> GetOrder();
    }
}
