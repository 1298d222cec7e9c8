/*
 * Contract a native-ad network fulfils for the mediator: an id, availability per context with
 * change events, and preparing and showing ads.
 */
using System;
using UnityEngine;

namespace FendaDex.Ads.Networks
{
    public interface INativeAdNetworkWrapper
    {
        string NetworkId { get; }

        event EventHandler<AdAvailabilityChangedEventArgs> NativeAdAvailabilityChanged;

        bool HasAvailableAd(AdContextKey context);

        TPNativeAd ShowAd(AdContextKey context, TPNativeAd adPrefab, Transform adParent);

        void PrepareAd(AdContextKey context);
    }
}
