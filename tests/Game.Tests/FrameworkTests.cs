/*
 * Checks framework services that run with no game scene played: clocks and credits across a
 * restart, remote-config defaults, local save, the back key, audio, a SQLite map-database
 * migration, legacy economy keys, mixer snapshots and store purchases. StartApp initialises TPApp
 * with the game's save content provider and steps frames until it reports ready. Restart resets
 * the engine and repeats that, so a test can check what was persisted.
 */
using System.Collections.Generic;
using System.Linq;
using FendaDex;
using FendaDex.Persistence;
using UnityEngine;
using Valroren;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class FrameworkTests : GameTest
    {
        static void StartApp()
        {
            var args = new TPArguments { GameSaveManager = new ValrorenGameSaveContentProvider() };
            TPApp.Initialize(args, null);
            // Initialisation gets at most 600 frames; the assert turns a start that never finishes
            // into a failure.
            for (int i = 0; i < 600 && !TPApp.IsInitialized; i++) Engine.Frame();
            Assert.True(TPApp.IsInitialized);
        }

        static void Restart()
        {
            Engine.Reset();
            StartApp();
        }

        [Fact]
        public void ClocksAndCreditsSurviveARestart()
        {
            StartApp();
            // The lives clock is set to 120 seconds. Credits are set to 50 and then 25 is added,
            // so 75 is expected after the restart.
            TPApp.Clocks.SetClock("lives", 120);
            TPApp.Credits.SetCredits(TPCreditType.playerSC, 50, "test");
            TPApp.Credits.AddCredits(new Dictionary<TPCreditType, double> { { TPCreditType.playerSC, 25 } }, "test");
            Restart();
            var clock = TPApp.Clocks.GetClock("lives");
            Assert.NotNull(clock);
            // The clock keeps running across the restart, so anything from 100 to 120 seconds
            // passes.
            Assert.InRange(clock.RemainingTime.TotalSeconds, 100, 120);
            Assert.Equal(75, TPApp.Credits.GetCreditValue(TPCreditType.playerSC));
            TPApp.Clocks.RemoveClock("lives");
            Assert.Null(TPApp.Clocks.GetClock("lives"));
        }

        [Fact]
        public void RemoteConfigAnswersFromTheLocalDefaultsAndEmptyForAnUnknownKey()
        {
            StartApp();
            Assert.Contains("headless", TPApp.RemoteConfig.GetValue("remoteStringTeste"));
            // An unknown key gives back an empty string, not null.
            Assert.Equal(string.Empty, TPApp.RemoteConfig.GetValue("no_such_key"));
        }

        [Fact]
        public void LocalSaveRestoresTheFilesItSaved()
        {
            StartApp();
            TPPlayerPrefs.Set("coins", 10);
            // The Save result is the snapshot that Load takes later. Writing through the static
            // Set and through Instance reaches the same store, as the reads show.
            var saved = TPApp.LocalSave.Save();
            TPPlayerPrefs.Instance.Set("coins", 99);
            Assert.Equal(99, TPPlayerPrefs.Get<int>("coins"));
            TPApp.LocalSave.Load(saved);
            Assert.Equal(10, TPPlayerPrefs.Instance.Get<int>("coins"));
        }

        [Fact]
        public void BackKeyRunsAndDropsTheLastRegisteredEventElseTheDefaultAction()
        {
            StartApp();
            var calls = new List<string>();
            TPBackKeyManager.SetDefaultAction(() => calls.Add("default"));
            TPBackKeyManager.RegisterBackKeyEvent(() => calls.Add("popup"));
            // The first Escape runs the registered popup action and drops it. The second finds
            // none and runs the default. The third comes while handling is off and runs nothing.
            // The list ends as popup, default.
            Input.PressKey(KeyCode.Escape);
            Engine.Frame();
            Input.PressKey(KeyCode.Escape);
            Engine.Frame();
            TPBackKeyManager.EnableHandleBackKey(false);
            Input.PressKey(KeyCode.Escape);
            Engine.Frame();
            // Handling is turned back on before the assert, so a failing assert does not leave it
            // off.
            TPBackKeyManager.EnableHandleBackKey(true);
            Assert.Equal(new[] { "popup", "default" }, calls);
        }
    
        [Fact]
        public void AudioPlaysAConfiguredSoundUntilItIsStopped()
        {
            StartApp();
            var first = TPApp.Audio.PlaySound("sfx_ingame_piece_swap");
            // The sound is checked one frame after PlaySound, and stopping is also checked a frame
            // later.
            Engine.Frame();
            Assert.NotNull(first);
            Assert.True(TPApp.Audio.IsSoundPlaying("sfx_ingame_piece_swap"));
            TPApp.Audio.StopAllSounds("sfx_ingame_piece_swap");
            Engine.Frame();
            Assert.False(TPApp.Audio.IsSoundPlaying("sfx_ingame_piece_swap"));
        }

        [Fact]
        public void MapDBMigrationMovesOldElementStatesToTheNewIds()
        {
            var path = System.IO.Path.Combine(Application.persistentDataPath, "mapDB");
            // An old-format table with one lighthouse row is written into persistentDataPath/mapDB
            // before the migration runs.
            using (var db = new SQLite4Unity3d.SQLiteConnection(path, SQLite4Unity3d.SQLiteOpenFlags.ReadWrite | SQLite4Unity3d.SQLiteOpenFlags.Create))
            {
                db.CreateTable<Valroren.Fixtures.MapElement>();
                db.Insert(new Valroren.Fixtures.MapElement { name = "Lighthouse", objectId = "Lighthouse_01", currentStateId = 2 });
            }
            var migration = Valroren.Fixtures.MapDBMigration.GetDB();
            migration.MigrateMapDB();
            // Object here is UnityEngine.Object, as the file has no using System. The migration's
            // GameObject is destroyed before the database is opened again.
            Object.DestroyImmediate(migration.gameObject);
            using (var db = new SQLite4Unity3d.SQLiteConnection(path, SQLite4Unity3d.SQLiteOpenFlags.ReadWrite))
            {
                var states = db.Table<Valroren.CityBuilding.Persistence.MapElementState>().ToList().ToDictionary(s => s.ObjectId, s => s.CurrentStateId);
                // The old lighthouse row comes out under the new id with state painted. The pier,
                // which had no old row, still gets an entry with state broken.
                Assert.Equal("painted", states["lighthouse"]);
                Assert.Equal("broken", states["pier"]);
            }
        }

        [Fact]
        public void LegacyEconomyPlayersReadTheLegacyRemoteConfigKeys()
        {
            StartApp();
            Assert.Equal("true", Valroren.RemoteConfig.ValrorenEconomyRemoteConfig.GetBoosterRemoteConfig().enableNewBoosters);
            // Setting LegacyEconomy to 2 switches the booster config to the legacy keys on the
            // next read, with no restart.
            TPPlayerPrefs.Set("LegacyEconomy", 2);
            Assert.Equal("false", Valroren.RemoteConfig.ValrorenEconomyRemoteConfig.GetBoosterRemoteConfig().enableNewBoosters);
        }

        [Fact]
        public void TheMuteSettingPicksTheMixerSnapshot()
        {
            StartApp();
            var mixer = Resources.Load<UnityEngine.Audio.AudioMixer>("TPAudio/Mixer");
            // The snapshot depends on both the mute setting and the transition asked for: muted
            // SFX with a popup, mute-all on default, and no mute (0) on default each select a
            // different snapshot.
            Match3.PlayerStatus.SetMuteStatus(Match3.MuteSettings.MuteSFX);
            AudioManager.TransitionToPopupSnapshot();
            Assert.Equal("On_Popup_Shown_Mute_SFX", mixer.currentSnapshotName);
            Match3.PlayerStatus.SetMuteStatus(Match3.MuteSettings.MuteAll);
            AudioManager.TransitionToDefaultSnapshot();
            Assert.Equal("Mute_All", mixer.currentSnapshotName);
            Match3.PlayerStatus.SetMuteStatus((Match3.MuteSettings)0);
            AudioManager.TransitionToDefaultSnapshot();
            Assert.Equal("Default", mixer.currentSnapshotName);
        }

        [Fact]
        public void AnUnpaidPurchaseFailsAndLeavesTheWalletAloneWhileAPaidOneAddsItsCoinsOnce()
        {
            StartApp();
            Engine.Frame();
            var product = TPApp.Shop.GetProduct("coinBundle1");
            var results = new List<bool>();
            // The fake store does not pay a purchase unless PayNextPurchase is set, so this first
            // buy reports false and the wallet stays at 0.
            TPApp.Shop.BuyWithIAP(product, (succeeded, reason) => results.Add(succeeded));
            for (int i = 0; i < 5; i++) Engine.Frame();
            Assert.Equal(new[] { false }, results);
            Assert.Equal(0, TPApp.Credits.GetCreditValue(TPCreditType.playerSC));

            UnityEngine.Purchasing.FakeStore.PayNextPurchase = true;
            TPApp.Shop.BuyWithIAP(product, (succeeded, reason) => results.Add(succeeded));
            for (int i = 0; i < 5; i++) Engine.Frame();
            // The paid buy adds one true result, adds 100 coins and counts one purchase. The
            // failed buy before it added nothing.
            Assert.Equal(new[] { false, true }, results);
            Assert.Equal(100, TPApp.Credits.GetCreditValue(TPCreditType.playerSC));
            Assert.Equal(1, product.PurchaseCount);
        }
}
}
