/*
 * Rewarded-ad API: check availability per context, and show an ad with a bool result callback.
 */
using System;

namespace FendaDex.Ads
{
    public interface IIncentivizedAds
    {
        bool HasAvailableAd(AdContextKey contextKey);

        void ShowAd(AdContextKey contextKey, Action<bool> callback);
    }
}
