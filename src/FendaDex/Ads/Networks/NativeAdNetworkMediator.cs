/*
 * Forwards native ad requests to whichever registered network wrapper has an ad for the context.
 * RegisterNetworks replaces the whole set of wrappers and subscribes to each one's availability
 * event. That event is passed on unchanged, so listeners see each network's own state rather than
 * a combined one. ShowAd shows the first ready network's ad and then asks that network to load
 * another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FendaDex.Ads.Networks
{
    class NativeAdNetworkMediator : INativeAdNetworkMediator, INativeAds
    {
        public event EventHandler<AdAvailabilityChangedEventArgs> AdAvailabilityChanged;

        /// <summary>
        /// Null until RegisterNetworks runs; HasAvailableAd treats that as no ad, while ShowAd
        /// needs it to be set.
        /// </summary>
        private Dictionary<string, INativeAdNetworkWrapper> networksById;

        public bool HasAvailableAd(AdContextKey context)
        {
            var networksWrappers = GetNativeNetworkWrappers();
            return networksWrappers != null &&
                   networksWrappers.Any(network => network.HasAvailableAd(context));
        }

        public TPNativeAd ShowAd(AdContextKey context, TPNativeAd adPrefab, Transform adParent)
        {
            // Networks are tried in the dictionary's enumeration order, and null is returned when
            // none has an ad.
            foreach (INativeAdNetworkWrapper network in networksById.Values)
            {
                if (!network.HasAvailableAd(context))
                {
                    continue;
                }

                TPNativeAd ad = network.ShowAd(context, adPrefab, adParent);
                network.PrepareAd(context);
                return ad;
            }
            return null;
        }

        public void RegisterNetworks(IEnumerable<INativeAdNetworkWrapper> networks, Config.AdMediationConfig config)
        {
            this.Log("Register networks.");

            Extensions.ThrowIfNull(networks, "networks");
            // Each call starts a fresh dictionary, so earlier networks are dropped; a repeated
            // NetworkId within one call makes Add throw ArgumentException.
            networksById = new Dictionary<string, INativeAdNetworkWrapper>();

            foreach (INativeAdNetworkWrapper network in networks)
            {
                FenleLix.Log("Register: " + network.NetworkId);
                RegisterNetwork(network, config);
            }
        }

        public IEnumerable<INativeAdNetworkWrapper> GetNativeNetworkWrappers()
        {
            return networksById?.Values;
        }

        private void RegisterNetwork(INativeAdNetworkWrapper network, Config.AdMediationConfig config)
        {
            networksById.Add(network.NetworkId, network);
            
            network.NativeAdAvailabilityChanged += (sender, args) => OnNetworkAdAvailabilityChanged(network.NetworkId, args);
        }

        private void OnNetworkAdAvailabilityChanged(string networkId, AdAvailabilityChangedEventArgs args)
        {
            FenleLix.Log(string.Format("[NativeAdMediator]: ad availability changed. Network: {0} Placement: {1} Available: {2}", 
                networkId, args.ContextKey.Placement, args.Available));

            AdAvailabilityChanged?.Invoke(this, args);
        }
    }
}
