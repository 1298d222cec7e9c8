/*
 * Xunit tests of the QA debug tools, run in the shared "Engine" collection.
 * StartADebugToolsBuildToTheMap turns on the build info's debugTools flag and unlocks boosters
 * before starting, and Dispose turns the flag off again. The tests exercise the Match3 panel, the
 * map panel, booster and popup tools, the story tool, the notification, Facebook, DLC and
 * customization buttons, and the screenshot tool. They do this by tapping and typing into named UI
 * objects and checking game state, prefs and written files. One test starts without the flag to
 * show that the panels are then absent.
 */
using System.IO;
using FendaDex;
using Match3;
using UnityEngine;
using UnityEngine.UI;
using Valroren.Utils;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class QATests : GameTest
    {
        // A build with debug tools, as BuildInfo.json says for a QA build.
        static Player.Host StartADebugToolsBuildToTheMap()
        {
            // Set before StartToTheMap so the flag is already on when the game starts and builds
            // its QA panels.
            TPBuildInfo.GetBuildInfo().debugTools = true;
            UnlockTheBoosters();
            return StartToTheMap();
        }

        public override void Dispose()
        {
            // Turned off before base.Dispose so a later test in the collection starts without
            // debug tools.
            TPBuildInfo.GetBuildInfo().debugTools = false;
            base.Dispose();
        }

        static string TextOf(string path)
        {
            // Calls GetComponent on the found object directly, so a missing object makes the test
            // throw instead of comparing against null.
            return Player.Host.FindObject(path).GetComponent<Text>().text;
        }

        [Fact]
        public void WithoutDebugToolsTheQAPanelsAreGone()
        {
            var host = StartToTheMap();
            // The QATools root exists even without debug tools; only its panels are left out.
            Assert.NotNull(Player.Host.FindObject("QATools"));
            Assert.Null(Player.Host.FindObject("MapQAPanel"));
            host.Run("tap PlayButton");
            host.Run("wait 2");
            host.Run("tap Popup/PlayButton");
            host.Run("wait 6");
            Assert.Null(Player.Host.FindObject("Match3QAPanel"));
        }

        [Fact]
        public void TheMatch3QAPanelSetsTheTimeFindsShortestPathsAndWinsTheStage()
        {
            var host = StartADebugToolsBuildToTheMap();
            host.Run("tap PlayButton");
            host.Run("wait 2");
            host.Run("tap Popup/PlayButton");
            host.Run("wait 6");
            host.Run("tap OkButton");
            host.Run("wait 1");
            host.Run("tap TimeScaleFast");
            // The fast button sets the time scale to 5, and the normal button, tapped next, sets
            // it back.
            Assert.Equal(5f, Time.timeScale);
            host.Run("tap TimeScaleNormal");
            Assert.Equal("Missing Fruit: OFF", TextOf("MissingFruit"));
            Assert.Equal("Double Fruit: OFF", TextOf("DoubleFruit"));
            // Either state text is accepted, since a hint may already be showing.
            Assert.Contains(TextOf("QATools/Match3QAPanel/State"), new[] { "Idle", "Hint" });
            host.Run("tap ToggleStateText");
            // The toggle removes the state text object rather than only hiding it.
            Assert.Null(Player.Host.FindObject("QATools/Match3QAPanel/State"));

            // Horizontal moves weigh 2, the empty fields weigh 1: two moves of each from (3,2) to (5,4).
            host.Run("type HorizontalWeight 2");
            host.Run("tap RunFloydWarshall");
            // Six is two horizontal steps at weight 2 plus two steps at weight 1.
            Assert.Equal(6f, FloydWarshall.Distances[2 * 9 + 1, 4 * 9 + 3]);
            // The typed weight is also kept in PlayerPrefs.
            Assert.Equal(2f, PlayerPrefs.GetFloat("horizontalWeight"));

            host.Run("tap WinStage");
            // Twenty seconds lets the forced win play out until the result popup shows its title.
            host.Run("wait 20");
            Assert.Equal("Well done!", TextOf("Popup/Title"));
        }

        [Fact]
        public void TheMapQAPanelChangesTheWalletTheStageAndTheOfferAndSpawnsTheStoryTool()
        {
            var host = StartADebugToolsBuildToTheMap();
            host.Run("tap ModularBundleButton(Clone)");
            host.Run("wait 2");
            // Opening the offer from its button saves it, so PurgeOffer below has a file to
            // delete.
            Assert.True(File.Exists(Application.persistentDataPath + "/activeBundleOffer.json"));
            host.Run("tap CloseButton");
            host.Run("wait 2");
            // Together these four taps leave the wallet at 100 coins, 10 shells and 1 life, and
            // the reset buttons then zero coins and shells.
            host.Run("tap AddCoins");
            host.Run("tap AddShells");
            host.Run("tap RemoveLives");
            host.Run("tap AddLife");
            Assert.Equal(100, PlayerStatus.GetCurrentSC());
            Assert.Equal(10, PlayerStatus.GetCurrentShells());
            Assert.Equal(1, PlayerStatus.GetCurrentLives());
            host.Run("tap ResetCoins");
            host.Run("tap ResetShells");
            Assert.Equal(0, PlayerStatus.GetCurrentSC());
            Assert.Equal(0, PlayerStatus.GetCurrentShells());

            // The stage number is typed into the input field before GoToStage reads it.
            host.Run("type StageInput 3");
            host.Run("tap GoToStage");
            Assert.Equal(3, PlayerStatus.GetCurrentStageIndex());
            host.Run("tap PurgeOffer");
            Assert.False(File.Exists(Application.persistentDataPath + "/activeBundleOffer.json"));

            host.Run("tap StoryTool");
            Assert.NotNull(Player.Host.FindObject("QATools/QAStoryTool(Clone)"));
            // ClearPrefs removes the game's prefs, checked here through the _HasPlayedMatch3 key.
            host.Run("tap ClearPrefs");
            Assert.False(PlayerPrefs.HasKey("_HasPlayedMatch3"));
        }

        [Fact]
        public void TheBoosterAndPopupQAChangeStockAndLocksAndShowPopupsByScreenIdAndFlow()
        {
            var host = StartADebugToolsBuildToTheMap();
            // Each Plus tap adds one MORE_MOVES booster.
            host.Run("tap PreGameBoosters/MORE_MOVES/Plus");
            host.Run("tap PreGameBoosters/MORE_MOVES/Plus");
            Assert.Equal(2, PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.MORE_MOVES));
            // Locking the booster also zeroes its stock, and the row label shows "locked".
            host.Run("tap PreGameBoosters/MORE_MOVES/Lock");
            Assert.True(PlayerStatus.IsBoosterLocked(BoosterInfo.PreGameBoosters.MORE_MOVES));
            Assert.Equal(0, PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.MORE_MOVES));
            Assert.Equal("locked", TextOf("PreGameBoosters/MORE_MOVES/LockText"));

            // The popup is picked by the screen id typed into the list, then opened with
            // ShowPopup.
            host.Run("type ScreenList shop");
            host.Run("tap Screens/ShowPopup");
            host.Run("wait 2");
            Assert.NotNull(Player.Host.FindObject("ShopPopup(Clone)"));
            host.Run("key escape");
            host.Run("wait 2");
            // The pre-game flow opens its popup for level 1.
            host.Run("tap Flows/PreGameFlow");
            host.Run("wait 2");
            Assert.Equal("1", TextOf("PreGamePopup(Clone)/Popup/Level"));
        }

        [Fact]
        public void TheStoryToolAppliesTheChosenDayToTheMap()
        {
            var host = StartADebugToolsBuildToTheMap();
            host.Run("tap StoryTool");
            host.Run("wait 1");
            // Choosing this day lists mission 3. Applying it sets day 1 and places the repaired
            // lighthouse and the fixed pier on the map.
            host.Run("tap QATools/QAStoryTool(Clone)/DayList/StoryToggle(Clone)[1]");
            Assert.Equal("3", TextOf("QATools/QAStoryTool(Clone)/MissionList/MissionToggle(Clone)/Id"));
            host.Run("tap QATools/QAStoryTool(Clone)/Apply");
            host.Run("wait 2");
            Assert.Equal(1, PlayerStatus.GetCurrentDay());
            Assert.NotNull(Player.Host.FindObject("Map/lighthouse/lighthouse_repaired(Clone)"));
            Assert.NotNull(Player.Host.FindObject("Map/pier/pier_fixed(Clone)"));
        }

        [Fact]
        public void TheNotificationFacebookStoryDLCAndCustomizationToolsDoWhatTheirButtonsSay()
        {
            var host = StartADebugToolsBuildToTheMap();
            host.Run("tap RemoveLives");
            // Lives are removed first so the lives notification has a reason to be scheduled. The
            // QA button schedules every notice ten seconds out.
            host.Run("tap Notifications/ScheduleAll");
            Assert.Contains(NativeNotifications.LocalNotificationCenter.Pending, n => n.tag == "livesRefilledNotification" && n.secondsToTrigger == 10);
            Assert.Contains(NativeNotifications.LocalNotificationCenter.Pending, n => n.tag == "daysOutNotification_2" && n.secondsToTrigger == 10);
            host.Run("tap Notifications/ClearNotifications");
            Assert.Empty(NativeNotifications.LocalNotificationCenter.Pending);

            host.Run("tap Facebook/FBShowConnectRewardPopup");
            host.Run("wait 2");
            Assert.NotNull(Player.Host.FindObject("FacebookConnectRewardFeedbackPopup(Clone)"));
            host.Run("key escape");
            host.Run("wait 2");
            host.Run("tap StoryDLC/GetAllDLCs");
            // Getting all DLCs shows a message asking to close the app.
            Assert.NotNull(Player.Host.FindObject("StoryDLC/CloseAppMsg"));
            host.Run("tap Customization/TriggerNarrativeCustomizationCall");
            host.Run("wait 2");
            // The customization call starts the narrative dialog and shows its first line.
            Assert.Equal("Before we paint it... what is your name?", TextOf("SayDialog/StoryText"));
        }

        [Fact]
        public void TheScreenshotToolWritesTheMapFlowAndKeepsItsModeWhileTheMissionTabletsAndDialogsAreShot()
        {
            var host = StartADebugToolsBuildToTheMap();
            // The map screenshot flow runs for a minute of game time.
            host.Run("tap MapScreenshots");
            host.Run("wait 60");
            // Shots are written to a folder named after the current language.
            var folder = Path.Combine(Application.persistentDataPath, "Screenshots", I2.Loc.LocalizationManager.CurrentLanguage);
            foreach (var name in new[] { "MapScene", "ShopPopup", "RefillLivesPopup_0_NoMoreLives", "PreGamePopup_3", "DailyRewardPopup" })
            {
                Assert.True(File.Exists(Path.Combine(folder, name + ".png")), name);
            }
            // The first four bytes must be the PNG file signature.
            Assert.Equal("\u0089PNG", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(folder, "ShopPopup.png")), 0, 4));
            // The map flow leaves screenshot mode off once it is done.
            Assert.False(PopupBase.screenshotMode);

            // Language, chapter and day are typed in before the mission tablet shots are taken
            // from them.
            host.Run("type Language Portuguese");
            host.Run("type MissionScreenshots/Chapter 0");
            host.Run("type MissionScreenshots/Day 1");
            host.Run("tap MissionTabletShots");
            // Screenshot mode is on right after the tap and off again once the tablet shot is
            // written.
            Assert.True(PopupBase.screenshotMode);
            host.Run("wait 2");
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Screenshots", "Portuguese", "MissionTabletPopup_3.png")));
            Assert.False(PopupBase.screenshotMode);

            host.Run("tap NarrativeShots");
            host.Run("wait 20");
            // The dialog shots are taken in the chosen language too.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Screenshots", "Portuguese", "Dialog_FixPier_intro_1.png")));
            Assert.False(PopupBase.screenshotMode);
        }
    }
}
