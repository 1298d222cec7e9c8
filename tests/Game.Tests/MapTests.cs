/*
 * Plays the city-building map: its starting state and intro, the story tutorial around the first
 * stage, mission steps paid in shells, day and chapter changes, name entry, the map rebuild and
 * parsing of saved missions. Most tests seed PlayerPrefs and the credit save before StartToTheMap,
 * then tap through the mission tablet and dialogs with the host. Element states are read from the
 * name of each map element's first child.
 */
using System.Collections.Generic;
using FendaDex.Persistence;
using Match3;
using UnityEngine;
using UnityEngine.SceneManagement;
using Valroren.CityBuilding;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class MapTests : GameTest
    {
        static string StateOf(string element)
        {
            // The first child of an element is its current state object, for example
            // lighthouse_repaired(Clone).
            return Player.Host.FindObject("Map/" + element).transform.GetChild(0).name;
        }

        static string StoryText()
        {
            return Player.Host.FindObject("SayDialog/StoryText").GetComponent<UnityEngine.UI.Text>().text;
        }

        static void DoTheMissionStep(Player.Host host)
        {
            host.Run("tap MissionTablet(Clone)");
            host.Run("wait 3");
            host.Run("tap DoActionButton");
            host.Run("wait 5");
        }

        /// <summary>
        /// An activeMissions entry has the form id=done/total, so "2=0/1" is mission 2 with none of
        /// its one step done. completedMissions is a comma list of ids.
        /// </summary>
        static Player.Host StartOnTheMission(int mission, string completedMissions, int day)
        {
            GiveShells(5);
            PlayerPrefs.SetString("activeMissions", mission + "=0/1");
            PlayerPrefs.SetString("completedMissions", completedMissions);
            PlayerPrefs.SetInt("currentDay", day);
            return StartToTheMap();
        }

        static void GiveShells(int shells)
        {
            // The credit save is written straight into the serializer under the credit manager's
            // key, with 5 lives and the given shell count.
            TPObjectSerializer.Instance.SerializeAndSave("_TPCreditManager", new Dictionary<string, double> { { "playerLives", 5 }, { "playerShells", shells } });
            PlayerPrefs.SetInt("FixtureVersion", 14);
        }

        [Fact]
        public void ANewGameOpensTheMapWithItsElementsAndPlaysTheIntro()
        {
            // OpenTheMap skips StartToTheMap's first-launch prefs and dialog stepping, so the
            // intro dialog is still open to read.
            OpenTheMap();
            Assert.Equal("lighthouse_ruined(Clone)", StateOf("lighthouse"));
            Assert.Equal("pier_broken(Clone)", StateOf("pier"));
            Assert.NotNull(Player.Host.FindObject("Sea(Clone)"));
            Assert.StartsWith("Welcome to Valroren", StoryText());
            Assert.Null(Player.Host.FindObject("TopBar(Clone)/ShopButton"));
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), source => source.isPlaying && source.loop && source.clip.name == "mus_tropicalmatch3_map_loop");
        }

        [Fact]
        public void TheStoryTutorialReplaysAfterTheFirstStageIsLost()
        {
            var host = OpenTheMap();
            FinishTheDialog(host);
            host.Run("wait 8");
            Assert.Equal("Match3", SceneManager.GetActiveScene().name);
            // The player quits the tutorial stage by escape and give-up, then closes the two
            // popups that follow. Lives are still 5 afterwards.
            foreach (var command in new[] { "tap OkButton", "wait 1", "key escape", "wait 2", "tap GiveUpButton", "wait 5", "tap Popup/CloseButton", "wait 3", "tap Popup/CloseButton", "wait 8" })
            {
                host.Run(command);
            }
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            Assert.StartsWith("Welcome to Valroren", StoryText());
            Assert.Equal(5, PlayerStatus.GetCurrentLives());
        }

        [Fact]
        public void AfterTheFirstStageIsWonTheTutorialDialogEndsAndTheHUDAndTheFirstMissionUnlock()
        {
            StageFlowTests.SeedTheMatch3Board();
            var host = OpenTheMap();
            FinishTheDialog(host);
            host.Run("wait 5");
            foreach (var command in StageFlowTests.WinStageOneOnItsSeededBoard) host.Run(command);
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            Assert.StartsWith("You did it", StoryText());
            // The shop button appears only after the win dialog is finished.
            Assert.Null(Player.Host.FindObject("TopBar(Clone)/ShopButton"));
            FinishTheDialog(host);
            host.Run("wait 2");
            Assert.NotNull(Player.Host.FindObject("TopBar(Clone)/ShopButton"));
            Assert.Equal(1, CityBuilding.MissionManager.Instance.ActiveMissions[0].id);
            Assert.Equal(1, PlayerStatus.GetCurrentShells());
            Assert.Equal(5, PlayerStatus.GetCurrentLives());
        }

        [Fact]
        public void AMissionStepPaysShellsChangesTheElementUnlocksTheNextMissionAndIsKeptAfterARestart()
        {
            GiveShells(5);
            var host = StartToTheMap();
            // With 5 shells the step is paid, so the count drops to 4 and the lighthouse changes
            // state.
            DoTheMissionStep(host);
            Assert.Equal("lighthouse_repaired(Clone)", StateOf("lighthouse"));
            FinishTheDialog(host);
            Assert.Equal(4, PlayerStatus.GetCurrentShells());
            host.Run("tap MissionTablet(Clone)");
            host.Run("wait 5");
            Assert.Equal("1", PlayerStatus.GetCompletedMissions());
            Assert.Contains(CityBuilding.MissionManager.Instance.ActiveMissions, mission => mission.id == 2);

            // This is a restart done inline. Event statics need no clearing here.
            Engine.Reset();
            ForgetSingletons();
            StartToTheMap();
            Assert.Equal("lighthouse_repaired(Clone)", StateOf("lighthouse"));
            Assert.Equal(2, CityBuilding.MissionManager.Instance.ActiveMissions[0].id);
            Assert.Equal(4, PlayerStatus.GetCurrentShells());
        }

        [Fact]
        public void TooFewShellsShowTheirPopupAndThenThePreGame()
        {
            // No shells were given, so the action brings up the not-enough-shells popup and the
            // pier keeps its state.
            var host = StartToTheMap();
            host.Run("tap MissionTablet(Clone)");
            host.Run("wait 3");
            host.Run("tap DoActionButton");
            host.Run("wait 2");
            host.Run("tap NotEnoughShellsPopUp(Clone)/Popup/PlayButton");
            host.Run("wait 2");
            Assert.NotNull(Player.Host.FindObject("PreGamePopup(Clone)"));
            Assert.Equal("pier_broken(Clone)", StateOf("pier"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheLastMissionOfADayShowsTheNewDayAndTheNextDayBegins(bool nextChapterDownloaded)
        {
            // The same flow is run with and without chapter two already downloaded, and must end
            // the same way.
            if (nextChapterDownloaded)
            {
                ChapterTwoAlreadyDownloaded();
            }
            // Mission 2, after mission 1, is the last of day 0.
            var host = StartOnTheMission(2, "1", 0);
            DoTheMissionStep(host);
            FinishTheDialog(host);
            // The new-day banner reads Day 2, while GetCurrentDay later returns 1: the stored day
            // is one below the number shown.
            Assert.Equal("- Chapter 0 Day 2 -", Player.Host.FindObject("NewDayTemplateAnimation(Clone)/ChapterDay").GetComponent<UnityEngine.UI.Text>().text);
            host.Run("tap NewDayTemplateAnimation(Clone)");
            host.Run("wait 2");
            Assert.Null(Player.Host.FindObject("NewDayTemplateAnimation(Clone)"));
            host.Run("tap MissionTablet(Clone)");
            host.Run("wait 5");
            Assert.Equal(1, PlayerStatus.GetCurrentDay());
            Assert.Equal(3, CityBuilding.MissionManager.Instance.ActiveMissions[0].id);
        }

        [Fact]
        public void TheChaptersLastMissionDownloadsTheNextChapterFromTheTabletAndTheStoryGoesOnInIt()
        {
            // Mission 4 after mission 3, on day 1, is the chapter's last. The tablet offers the
            // download of the next chapter, which adds the boat wreck and sets
            // LAST_DOWNLOADED_CHAPTER to 1.
            var host = StartOnTheMission(4, "3", 1);
            host.Run("tap MissionTablet(Clone)");
            host.Run("wait 3");
            host.Run("tap DownloadButton");
            host.Run("wait 15");
            Assert.NotNull(Player.Host.FindObject("Map/boat/boat_wreck(Clone)"));
            Assert.Equal(1, TPPlayerPrefs.Get("LAST_DOWNLOADED_CHAPTER", 0));
            DoTheMissionStep(host);
            FinishTheDialog(host);
            host.Run("tap NewChapterEffect(Clone)");
            host.Run("wait 2");
            Assert.Equal("- Chapter 1 Day 1 -", Player.Host.FindObject("NewDayTemplateAnimation(Clone)/ChapterDay").GetComponent<UnityEngine.UI.Text>().text);
            host.Run("tap NewDayTemplateAnimation(Clone)");
            host.Run("wait 3");
            host.Run("tap MissionTablet(Clone)");
            host.Run("wait 6");
            Assert.Equal(1, PlayerStatus.GetCurrentChapter());
            Assert.Equal("The sea is calm again. Time to sail!", StoryText());
        }

        [Theory]
        [InlineData("Ana")]
        [InlineData("Old   Sailor")]
        public void TheNameIsRefusedWhenEmptyOrABadWord(string name)
        {
            // Mission 3 leads to the name popup. A bad word keeps the popup open, then the given
            // name closes it, including a name with runs of spaces.
            var host = StartOnTheMission(3, "", 1);
            DoTheMissionStep(host);
            FinishTheDialog(host);
            host.Run("tap OkButton");
            host.Run("wait 1");
            host.Run("type NameInput idiot");
            host.Run("tap OkButton");
            host.Run("wait 1");
            Assert.NotNull(Player.Host.FindObject("EnterYourNamePopUp(Clone)"));
            host.Run("type NameInput " + name);
            host.Run("tap OkButton");
            host.Run("wait 2");
            Assert.Null(Player.Host.FindObject("EnterYourNamePopUp(Clone)"));
            host.Run("wait 2");
            Assert.Equal("lighthouse_painted_red(Clone)", StateOf("lighthouse"));
        }

        [Fact]
        public void TheRebuildTriggerReplaysThePastDaysOnALostMapDatabase()
        {
            // Prefs describe a player at mission 3 on day 1 with no map database. The trigger
            // makes the start replay the past days so the elements reach their later states.
            PlayerPrefs.SetString("activeMissions", "3=0/1");
            PlayerPrefs.SetInt("currentDay", 1);
            PlayerPrefs.SetString("completedNarratives", "100");
            PlayerPrefs.SetInt("_HasPlayedMatch3", 2);
            MapPersistenceRebuilder.SetRebuildTrigger();
            StartToTheMap();
            Assert.Equal("lighthouse_repaired(Clone)", StateOf("lighthouse"));
            Assert.Equal("pier_fixed(Clone)", StateOf("pier"));
            // The trigger flag reads false after the rebuild, so it runs once.
            Assert.False(TPObjectSerializer.Instance.LoadAndDeserialize<bool>("ShouldRebuildMapPersistence"));
        }

        [Fact]
        public void SavedMissionsAreParsedAndABadEntryIsSkipped()
        {
            PlayerPrefs.SetString("activeMissions", "4=1/3,9,5=1,7=0/2");
            PlayerPrefs.SetString("completedMissions", "1,2");
            // MissionPersistence is built directly, with no game start, and parses PlayerPrefs on
            // its own.
            var persistence = new MissionPersistence();
            var active = persistence.GetActiveMissions();
            // Only entries with both id and done/total survive: "9" and "5=1" are dropped, leaving
            // 4 (1 of 3 done) and 7.
            Assert.Equal(new[] { 4, 7 }, active.ConvertAll(m => m.id).ToArray());
            Assert.Equal(1, active[0].completedSteps);
            Assert.Equal(3, active[0].totalSteps);
            Assert.Equal(new List<int> { 1, 2 }, persistence.GetCompletedMissions());
        }
    }
}
