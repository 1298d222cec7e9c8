/*
 * Checks the saved wallet across restarts and in the shop: lives that come back on the real-time
 * clock while the game is closed, and coins spent on lives. StartApp brings up only the app layer
 * with the Valroren save provider, while the shop test seeds a saved credit record and goes
 * through the full start to the map.
 */
using System;
using FendaDex;
using Match3;
using UnityEngine;
using Valroren;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class WalletTests : GameTest
    {
        static void StartApp()
        {
            TPApp.Initialize(new TPArguments { GameSaveManager = new ValrorenGameSaveContentProvider() }, null);
            // Waits up to 600 frames for initialisation and fails at once if it never finishes.
            for (int i = 0; i < 600 && !TPApp.IsInitialized; i++) Engine.Frame();
            Assert.True(TPApp.IsInitialized);
        }

        [Fact]
        public void LivesComeBackOnTheRealWorldClockWhileTheGameIsClosed()
        {
            StartApp();
            PlayerStatus.SetCurrentLives(0, "test");
            var now = DateTime.UtcNow;
            // Sets the lives clock with start and end times 45 and 15 minutes in the past, then
            // restarts.
            TPApp.Clocks.SetClock(LivesManager.LIVES_CLOCK_KEY, now.AddMinutes(-45), now.AddMinutes(-15));

            Engine.Reset();
            StartApp();
            var lives = LivesManager.instance;
            Engine.Frame();
            // After one frame exactly one life has come back, 0 to 1, with 14 * 60 to 15 * 60,
            // that is 840 to 900, left on the timer.
            Assert.Equal(1, PlayerStatus.GetCurrentLives());
            Assert.InRange(lives.LivesTimer(), 14 * 60, 15 * 60);
        }
    
        [Fact]
        public void TheShopShowsItsFailureWhenBillingDoesNotPayAndTheRefillTakesCoinsForLives()
        {
            // Writes the saved credit record directly, with no lives and 200 coins, and sets
            // FixtureVersion to 14 before the start.
            FendaDex.Persistence.TPObjectSerializer.Instance.SerializeAndSave("_TPCreditManager", new System.Collections.Generic.Dictionary<string, double> { { "playerLives", 0 }, { "playerSC", 200 } });
            PlayerPrefs.SetInt("FixtureVersion", 14);
            var host = StartToTheMap();
            host.Run("tap ShopButton");
            host.Run("wait 1");
            host.Run("tap BuyButton");
            host.Run("wait 2");
            // Billing does not pay here, so buying shows the feedback popup and the coins stay at
            // 200.
            Assert.NotNull(Player.Host.FindObject("ShopFeedbackPopup(Clone)"));
            Assert.Equal(200, PlayerStatus.GetCurrentSC());
            host.Run("tap OkButton");
            host.Run("wait 1");
            host.Run("tap CloseButton");
            host.Run("wait 1");

            Assert.Equal(0, PlayerStatus.GetCurrentLives());
            host.Run("tap LivesButton");
            host.Run("wait 2");
            host.Run("tap RefillButton");
            host.Run("wait 2");
            // The refill raises lives from 0 to 5 for 90 coins: 200 - 90 = 110.
            Assert.Equal(5, PlayerStatus.GetCurrentLives());
            Assert.Equal(110, PlayerStatus.GetCurrentSC());
        }
}
}
