/*
 * Xunit tests of map screens in the shared "Engine" collection. They check that settings survive a
 * restart, that the back key's quit popup can be cancelled or confirmed, that a popup scheduled
 * while another is shown waits for the first to close, and that a skin group swaps a HUD sprite
 * and then restores it. Every test goes through the instance StartToTheMap. That method stores the
 * host in a field and asserts that MapScene is active, so a later restart in the same test reuses
 * the same output writer.
 */
using System.IO;
using FendaDex;
using I2.Loc;
using Match3;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class ScreenTests : GameTest
    {
        /// <summary>
        /// One writer for the whole test, so output from a second start goes to the same place.
        /// </summary>
        readonly StringWriter output = new StringWriter();
        Player.Host host;

        void StartToTheMap()
        {
            // Calls GameTest's StartToTheMap with the shared writer and keeps the returned host
            // for the test's commands.
            host = StartToTheMap(output);
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void SettingsMuteMusicAndChangeTheLanguageAndKeepThemAfterARestart()
        {
            StartToTheMap();
            host.Run("tap SettingsButton");
            host.Run("wait 1");
            host.Run("tap MusicToggle");
            host.Run("tap NextLanguage");
            host.Run("wait 0.5");
            // The music toggle stores MuteBGM and switches the mixer to its Mute_BGM snapshot.
            Assert.Equal(MuteSettings.MuteBGM, PlayerStatus.GetMuteStatus());
            Assert.Equal("Mute_BGM", Resources.Load<UnityEngine.Audio.AudioMixer>("TPAudio/Mixer").currentSnapshotName);
            var language = LocalizationManager.CurrentLanguage;
            Assert.NotEqual("English", language);
            host.Run("tap CloseButton");
            host.Run("wait 1");
            Assert.Null(Player.Host.FindObject("SettingsPopup(Clone)"));

            // Resets the engine and starts again, so the later checks read what was saved and not
            // what is held in memory.
            Engine.Reset();
            StartToTheMap();
            Assert.Equal(MuteSettings.MuteBGM, PlayerStatus.GetMuteStatus());
            Assert.Equal(language, LocalizationManager.CurrentLanguage);
        }

        [Fact]
        public void TheBackKeyOnTheMapAsksToQuitAndCancelGoesBackToTheMap()
        {
            StartToTheMap();
            host.Run("key escape");
            host.Run("wait 1");
            Assert.NotNull(Player.Host.FindObject("QuitGamePopup(Clone)"));
            host.Run("tap CancelButton");
            host.Run("wait 1");
            Assert.Null(Player.Host.FindObject("QuitGamePopup(Clone)"));
            // Cancelling closes the popup without asking to quit; confirming asks at once, with no
            // wait.
            Assert.False(Engine.QuitRequested);
            host.Run("key escape");
            host.Run("wait 1");
            host.Run("tap ConfirmButton");
            Assert.True(Engine.QuitRequested);
        }
    
        [Fact]
        public void AScheduledPopupWaitsUntilTheShownOneIsClosed()
        {
            StartToTheMap();
            var screens = Valroren.ScreenFlow.ScreenManager.instance;
            screens.ShowPopup("settingsPopup");
            host.Run("wait 1");
            // Scheduled while the settings popup is still shown, so it must wait.
            screens.SchedulePopup("quitGamePopup");
            host.Run("wait 1");
            Assert.True(screens.IsScreenScheduled("quitGamePopup"));
            Assert.Null(screens.GetShownPopup("quitGamePopup"));
            host.Run("tap CloseButton");
            // Closing settings shows the waiting popup and removes it from the schedule.
            host.Run("wait 2");
            Assert.Null(screens.GetShownPopup("settingsPopup"));
            Assert.NotNull(screens.GetShownPopup("quitGamePopup"));
            Assert.False(screens.IsScreenScheduled("quitGamePopup"));
        }

        [Fact]
        public void TheSkinOfTheHighestActiveGroupApplies()
        {
            StartToTheMap();
            var background = Player.Host.FindObject("TopBar(Clone)/Background").GetComponent<UnityEngine.UI.Image>();
            Assert.Equal("TopBarBackground", background.sprite.name);
            // Activating the HardLevel group swaps the top bar sprite, and deactivating it brings
            // the base sprite back.
            Valroren.Skins.SkinManager.instance.ActivateSkinGroup("HardLevel");
            host.Run("wait 0.1");
            Assert.Equal("TopBarBackgroundHard", background.sprite.name);
            Valroren.Skins.SkinManager.instance.DeactivateSkinGroup("HardLevel");
            host.Run("wait 0.1");
            Assert.Equal("TopBarBackground", background.sprite.name);
        }
}
}
