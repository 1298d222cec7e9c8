/*
 * Declares a mediator for incentivized ad networks. Networks are registered with a mediation
 * config, and availability is asked per context key. Events report availability changes, the ad's
 * open, start, end and close, and network registration.
 */
using System;
using System.Collections.Generic;
using FendaDex.Ads.Networks.Wrappers;

namespace FendaDex.Ads.Networks.Mediation
{
    internal interface IIncentivizedAdNetworkMediator
    {
        event EventHandler<AdAvailabilityChangedEventArgs> AdAvailabilityChanged;

        event EventHandler IncentivizedAdClosed;

        event EventHandler IncentivizedAdOpened;

        event EventHandler IncentivizedAdStarted;

        event EventHandler IncentivizedAdEnded;

        event EventHandler<IncentivizedNetworkRegistrationArgs> NetworksRegistered;

        void RegisterNetworks(IEnumerable<IIncentivizedAdNetworkWrapper> adNetworks, Config.AdMediationConfig config);

        bool HasAvailableAd(AdContextKey contextKey);

        void CheckNetworkIntegration();
    }
}
