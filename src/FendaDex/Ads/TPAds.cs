/*
 * Entry point for ads, exposing the rewarded and native mediators through public interfaces.
 * RegisterNetworks initializes a TPDummyWrapper and loads the ad config from a Resources JSON
 * file. Once the config arrives, it registers that same wrapper with both mediators using the
 * shared mediation settings.
 */
using FendaDex.Ads.Config;
using FendaDex.Ads.Config.Json;
using FendaDex.Ads.Networks;
using FendaDex.Ads.Networks.Mediation;
using FendaDex.Ads.Networks.Wrappers;
using FendaDex.Persistence;

namespace FendaDex.Ads
{
    public class TPAds
    {
        private const string LOG_TAG = "[TPAds] ";
        private readonly SimpleIncentivizedAdNetworkMediator incentivizedMediator;
        private readonly NativeAdNetworkMediator nativeMediator;

        public IIncentivizedAds Incentivized
        {
            get { return incentivizedMediator; }
        }

        public INativeAds Native
        {
            get { return nativeMediator; }
        }

        internal TPAds(ITPSession session)
        {
            // The rewarded mediator receives the session, a queue generator factory and the
            // player-prefs store; the native one takes nothing at construction.
            incentivizedMediator = new SimpleIncentivizedAdNetworkMediator(session, new QueueGeneratorFactory(), TPPlayerPrefs.Instance);
            nativeMediator = new NativeAdNetworkMediator();
        }

        internal void RegisterNetworks()
        {
            TPDummyWrapper dummyNetwork = new TPDummyWrapper();
            dummyNetwork.Init();
            IAdConfigProvider configProvider = new JsonFileAdConfigProvider(new ResourcesJsonFileProvider());
            // A null config only logs an error, leaving both mediators without registered
            // networks.
            configProvider.GetConfigAsync(config =>
            {
                if (config == null)
                {
                    FenleLix.LogError(LOG_TAG + "No ad config");
                    return;
                }
                incentivizedMediator.RegisterNetworks(new IIncentivizedAdNetworkWrapper[] { dummyNetwork }, config.MediationConfig);
                nativeMediator.RegisterNetworks(new INativeAdNetworkWrapper[] { dummyNetwork }, config.MediationConfig);
                FenleLix.Log(LOG_TAG + "Networks registered");
            });
        }
    }
}
