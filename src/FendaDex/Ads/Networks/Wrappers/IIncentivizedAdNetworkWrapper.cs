/*
 * Contract a rewarded-ad network fulfils for the mediator: Init, preparing and showing ads per
 * context, and availability queries. It also raises events for availability, opening, start, end
 * and close. CheckNetworkIntegration returns a string report.
 */
using System;

namespace FendaDex.Ads.Networks.Wrappers
{
    public interface IIncentivizedAdNetworkWrapper
    {
        string NetworkId { get; }

        event EventHandler<AdAvailabilityChangedEventArgs> IncentivizedAdAvailabilityChanged;

        event EventHandler<IncentivizedAdClosedEventArgs> IncentivizedAdClosed;

        event EventHandler IncentivizedAdOpened;

        event EventHandler IncentivizedAdStarted;

        event EventHandler IncentivizedAdEnded;

        void Init();

        void ShowAd(AdContextKey contextKey);

        bool HasAvailableAd(AdContextKey contextKey);

        void PrepareAd(AdContextKey contextKey);

        string CheckNetworkIntegration();
    }
}
