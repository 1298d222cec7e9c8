using System;
using System.Collections.Generic;
using CityBuilding;
using FendaDex;
using FendaDex.Ads;
using Match3;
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
    }
}
