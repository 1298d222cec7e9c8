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
            for (int i = 0; i < 600 && !TPApp.IsInitialized; i++) Engine.Frame();
            Assert.True(TPApp.IsInitialized);
        }

        [Fact]
        public void LivesComeBackOnTheRealWorldClockWhileTheGameIsClosed()
        {
            StartApp();
            PlayerStatus.SetCurrentLives(0, "test");
            var now = DateTime.UtcNow;
            TPApp.Clocks.SetClock(LivesManager.LIVES_CLOCK_KEY, now.AddMinutes(-45), now.AddMinutes(-15));

            Engine.Reset();
            StartApp();
            var lives = LivesManager.instance;
            Engine.Frame();
            Assert.Equal(1, PlayerStatus.GetCurrentLives());
            Assert.InRange(lives.LivesTimer(), 14 * 60, 15 * 60);
        }
    }
}
