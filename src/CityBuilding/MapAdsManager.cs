/*
 * Decides whether the map's rewarded video ad may be offered and plays it. A lazily created
 * singleton holds the ad mediator, a context key and a cooldown clock. CanShowVideoAd checks four
 * things: the stored clock, a remote-config switch, the player's chapter and whether the mediator
 * has an ad. It also builds the context key that ShowVideoAd reuses, so that check is expected to
 * come first. When the ad ends, the caller's callback gets the result, and the cooldown restarts
 * only if the ad was finished.
 */
using FendaDex;
using UnityEngine;
using FendaDex.Ads;
using Valroren.Ads;
using Match3;
using Valroren.RemoteConfig;
using System;

namespace CityBuilding
{
    public class MapAdsManager : MonoBehaviour
    {
        private static MapAdsManager _instance;
        private const string MAP_AD_LOCATION = "MapHudButton";
        public const string MAP_AD_TIMER_KEY = "MapVideoAdTimer";

        private TPClockInfo lastAdTime;

        System.Action<bool> callback;

        private IncentivizedAdMediatorWrapper adMediator;
        private AdContextKey adContextKey;

        /// <summary>
        /// The first access creates a new GameObject carrying this component. AddComponent runs
        /// Awake on the spot, so the mediator is already set when the instance is returned.
        /// </summary>
        public static MapAdsManager instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                GameObject go = new GameObject("MapAdsManager");
                _instance = go.AddComponent<MapAdsManager>();

                return _instance;
            }
        }

        public bool CanShowVideoAd()
        {
            lastAdTime = TPApp.Clocks.GetClock(MAP_AD_TIMER_KEY);
            // The cooldown counts as over when no clock is stored or its remaining time is zero or
            // less. For example, 0 seconds left gives true.
            bool isIntervalOver = lastAdTime == null || lastAdTime.RemainingTime.TotalSeconds <= 0;
            AdsRemoteConfig config = ValrorenEconomyRemoteConfig.GetAdsRemoteConfig();
            // When map ads are disabled, the method returns before the context key is rebuilt, so
            // adContextKey keeps whatever an earlier call stored.
            if (!config.EnableMapAds.ToBool())
            {
                return false;
            }

            adContextKey = new AdContextKey(MAP_AD_LOCATION);
            bool hasAdAvailable = adMediator.HasAvailableAd(adContextKey);
            // All three conditions must hold, so a player still at chapter 0 is never offered the
            // ad.
            return isIntervalOver && PlayerStatus.GetCurrentChapter() > 0 && hasAdAvailable;
        }

        public void ShowVideoAd(System.Action<bool> finishCallback)
        {
            // Only one callback is kept, so a second call before the first ad ends replaces the
            // earlier one.
            callback = finishCallback;

            adMediator.ShowAd(adContextKey, CoinAdCallback);
        }

        void CoinAdCallback(bool finished)
        {
            if (callback != null)
            {
                callback(finished);
            }

            // A skipped or failed ad leaves the cooldown clock untouched, so the ad can be offered
            // again right away.
            if (!finished)
            {
                return;
            }

            // The interval comes from remote config and is passed to SetClock. CanShowVideoAd then
            // refuses the ad until that clock's remaining time reaches zero.
            int interval = ValrorenEconomyRemoteConfig.GetMapVideoAdRemoteConfig().mapVideoAdMinimumInterval;
            lastAdTime = TPApp.Clocks.SetClock(MAP_AD_TIMER_KEY, interval);
        }

        public void Awake()
        {
            adMediator = IncentivizedAdMediatorWrapper.CreateWithTpApp();
            if (adMediator == null)
            {
                FenleLix.LogError("Mediator is null");
            }
        }
    }
}
