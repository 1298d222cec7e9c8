/*
 * Xunit tests in the shared "Engine" collection that drive the running game through Player.Host
 * text commands ("tap", "wait", "pause", "resume", "flick", "key") and then check offers and
 * rewards. They cover the map video ad and its clock, the incentivized ad callback, the daily
 * reward sequence, the modular bundle offer and its saved JSON file, the rating popup, scheduled
 * local notifications, the pre-game native ad, the booster suggestion, locked reward types and the
 * game-over video. Most tests start with GameTest's StartToTheMap. The tests that only need
 * managers call StartApp instead. Several tests write prefs or files before starting, so that
 * startup reads them.
 */
using System;
using System.Collections.Generic;
using CityBuilding;
using FendaDex;
using FendaDex.Ads;
using FendaDex.Persistence;
using Match3;
using ModularBundle;
using Valroren.HUD;
using Valroren.Utils;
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
            // Written before StartToTheMap so the value is already in place when the map starts.
            PlayerPrefs.SetInt("currentChapter", 1);
            var host = StartToTheMap();
            host.Run("wait 3");
            // After three seconds on a fresh map, the ad button must already be usable.
            Assert.True(Player.Host.FindObject("VideoAdButton(Clone)").GetComponent<UnityEngine.UI.Button>().interactable);
            host.Run("tap VideoAdButton(Clone)");
            host.Run("wait 1");
            host.Run("tap AcceptButton");
            // Seven seconds covers the ad playing and the reward popup opening.
            host.Run("wait 7");

            Assert.NotNull(Player.Host.FindObject("RewardPopup(Clone)"));
            Assert.InRange(PlayerStatus.GetCurrentSC(), 10, 30);
            // 1800 seconds is a 30-minute clock. The lower bound allows up to 100 seconds of waits
            // to have run since it started.
            Assert.InRange(TPApp.Clocks.GetClock(MapAdsManager.MAP_AD_TIMER_KEY).RemainingTime.TotalSeconds, 1700, 1800);
            host.Run("tap OkButton");
            host.Run("wait 2");
            // Once the popup is closed, the running clock keeps the ad from being offered again.
            Assert.False(MapAdsManager.instance.CanShowVideoAd());
        }

        [Fact]
        public void WithNoAdTheCallerGetsItsAnswer()
        {
            var host = StartToTheMap();
            var answers = new List<bool>();
            // The first request resolves during the seven-second wait and answers true.
            TPApp.Ads.Incentivized.ShowAd(new AdContextKey("nowhere"), answers.Add);
            host.Run("wait 7");
            // No wait follows this call, so its false answer must reach the callback at once for
            // the two-item assertion to pass.
            TPApp.Ads.Incentivized.ShowAd(new AdContextKey("nowhere"), answers.Add);
            Assert.Equal(new[] { true, false }, answers);
        }

        static void StartApp()
        {
            TPApp.Initialize(new TPArguments { GameSaveManager = new ValrorenGameSaveContentProvider() }, null);
            // Steps at most 600 frames and stops as soon as TPApp reports it is initialized. If it
            // never does, the loop ends quietly and the test's own asserts fail.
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
            // The first claim records day 1 of the sequence.
            Assert.Equal(1, TPPlayerPrefs.Get("dailyRewardLastClaimedDay", 0));

            // A second claim on the same day must add no coins.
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
            // Day 3 claimed yesterday: the sequence goes on to day 4 and no day is lost.
            TPPlayerPrefs.Set("dailyRewardLastClaimedDay", 3);
            TPPlayerPrefs.Set("dailyRewardLastClaimDate", DateTime.Now.Date.AddDays(-1).ToString("yyyy-MM-dd"));
            Assert.Equal(4, manager.GetCurrentRewardDay());
            Assert.False(manager.DidLoseRewardDay());

            // The same day 3 claimed two days ago breaks the run. The sequence restarts at 1 and
            // reports day 4 as the lost day, until CleanLostDayFlag clears it.
            TPPlayerPrefs.Set("dailyRewardLastClaimDate", DateTime.Now.Date.AddDays(-2).ToString("yyyy-MM-dd"));
            Assert.Equal(1, manager.GetCurrentRewardDay());
            Assert.True(manager.DidLoseRewardDay());
            Assert.Equal(4, manager.GetLostRewardDay());
            manager.CleanLostDayFlag();
            Assert.False(manager.DidLoseRewardDay());
        }

        /// <summary>
        /// Returns false when the button object does not exist, and otherwise asks its HUDElement
        /// whether it is shown.
        /// </summary>
        static bool BundleButtonShown()
        {
            var button = Player.Host.FindObject("ModularBundleButton(Clone)");
            return button != null && button.GetComponent<HUDElement>().IsShown();
        }

        [Fact]
        public void TheBundleOfferShowsFromItsButtonAndAnUnpaidPurchaseFails()
        {
            UnlockTheBoosters();
            var host = StartToTheMap();
            host.Run("wait 2");
            Assert.True(BundleButtonShown());
            host.Run("tap ModularBundleButton(Clone)");
            host.Run("wait 2");
            Assert.NotNull(Player.Host.FindObject("defaultBundle(Clone)"));
            // Opening the offer saves it to activeBundleOffer.json in the persistent data folder.
            Assert.True(System.IO.File.Exists(Application.persistentDataPath + "/activeBundleOffer.json"));
            host.Run("tap BuyButton");
            host.Run("wait 2");
            // With no payment made, the feedback popup reports failure and the coin balance stays
            // at zero.
            Assert.Equal("Purchase failed", Player.Host.FindObject("ModularBundleFeedbackPopup(Clone)/Popup/Title").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(0, PlayerStatus.GetCurrentSC());
            host.Run("tap OkButton");
            host.Run("wait 2");
            // Closing the feedback keeps the bundle popup open and the offer active.
            Assert.NotNull(Player.Host.FindObject("ModularBundlePopup(Clone)"));
            Assert.NotNull(ModularBundleManager.instance.GetActiveOffer());
        }

        [Fact]
        public void TheBundleOfferWaitsForItsDaysOutTrigger()
        {
            // Recording the pause date as now means no days have passed away from the game, so the
            // days-out trigger does not start an offer.
            PlayerStatus.UpdateLastApplicationPauseDate();
            var host = StartToTheMap();
            host.Run("wait 2");
            Assert.Null(ModularBundleManager.instance.GetActiveOffer());
            Assert.False(BundleButtonShown());
        }

        [Fact]
        public void ASavedBundleOfferIsKeptAcrossARestartAndEndsOnItsClock()
        {
            PlayerStatus.UpdateLastApplicationPauseDate();
            // The start lies 24 hours minus three seconds in the past. With a 24-hour duration,
            // the offer has about three seconds left when the map opens.
            string start = DateTime.Now.AddHours(-24).AddSeconds(3).ToString();
            System.IO.File.WriteAllText(Application.persistentDataPath + "/activeBundleOffer.json",
                "{\"startTimeString\": \"" + start + "\", \"duration\": 24, \"bundle\": {\"bundleID\": \"defaultBundle\", \"productID\": \"defaultBundleOffer\", " +
                "\"productIDRaw\": \"defaultBundleOfferRaw\", \"discountAmount\": 0.5, \"bundleRewards\": {\"sc1\": 500}}}");
            var host = StartToTheMap();
            host.Run("wait 1");
            Assert.True(BundleButtonShown());
            // The start is a wall-clock time, so the loop lets real time pass with Thread.Sleep as
            // well as game time. It stops when the offer ends, or after 40 rounds, which is at
            // least four real seconds.
            for (int i = 0; i < 40 && ModularBundleManager.instance.GetActiveOffer() != null; i++)
            {
                System.Threading.Thread.Sleep(100);
                host.Run("wait 0.2");
            }
            host.Run("wait 1");
            Assert.Null(ModularBundleManager.instance.GetActiveOffer());
            Assert.False(BundleButtonShown());
            // Expiry also deletes the saved offer file.
            Assert.False(System.IO.File.Exists(Application.persistentDataPath + "/activeBundleOffer.json"));
        }

        [Fact]
        public void AfterWinningARatingStageTheRatingDialogKeepsTheRating()
        {
            var host = StartToTheMap();
            // A stage index of 8 and a won flag, followed by a reload of MapScene, stand for
            // coming back to the map after winning that stage.
            PlayerPrefs.SetInt("stageIndex", 8);
            TPSingleton<PlayerStatus>.Instance.wonMatch3Stage = true;
            UnityEngine.SceneManagement.SceneManager.LoadScene("MapScene");
            host.Run("wait 3");
            Assert.NotNull(Player.Host.FindObject("RatingPopup(Clone)"));
            Assert.False(Valroren.RatingPopup.HasAlreadyRated());
            host.Run("tap RateButton");
            host.Run("wait 2");
            Assert.True(TPApp.Rating.HasRated);
            Assert.True(Valroren.RatingPopup.HasAlreadyRated());
            Assert.Null(Player.Host.FindObject("RatingPopup(Clone)"));
            Assert.Null(Player.Host.FindObject("RateButton"));
        }

        [Fact]
        public void OnPauseTheLivesDaysOutAndDailyRewardNotificationsAreScheduledAndOnResumeCleared()
        {
            var host = StartToTheMap();
            // Taking two lives away makes lives not full, so a refill notification is scheduled on
            // pause. The bounds put it about one hour out.
            LivesManager.instance.IncreaseLives(-2, "test");
            host.Run("pause");
            var pending = new Dictionary<string, long>();
            foreach (var notification in NativeNotifications.LocalNotificationCenter.Pending) pending[notification.tag] = notification.secondsToTrigger;
            Assert.InRange(pending["livesRefilledNotification"], 3590, 3600);
            var now = DateTime.Now;
            // Each days-out notification is due at 19:00 that many days after today. A five-second
            // margin allows for time passing during the test.
            foreach (var days in new[] { 2, 5, 10, 21, 30, 60 })
            {
                var at = now.Date.AddDays(days).AddHours(19);
                Assert.InRange(pending["daysOutNotification_" + days], (long)(at - now).TotalSeconds - 5, (long)(at - now).TotalSeconds + 5);
            }
            var reward = now.Date.AddHours(19);
            // The daily reward notice is due at 19:00 today, or at 19:00 tomorrow once that hour
            // has passed.
            if (reward <= now) reward = reward.AddDays(1);
            Assert.InRange(pending["dailyRewardNotification"], (long)(reward - now).TotalSeconds - 5, (long)(reward - now).TotalSeconds + 5);
            // Eight is one lives notice, plus six days-out notices, plus one daily reward notice.
            Assert.Equal(8, pending.Count);

            host.Run("resume");
            Assert.Empty(NativeNotifications.LocalNotificationCenter.Pending);
        }

        [Fact]
        public void ThePreGamePopupShowsANativeAdOnceOneIsLoaded()
        {
            var host = StartToTheMap();
            host.Run("tap PlayButton");
            host.Run("wait 2");
            // The first popup is closed and reopened so that a native ad has had time to load.
            host.Run("tap Popup/CloseButton");
            host.Run("wait 2");
            host.Run("tap PlayButton");
            host.Run("wait 2");
            Assert.NotNull(Player.Host.FindObject("PreGamePopup(Clone)/Popup/NativeAdSpace/AdParent/NativeAd(Clone)"));
        }

        /// <summary>
        /// Opens the pre-game popup, starts the stage, dismisses its intro, opens the pause menu
        /// with escape and gives up.
        /// </summary>
        static void GiveUp(Player.Host host)
        {
            foreach (var command in new[] { "tap PlayButton", "wait 2", "tap Popup/PlayButton", "wait 6", "tap OkButton", "wait 1", "key escape", "wait 2", "tap GiveUpButton", "wait 5" })
            {
                host.Run(command);
            }
        }

        [Fact]
        public void EveryFourthTryOnAStageEndsWithTheBoosterSuggestion()
        {
            // The try counter starts at 2. The first GiveUp makes it 3, which shows only the
            // game-over popup. The second makes it 4, which brings the booster suggestion.
            PlayerPrefs.SetInt(PlayerStatus.NUMBER_OF_TIMES_ON_LEVEL_KEY, 2);
            UnlockTheBoosters();
            var host = StartToTheMap();
            GiveUp(host);
            Assert.NotNull(Player.Host.FindObject("GameOverPopup(Clone)"));
            Assert.Null(Player.Host.FindObject("SuggestionBoosterPopup(Clone)"));
            host.Run("tap GameOverPopup(Clone)/Popup/CloseButton");
            host.Run("wait 8");
            GiveUp(host);
            Assert.NotNull(Player.Host.FindObject("SuggestionBoosterPopup(Clone)"));
            Assert.Equal(4, PlayerStatus.GetNumberOfTimesOnActualLevel());
        }

        [Fact]
        public void LifeAndInfiniteLivesRewardsAreLockedSoAPackGivesOnlyItsCoins()
        {
            StartApp();
            // Lives are set to 3 so the check at the end shows that the LIFE item added nothing.
            PlayerStatus.SetCurrentLives(3, "test");
            var pack = new RewardPack { itens = new List<RewardItem> {
                new RewardItem { type = RewardType.INFINITE_LIVES_TIME, amount = 60 },
                new RewardItem { type = RewardType.LIFE, amount = 2 },
                new RewardItem { type = RewardType.COIN_SMALL, amount = 10 } } };
            // A pack that still holds locked types is refused as a whole.
            Assert.False(RewardPackUtil.ClaimRewardPack(pack, "test"));

            // Conversion drops the locked INFINITE_LIVES_TIME and LIFE items, leaving only the
            // coin item, which claims 10 coins.
            var unlocked = RewardPackUtil.ConvertToUnlockedRewardPack(pack);
            Assert.Equal(RewardType.COIN_SMALL, Assert.Single(unlocked.itens).type);
            Assert.True(RewardPackUtil.ClaimRewardPack(unlocked, "test"));
            Assert.Equal(10, PlayerStatus.GetCurrentSC());
            Assert.Equal(3, PlayerStatus.GetCurrentLives());
        }

        [Fact]
        public void TheGameOverVideoGivesABoosterForTheRetry()
        {
            // Loads the Match3 scene directly, without the map, with its own output writer.
            var host = new Player.Host(new System.IO.StringWriter());
            UnityEngine.SceneManagement.SceneManager.LoadScene("Match3");
            host.Run("wait 1");
            PlayerStatus.SetCurrentLives(3, "test");
            // With a single move left, the flicks end the stage and lead to the game-over flow,
            // where the reward video is offered after declining.
            Match3Controller.instance.MoveCounter = 1;
            host.Run("flick Board/Red(Clone) 0 -100");
            host.Run("wait 2");
            host.Run("flick Board/Yellow(Clone) 100 0");
            host.Run("wait 8");
            host.Run("tap DeclineButton");
            host.Run("wait 6");
            host.Run("tap RewardVideoButton");
            host.Run("wait 7");
            // Watching the video sets a pre-game booster for the next try and marks that try as a
            // retry.
            Assert.NotEqual(BoosterInfo.PreGameBoosters.NONE, TPSingleton<PlayerStatus>.Instance.rewardedBooster);
            Assert.True(Valroren.Analytics.PlayerPreGameParameters.IsRetry);
        }
    }
}
