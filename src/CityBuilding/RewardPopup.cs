/*
 * Credits a random soft-currency reward when the popup starts, bounded by remote config, and shows
 * the amount through the localization parameter "value".
 */
using UnityEngine;
using FendaDex;
using FendaDex.Analytics;
using I2.Loc;
using Match3;
using Valroren.RemoteConfig;

namespace CityBuilding
{
    public class RewardPopup : PopupBase
    {
        [Header("Reward Popup")]
        public LocalizationParamsManager paramsManager;

        public const string VIDEO_AD_MAX_REWARD_KEY = "mapVideoAdRewardAmountMax";
        public const string VIDEO_AD_MIN_REWARD_KEY = "mapVideoAdRewardAmountMin";

        public void Start()
        {
            base.Start();

            MapVideoAdRemoteConfig mapRemote = ValrorenEconomyRemoteConfig.GetMapVideoAdRemoteConfig();

            double maxReward = mapRemote.mapVideoAdRewardAmountMax;
            double minReward = mapRemote.mapVideoAdRewardAmountMin;

            // The int overload excludes its upper bound, hence the +1: bounds 10 and 20 give 10 to
            // 20 inclusive. Fractional bounds are truncated first.
            int randomValue = UnityEngine.Random.Range((int)minReward, (int)maxReward + 1);

            PlayerStatus.IncrementSC(randomValue, "map_video_ad");

            if(paramsManager == null)
            {
                FenleLix.LogError("RewardPopup: paramsManager is null");
            }

            paramsManager.SetParameterValue("value", randomValue.ToString());
        }
    }
}
