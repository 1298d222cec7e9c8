using System;
using System.Collections.Generic;
using CityBuilding;
using FendaDex;
using FendaDex.Ads;
using FendaDex.Persistence;
using Match3;
using Valroren;
using Valroren.DailyReward;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class OfferTests : GameTest
    {
        [Fact]
        public void TheMapVideoAdGivesItsCoinsAndThenWaitsForItsClock()
        {
            PlayerPrefs.SetInt("currentChapter", 1);
            var host = StartToTheMap();
            host.Run("wait 3");
            Assert.True(Player.Host.FindObject("VideoAdButton(Clone)").GetComponent<UnityEngine.UI.Button>().interactable);
            host.Run("tap VideoAdButton(Clone)");
            host.Run("wait 1");
            host.Run("tap AcceptButton");
            host.Run("wait 7");

            Assert.NotNull(Player.Host.FindObject("RewardPopup(Clone)"));
            Assert.InRange(PlayerStatus.GetCurrentSC(), 10, 30);
            Assert.InRange(TPApp.Clocks.GetClock(MapAdsManager.MAP_AD_TIMER_KEY).RemainingTime.TotalSeconds, 1700, 1800);
            host.Run("tap OkButton");
            host.Run("wait 2");
            Assert.False(MapAdsManager.instance.CanShowVideoAd());
        }

        [Fact]
        public void WithNoAdTheCallerGetsItsAnswer()
        {
            var host = StartToTheMap();
            var answers = new List<bool>();
            TPApp.Ads.Incentivized.ShowAd(new AdContextKey("nowhere"), answers.Add);
            host.Run("wait 7");
            TPApp.Ads.Incentivized.ShowAd(new AdContextKey("nowhere"), answers.Add);
            Assert.Equal(new[] { true, false }, answers);
        }

        static void StartApp()
        {
            TPApp.Initialize(new TPArguments { GameSaveManager = new ValrorenGameSaveContentProvider() }, null);
            for (int i = 0; i < 600 && !TPApp.IsInitialized; i++) Engine.Frame();
        }

        [Fact]
        public void TheDailyRewardIsCollectedFromItsHUDButtonOnceADay()
        {
            var host = StartToTheMap();
            host.Run("tap DailyRewardButton(Clone)");
            host.Run("wait 2");
            host.Run("tap FlowerButton(Clone)");
            host.Run("wait 5");
            Assert.Null(Player.Host.FindObject("DailyRewardsPopup(Clone)"));
            int coins = PlayerStatus.GetCurrentSC();
            Assert.True(coins >= 10);
            Assert.Equal(1, TPPlayerPrefs.Get("dailyRewardLastClaimedDay", 0));

            host.Run("tap DailyRewardButton(Clone)");
            host.Run("wait 2");
            host.Run("tap FlowerButton(Clone)");
            host.Run("wait 5");
            Assert.Equal(coins, PlayerStatus.GetCurrentSC());
        }

        [Fact]
        public void MissingADayStartsTheSequenceAgainAndShowsTheLostDay()
        {
            StartApp();
            var manager = DailyRewardManager.instance;
            TPPlayerPrefs.Set("dailyRewardLastClaimedDay", 3);
            TPPlayerPrefs.Set("dailyRewardLastClaimDate", DateTime.Now.Date.AddDays(-1).ToString("yyyy-MM-dd"));
            Assert.Equal(4, manager.GetCurrentRewardDay());
            Assert.False(manager.DidLoseRewardDay());

            TPPlayerPrefs.Set("dailyRewardLastClaimDate", DateTime.Now.Date.AddDays(-2).ToString("yyyy-MM-dd"));
            Assert.Equal(1, manager.GetCurrentRewardDay());
            Assert.True(manager.DidLoseRewardDay());
            Assert.Equal(4, manager.GetLostRewardDay());
            manager.CleanLostDayFlag();
            Assert.False(manager.DidLoseRewardDay());
        }
    }
}
