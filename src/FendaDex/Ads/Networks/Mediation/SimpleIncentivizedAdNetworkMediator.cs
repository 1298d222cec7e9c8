/*
 * Mediates rewarded ads across several network wrappers, with one merged configuration and one
 * priority queue per context key. RegisterNetworks stores new wrappers, merges each context's
 * network filter into the stored one, re-initializes that context's queue generator and asks the
 * listed networks to load ads. Wrappers report availability through events, which keep a cache of
 * one network with an ad per context; HasAvailableAd reads that cache, while ShowAd asks each
 * network directly in queue order. Only one ad can be pending at a time: ShowAd stores the
 * caller's callback, and the network's close event completes and clears it. Impression counters
 * kept in player prefs feed analytics, and session start resets the per-session ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaDex.Ads.Networks.Wrappers;

namespace FendaDex.Ads.Networks.Mediation
{
    internal class SimpleIncentivizedAdNetworkMediator : IIncentivizedAdNetworkMediator, IIncentivizedAds
    {
        /// <summary>
        /// Every registered wrapper, keyed by its NetworkId and filled only by RegisterNetwork;
        /// every id placed in a context filter or queue must be a key here.
        /// </summary>
        private readonly Dictionary<string, IIncentivizedAdNetworkWrapper> networksById;
        /// <summary>
        /// Per context, the merged network filter, whose keys are the networks to prepare and queue
        /// for that context; a context missing here falls back to AdContextKey.DefaultContext.
        /// </summary>
        private readonly Dictionary<AdContextKey, Dictionary<string, Config.ProbabilityConfig>> networksConfigsByContext;
        /// <summary>
        /// Cache of one network believed to hold an ad, per context, maintained by availability
        /// events; a context without an entry counts as having no ad.
        /// </summary>
        private readonly Dictionary<AdContextKey, IIncentivizedAdNetworkWrapper> networksWithAvailableAds;
        /// <summary>
        /// One queue generator per context, created on first registration and reused afterwards;
        /// its GetOrder yields the network ids to try, in order.
        /// </summary>
        private readonly Dictionary<AdContextKey, IQueueGenerator> networkQueueByContext;
        private readonly IQueueGeneratorFactory queueGeneratorFactory;
        private readonly Persistence.IPlayerPrefs playerPrefsManager;

        /// <summary>
        /// Non-null exactly while a shown ad awaits its close event; while set, it blocks
        /// HasAvailableAd and ShowAd until OnIncentivizedAdClosed clears it.
        /// </summary>
        private Action<bool> pendingCallback;

        public SimpleIncentivizedAdNetworkMediator(ITPSession session, IQueueGeneratorFactory queueGeneratorFactory, Persistence.IPlayerPrefs playerPrefsManager)
        {
            session.ThrowIfNull(nameof(session));
            queueGeneratorFactory.ThrowIfNull(nameof(queueGeneratorFactory));
            playerPrefsManager.ThrowIfNull(nameof(playerPrefsManager));

            networksById = new Dictionary<string, IIncentivizedAdNetworkWrapper>();
            networksWithAvailableAds = new Dictionary<AdContextKey, IIncentivizedAdNetworkWrapper>();
            networksConfigsByContext = new Dictionary<AdContextKey, Dictionary<string, Config.ProbabilityConfig>>();
            networkQueueByContext = new Dictionary<AdContextKey, IQueueGenerator>();

            this.queueGeneratorFactory = queueGeneratorFactory;
            this.playerPrefsManager = playerPrefsManager;

            // Subscribing here means every new session zeroes the per-session impression counters
            // used by SendAdsImpressionAnalytics.
            session.SessionStart += ResetAdsPlayerPrefsWhenSessionStart;
        }

        public event EventHandler<AdAvailabilityChangedEventArgs> AdAvailabilityChanged;
        public event EventHandler IncentivizedAdClosed;
        public event EventHandler IncentivizedAdOpened;
        public event EventHandler IncentivizedAdStarted;
        public event EventHandler IncentivizedAdEnded;
        public event EventHandler<IncentivizedNetworkRegistrationArgs> NetworksRegistered;

        public void RegisterNetworks(IEnumerable<IIncentivizedAdNetworkWrapper> adNetworks, Config.AdMediationConfig config)
        {
            adNetworks.ThrowIfNull(nameof(adNetworks));
            config.ThrowIfNull(nameof(config));
            config.ContextsConfig.ThrowIfNull("config.ContextsConfig");

            // Networks whose NetworkId is already registered are skipped, so the returned list,
            // and therefore the NetworksRegistered event, holds only first-time networks.
            var newNetworks = AddNewNetworks(adNetworks);
            // Checks every registered network, old and new, not only the ones just added.
            CheckNetworkIntegration();

            foreach (var keyValuePair in config.ContextsConfig)
            {
                var contextKey = keyValuePair.Key;
                var contextConfig = keyValuePair.Value;

                // The merge must come after new networks are added, because filter ids absent from
                // networksById are dropped.
                var currentContextNetworks = UnionContextConfigs(contextKey, contextConfig);
                // The queue is re-initialized with the whole merged filter; then each network in
                // the filter that lacks an ad is told to load one.
                InitContextQueue(contextKey, currentContextNetworks);
                PrepareAd(currentContextNetworks, contextKey);
            }

            NetworksRegistered?.Invoke(this, new IncentivizedNetworkRegistrationArgs(newNetworks));
        }

        public bool HasAvailableAd(AdContextKey contextKey)
        {
            // While a callback is pending, no second ad may be offered; this matches
            // ValidateNotShowingAd in ShowAd.
            var showingAd = pendingCallback != null;
            if (showingAd)
            {
                this.LogError("Ad not available for context {0} because another ad is being shown.", contextKey.Placement);
            }

            // Reads the availability cache rather than the networks themselves, so the answer can
            // lag behind a network that has not yet raised its availability event.
            return !showingAd && (
                HasAvailableAdForSpecificContext(GetConsideredContextKey(contextKey))
            );
        }

        public void ShowAd(AdContextKey contextKey, Action<bool> callback)
        {
            callback.ThrowIfNull(nameof(callback));
            contextKey.Placement.ThrowIfNull("contextKey.Placement");

            // Throws InvalidOperationException if the previous ad has not yet raised its close
            // event.
            ValidateNotShowingAd();

            // consider default context if there is no configuration for placement
            var consideredContextKey = GetConsideredContextKey(contextKey);
            // The considered context must have been registered through RegisterNetworks, because
            // GetNetworkPriorityForContext indexes networkQueueByContext, which throws
            // KeyNotFoundException otherwise.
            var availableNetwork = GetAvailableNetworkForContext(consideredContextKey);

            // With no network ready, the callback runs at once with false and pendingCallback
            // stays null, so the caller can retry straight away.
            if (availableNetwork == null)
            {
                SendLostImpressionAnalytics(contextKey.Placement);
                callback(false);
                return;
            }

            // Stored before the network is called, so a close event raised during ShowAd itself
            // still finds the callback.
            pendingCallback = callback;
            availableNetwork.ShowAd(consideredContextKey);
            SendAdsImpressionAnalytics(contextKey.Placement, availableNetwork);

            networksConfigsByContext.TryGetValue(consideredContextKey, out var currentContextNetworks);
            // After the show, every network in the context that no longer reports an ad is asked
            // to load the next one.
            PrepareAd(currentContextNetworks, consideredContextKey);
        }

        private void ValidateNotShowingAd()
        {
            if (pendingCallback != null)
            {
                throw new InvalidOperationException("Can't show ad while another ad is beign shown.");
            }
        }

        private IIncentivizedAdNetworkWrapper GetAvailableNetworkForContext(AdContextKey consideredContextKey)
        {
            var networkPriority = GetNetworkPriorityForContext(consideredContextKey);
            this.Log("Priority Queue: {0}", string.Join(",", networkPriority.ToArray()));

            // The first network in queue order that reports an ad right now wins; null means none
            // of the listed networks has one.
            foreach (var networkId in networkPriority)
            {
                var network = networksById[networkId];

                if (network.HasAvailableAd(consideredContextKey))
                {
                    return network;
                }
            }

            return null;
        }

        private IEnumerable<string> GetNetworkPriorityForContext(AdContextKey consideredContextKey)
        {
            var queueGenerator = networkQueueByContext[consideredContextKey];
            var priority = queueGenerator.GetOrder();
            return priority;
        }

        private AdContextKey GetConsideredContextKey(AdContextKey contextKey)
        {
            var consideredContextKey = contextKey;
            // Only contexts that appeared in a registered config are kept; any other key, such as
            // an unconfigured placement, maps to the default context.
            if (!networksConfigsByContext.ContainsKey(consideredContextKey))
            {
                this.Log("No ad network configured for location {0}. Using default instead.", contextKey.Placement);
                consideredContextKey = AdContextKey.DefaultContext;
            }

            return consideredContextKey;
        }

        private Dictionary<string, Config.ProbabilityConfig> UnionContextConfigs(AdContextKey contextKey, Config.AdContextConfig contextConfig)
        {
            // The stored filter for the context is updated in place: matching ids are overwritten
            // and the others stay. Example: stored {A: p1, C: p2} plus incoming {A: p3, B: p4}
            // gives {A: p3, B: p4, C: p2}.
            var context = networksConfigsByContext.Ensure(contextKey, () => new Dictionary<string, Config.ProbabilityConfig>());
            contextConfig.ThrowIfNull("contextConfig.Value");
            contextConfig.NetworkFilter.ThrowIfNull("contextConfig.Value.NetworkFilter");

            foreach (var networkFilter in contextConfig.NetworkFilter)
            {
                networkFilter.Key.ThrowIfNull("networkFilter.Key");

                // A filter entry naming an unregistered network is logged and skipped rather than
                // failing the whole registration.
                if (!networksById.TryGetValue(networkFilter.Key, out IIncentivizedAdNetworkWrapper _))
                {
                    this.LogError("Non-existent network in placement filter: " + networkFilter.Key);
                    continue;
                }

                context[networkFilter.Key] = networkFilter.Value;
            }

            return context;
        }

        private IEnumerable<IIncentivizedAdNetworkWrapper> AddNewNetworks(IEnumerable<IIncentivizedAdNetworkWrapper> adNetworks)
        {
            var newNetworks = new List<IIncentivizedAdNetworkWrapper>();
            foreach (var adNetwork in adNetworks)
            {
                // The wrapper registered first keeps the id; a later instance with the same id
                // gets no event subscriptions.
                if (networksById.ContainsKey(adNetwork.NetworkId))
                {
                    continue;
                }

                RegisterNetwork(adNetwork);
                newNetworks.Add(adNetwork);
            }
            return newNetworks;
        }

        private void PrepareAd(Dictionary<string, Config.ProbabilityConfig> currentContextNetworks, AdContextKey currentContextKey)
        {
            // Every key was checked against networksById when it was merged, so each of these
            // lookups finds its wrapper.
            foreach (var filter in currentContextNetworks.Keys)
            {
                var network = networksById[filter];
                PrepareAd(network, currentContextKey);
            }
        }

        private void InitContextQueue(AdContextKey contextKey, IDictionary<string, Config.ProbabilityConfig> currentContextNetworks)
        {
            // Ensure builds a generator only the first time a context is seen; later registrations
            // re-Init the same instance with the merged filter.
            var queueGenerator = networkQueueByContext.Ensure(contextKey, () => queueGeneratorFactory.Create());
            queueGenerator.Init(currentContextNetworks);
        }

        private static void SendLostImpressionAnalytics(string placement)
        {
            var analyticsEvent = new TPAdsLostImpressionAnalytics(placement);
            analyticsEvent.Submit();
        }

        public void CheckNetworkIntegration()
        {
            foreach (IIncentivizedAdNetworkWrapper network in networksById.Values)
            {
                // Logs each network's own integration check result; nothing here acts on that
                // result.
                FenleLix.Log("[AdIncentivizedMediator] checking network:", network.CheckNetworkIntegration());
            }
        }

        private bool HasAvailableAdForSpecificContext(AdContextKey contextKey)
        {
            return networksWithAvailableAds.ContainsKey(contextKey);
        }

        private void SendAdsImpressionAnalytics(string placement, IIncentivizedAdNetworkWrapper availableAdNetwork)
        {
            // event params generation
            string uniqueId = TPAnalytics.GenerateUniqueString();
            // userOrder counts impressions across sessions, because nothing resets it;
            // sessionOrder and sessionLocOrder are zeroed at each session start.
            double userOrder = playerPrefsManager.Get("userOrder", 0.0) + 1.0;
            playerPrefsManager.Set("userOrder", userOrder);
            double sessionOrder = playerPrefsManager.Get("sessionOrder", 0.0) + 1.0;
            playerPrefsManager.Set("sessionOrder", sessionOrder);

            // A missing stored dictionary starts empty. Example: after session start, two
            // impressions at placement X and one at placement Y leave {X: 2, Y: 1}, with
            // sessionOrder at 3.
            var sessionLocOrders = playerPrefsManager.Get<Dictionary<string, double>>("sessionLocOrder", null) ??
                                   new Dictionary<string, double>();
            if (sessionLocOrders.ContainsKey(placement))
            {
                // This is an alias of the same dictionary, so the increment changes what is stored
                // back below.
                var sessionOrders = sessionLocOrders;
                sessionOrders[placement] = sessionOrders[placement] + 1.0;
            }
            else
            {
                sessionLocOrders.Add(placement, 1.0);
            }

            // The whole dictionary is written back each time, so the stored copy carries the new
            // count.
            playerPrefsManager.Set("sessionLocOrder", sessionLocOrders);


            // sessionLocOrders[placement] is read after the increment, giving this impression's
            // 1-based position for its placement within the session.
            var analyticsEvent = new TPAdsImpressionAnalytics(
                placement,
                availableAdNetwork.NetworkId,
                1.0,
                sessionLocOrders[placement],
                sessionOrder,
                "incentivizedInterstitial",
                userOrder,
                uniqueId);

            analyticsEvent.Submit();
        }

        /// <summary>
        /// Resets only the session counters; userOrder keeps counting across sessions.
        /// </summary>
        private void ResetAdsPlayerPrefsWhenSessionStart(object sender, EventArgs e)
        {
            playerPrefsManager.Set("sessionOrder", 0.0);
            playerPrefsManager.Set("sessionLocOrder", new Dictionary<string, double>());
        }

        private void RegisterNetwork(IIncentivizedAdNetworkWrapper network)
        {
            networksById.Add(network.NetworkId, network);

            // The lambda captures the wrapper, so the handler knows which network changed without
            // relying on sender.
            network.IncentivizedAdAvailabilityChanged += (sender, e) => OnNetworkAdAvailabilityChanged(network.NetworkId, e);
            network.IncentivizedAdClosed += OnNetworkIncentivizedAdClosed;
            network.IncentivizedAdOpened += OnNetworkIncentivizedAdOpened;
            network.IncentivizedAdStarted += OnNetworkIncentivizedAdStarted;
            network.IncentivizedAdEnded += OnNetworkIncentivizedAdEnded;
        }

        private static void PrepareAd(IIncentivizedAdNetworkWrapper network, AdContextKey contextKey)
        {
            // Skips networks that already report an ad, so repeated registrations or shows don't
            // request a second load.
            if (!network.HasAvailableAd(contextKey))
            {
                FenleLix.Log($"Preparing Ad for {network} ad network");
                network.PrepareAd(contextKey);
            }
        }

        private void OnNetworkAdAvailabilityChanged(string networkId, AdAvailabilityChangedEventArgs args)
        {
            // The cache is updated first, so the event carries whether the context still has any
            // ad, not this network's own state. Example: A and B both hold an ad for a context and
            // A loses it; the cache switches to B and listeners get available = true.
            SetNetworkAdAvailability(args.ContextKey, networkId, args.Available);
            OnAdAvailabilityChanged(args.ContextKey, HasAvailableAdForSpecificContext(args.ContextKey));
        }

        private void SetNetworkAdAvailability(AdContextKey contextKey, string networkId, bool available)
        {
            if (available)
            {
                // Records the reporting network; the last network to report an ad for a context
                // replaces any earlier one.
                networksWithAvailableAds[contextKey] = networksById[networkId];
            }
            else
            {
                // Searches all registered networks, not only those configured for the context,
                // asking each one for its live state.
                var otherNetwork = networksById.Values.FirstOrDefault(n => n.NetworkId != networkId && n.HasAvailableAd(contextKey));
                if (otherNetwork != null)
                {
                    networksWithAvailableAds[contextKey] = otherNetwork;
                }
                else
                {
                    networksWithAvailableAds.Remove(contextKey);
                }
            }
        }

        private void OnAdAvailabilityChanged(AdContextKey contextKey, bool available)
        {
            AdAvailabilityChanged?.Invoke(this, new AdAvailabilityChangedEventArgs(contextKey, available));
        }

        private void OnNetworkIncentivizedAdOpened(object sender, EventArgs e)
        {
            IncentivizedAdOpened?.Invoke(this, e);
        }

        private void OnNetworkIncentivizedAdClosed(object sender, IncentivizedAdClosedEventArgs e)
        {
            OnIncentivizedAdClosed(e.GiveReward);
        }

        private void OnNetworkIncentivizedAdStarted(object sender, EventArgs e)
        {
            IncentivizedAdStarted?.Invoke(this, e);
        }

        private void OnNetworkIncentivizedAdEnded(object sender, EventArgs e)
        {
            IncentivizedAdEnded?.Invoke(this, e);
        }

        private void OnIncentivizedAdClosed(bool giveReward)
        {
            try
            {
                // Listeners are told of the close before the caller's callback runs.
                IncentivizedAdClosed?.Invoke(this, EventArgs.Empty);

                // A close with no pending callback raises only the event.
                if (pendingCallback == null)
                {
                    return;
                }

                pendingCallback(giveReward);
            }
            finally
            {
                // Cleared even if a handler or the callback throws, so one failure cannot leave
                // every later ShowAd rejected.
                pendingCallback = null;
            }
        }

        public IEnumerable<IIncentivizedAdNetworkWrapper> GetNetworks()
        {
            // Returns the dictionary's live value view, so later registrations show up through it.
            return networksById.Values;
        }
    }
}
