/*
 * Native-ad API: availability per context, change notifications, and showing an ad built from a
 * prefab under a parent transform.
 */
using System;
using FendaDex.Ads.Networks;
using UnityEngine;

namespace FendaDex.Ads
{
    public interface INativeAds
    {
        event EventHandler<AdAvailabilityChangedEventArgs> AdAvailabilityChanged;

        bool HasAvailableAd(AdContextKey context);

        TPNativeAd ShowAd(AdContextKey context, TPNativeAd adPrefab, Transform adParent);
    }
}
