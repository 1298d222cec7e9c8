/*
 * Drives the game through a headless player host to check a date-bound parallel-progression event.
 * It covers the event's start popup and access button on the map, its own stage map, wins and
 * losses inside it, its chest reward and its end. The constructor clears the event manager
 * singleton and the cached event data by reflection, then writes a remote-config file that lists
 * the event into the per-test data directory. Dispose puts back any event dates a test changed and
 * clears those statics again. Tests read screen state through the Sprite and Text helpers, which
 * look objects up by path.
 */
using System;
using System.IO;
using FendaDex;
using FendaDex.Persistence;
using Match3;
using UnityEngine;
using UnityEngine.SceneManagement;
using Valroren;
using Valroren.SpecialEvents;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// In the shared Engine collection, xUnit runs these tests one at a time with the other game
    /// test classes, since they all drive the same static engine and PlayerPrefs.
    /// </summary>
    [Collection("Engine")]
    public class EventTests : GameTest
    {
        /// <summary>
        /// The id that persistence and the active event report once the cruise event is running.
        /// </summary>
        const string EventId = "cruise_event_1";

        /// <summary>
        /// These commands are valid only on the board seeded by StageFlowTests.SeedTheMatch3Board,
        /// because each flick names a piece by type and index plus a drag offset. The script ends
        /// back on the event map, as the test that runs it asserts.
        /// </summary>
        static readonly string[] WinEventStageOneOnItsSeededBoard = {
            "tap EventMap(Clone)/Stage1", "wait 2", "tap Popup/PlayButton", "wait 6",
            "flick Board/Red(Clone)[0] 100 0", "wait 5",
            "flick Board/Green(Clone)[1] 0 -100", "wait 5",
            "flick Board/Yellow(Clone)[1] 0 -100", "wait 5",
            "wait 60", "tap TapButton", "wait 8"
        };

        /// <summary>
        /// Stage2 is locked until stage one is won (see the marker asserts), so this script is only
        /// run after WinEventStageOneOnItsSeededBoard.
        /// </summary>
        static readonly string[] WinEventStageTwoOnItsSeededBoard = {
            "tap EventMap(Clone)/Stage2", "wait 2", "tap Popup/PlayButton", "wait 6",
            "flick Board/Blue(Clone)[0] 100 0", "wait 5",
            "flick Board/Yellow(Clone)[1] 0 -100", "wait 5",
            "flick Board/Green(Clone)[0] 0 -100", "wait 5",
            "flick Board/Blue(Clone)[1] 100 0", "wait 5",
            "flick Board/Yellow(Clone)[0] 100 0", "wait 5",
            "wait 60", "tap TapButton", "wait 8"
        };

        public EventTests()
        {
            // The base constructor has already run ForgetSingletons. That method skips generic
            // type definitions, so it misses the instance field of
            // TPSingleton<SpecialEventsManager>, and it only clears self-typed fields, so it
            // misses the dictionary cache; both are cleared here.
            ForgetTheEventStatics();
            // GameTest exports DataDir as GAME_DATA_DIR, so the game finds this file with
            // EventCruise listed under parallelEvents.
            File.WriteAllText(Path.Combine(DataDir, "RemoteConfig.json"), "{\"DLCRemoteConfig\": {\"parallelEvents\": [\"EventCruise\"]}}");
        }

        /// <summary>
        /// Holds the event's start and end date strings as first read. It is null when no test
        /// changed the dates.
        /// </summary>
        string[] shippedDates;

        public override void Dispose()
        {
            // EventConfig resolves through the SpecialEventsManager instance, which
            // ForgetTheEventStatics clears, so the dates are written back before the reset and the
            // clearing.
            if (shippedDates != null)
            {
                EventConfig.startDateUTC = shippedDates[0];
                EventConfig.endDateUTC = shippedDates[1];
            }
            base.Dispose();
            ForgetTheEventStatics();
        }

        void SetTheEventDates(DateTime start, DateTime end)
        {
            // Only the first call saves the dates, so a test that moves them twice still gets the
            // values it started with restored.
            if (shippedDates == null) shippedDates = new[] { EventConfig.startDateUTC, EventConfig.endDateUTC };
            // The dates are stored as strings in SpecialEventConfigBase.DATE_FORMAT_STRING, the
            // same form the fields hold.
            EventConfig.startDateUTC = start.ToString(SpecialEventConfigBase.DATE_FORMAT_STRING);
            EventConfig.endDateUTC = end.ToString(SpecialEventConfigBase.DATE_FORMAT_STRING);
        }

        static void ForgetTheEventStatics()
        {
            // Nulls the private static instance field so no manager from an earlier test carries
            // over into this one.
            typeof(TPSingleton<SpecialEventsManager>).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            // The cache is replaced with a new empty dictionary rather than null.
            typeof(ParallelProgressionPersistence).GetField("eventDataCache", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .SetValue(null, new System.Collections.Generic.Dictionary<string, ParallelProgressionEventData>());
        }

        /// <summary>
        /// Runs each command on the host in the order given; params lets callers pass either a
        /// prepared array or inline commands.
        /// </summary>
        static void Run(Player.Host host, params string[] commands)
        {
            foreach (var command in commands) host.Run(command);
        }

        /// <summary>
        /// Stands in for quitting and relaunching the game. The engine and all statics are cleared,
        /// but the data directory stays, so whatever the game saved is read back on the new start.
        /// </summary>
        static Player.Host Restart()
        {
            Engine.Reset();
            ForgetSingletons();
            ForgetTheEventStatics();
            var host = StartToTheMap();
            host.Run("wait 3");
            return host;
        }

        static Player.Host ToTheEventMap()
        {
            // Stage index 2 meets the event's minimum stage. Without it the event is inactive, as
            // TheEventIsOnOnlyInsideItsDatesAndFromItsMinimumStage shows.
            PlayerPrefs.SetInt("stageIndex", 2);
            var host = StartToTheMap();
            Run(host, "wait 3", "tap EventStartPopup(Clone)/Popup/OkButton", "wait 2");
            // After the start popup has been accepted, a restart brings up the map with the access
            // button in place of the popup, which is the entry used next.
            host = Restart();
            Run(host, "tap EventAccessHUDButton(Clone)", "wait 6", "tap InfoPopup(Clone)/Popup/OkButton", "wait 2");
            return host;
        }

        static string Sprite(string path)
        {
            // FindObject returns null for a missing path, so this throws instead of returning null
            // and fails the test.
            return Player.Host.FindObject(path).GetComponent<SpriteRenderer>().sprite.name;
        }

        static string Text(string path)
        {
            return Player.Host.FindObject(path).GetComponent<UnityEngine.UI.Text>().text;
        }

        static ParallelProgressionEvent EventConfig
        {
            // Only EventCruise is listed in the remote config, so the first parallel event manager
            // holds this event's config.
            get { return TPSingleton<SpecialEventsManager>.Instance.GetParallelEventManagers()[0].eventConfig; }
        }

        [Fact]
        public void AfterTheFirstStageTheMapShowsTheEventStartPopupOnceThenTheEventButtonWithItsTimer()
        {
            // Seeding before the map loads makes the first stage's board match
            // WinStageOneOnItsSeededBoard.
            StageFlowTests.SeedTheMatch3Board();
            var host = StartToTheMap();
            Run(host, "tap PlayButton", "wait 2", "tap Popup/PlayButton", "wait 6");
            Run(host, StageFlowTests.WinStageOneOnItsSeededBoard);
            FinishTheDialog(host);
            host.Run("wait 3");
            Assert.Equal("The cruise event has started!", Text("EventStartPopup(Clone)/Popup/Title"));
            Assert.Equal(EventId, ParallelProgressionPersistence.GetCurrentEventId());
            Run(host, "tap EventStartPopup(Clone)/Popup/OkButton", "wait 2");

            // The host Restart returns is not needed here, because FindObject is static and
            // searches the live scene.
            Restart();
            Assert.Null(Player.Host.FindObject("EventStartPopup(Clone)"));
            Assert.NotNull(Player.Host.FindObject("ParallelProgressionMap(Clone)/EventAccessHUDButton(Clone)"));
            // The expected text is built from the same remaining time and formatter the button
            // uses.
            Assert.Equal(TimerFormater.FormatTimer(EventConfig.GetRemainingTime(), "dynamicDelimiter"), Text("EventAccessHUDButton(Clone)/Timer"));
        }

        [Fact]
        public void TheEventButtonOpensTheEventMapWithItsMarkersAndHUDAndTheExitGoesBackToTheMap()
        {
            var host = ToTheEventMap();
            Assert.Equal("EventMapScene", SceneManager.GetActiveScene().name);
            Assert.True(ParallelProgressionPersistence.GetPlayerAccessedEvent());
            Assert.True(GameContextController.instance.IsContextActive(GameContext.EVENT_PARALLEL_PROGRESSION));
            Assert.Equal("StageActive", Sprite("EventMap(Clone)/Stage1"));
            Assert.Equal("StageLocked", Sprite("EventMap(Clone)/Stage2"));
            Assert.NotNull(Player.Host.FindObject("BottomTimer(Clone)/Timer"));
            host.Run("tap EventMap(Clone)/RewardChest");
            host.Run("wait 2");
            Assert.Equal("150", Text("RewardPopup(Clone)/Popup/Rewards/RewardCurrency(Clone)/Amount"));
            Run(host, "tap RewardPopup(Clone)/Popup/CloseButton", "wait 2", "tap ExitButton(Clone)", "wait 6");
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            Assert.True(GameContextController.instance.IsContextActive(GameContext.DEFAULT));
            // The main map still shows stage 2, the stageIndex that ToTheEventMap set, so the
            // event did not move the main progression.
            Assert.Equal("2", Text("PlayCanvas/PlayButton/Stage"));
        }

        [Fact]
        public void AnEventStageWonMovesTheEventAheadOnlyAndALossTakesALifeAndStartsTheEventOver()
        {
            StageFlowTests.SeedTheMatch3Board();
            var host = ToTheEventMap();
            // Console.Error is redirected only around the win, so exceptions that are just logged
            // and never thrown into the test still fail it. The original writer is put back right
            // after.
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(log);
            Run(host, WinEventStageOneOnItsSeededBoard);
            Console.SetError(error);
            Assert.DoesNotContain("Exception:", log.ToString());
            Assert.Equal("EventMapScene", SceneManager.GetActiveScene().name);
            Assert.Equal("StageDone", Sprite("EventMap(Clone)/Stage1"));
            Assert.Equal("StageActive", Sprite("EventMap(Clone)/Stage2"));
            // The event stage moves to 2, while the main stage index stays 2 and lives stay 5: an
            // event win moves only the event and costs no life.
            Assert.Equal(2, ParallelProgressionPersistence.GetCurrentStage());
            Assert.Equal(2, PlayerStatus.GetDefaultContextStageIndex());
            Assert.Equal(5, PlayerStatus.GetCurrentLives());

            Run(host, "tap EventMap(Clone)/Stage2", "wait 2", "tap Popup/PlayButton", "wait 6");
            // With one move left, the single flick uses the last move and the stage is lost.
            // Declining on the screen that follows goes back to the event map.
            Match3Controller.instance.MoveCounter = 1;
            Run(host, "flick Board/Blue(Clone)[0] 100 0", "wait 8", "tap DeclineButton", "wait 6");
            Assert.Equal("EventMapScene", SceneManager.GetActiveScene().name);
            // The loss takes one life (5 to 4) and resets the event to stage 1 with Stage1 active
            // again, while the main stage index stays 2.
            Assert.Equal(4, PlayerStatus.GetCurrentLives());
            Assert.Equal(1, ParallelProgressionPersistence.GetCurrentStage());
            Assert.Equal("StageActive", Sprite("EventMap(Clone)/Stage1"));
            Assert.Equal(2, PlayerStatus.GetDefaultContextStageIndex());
        }

        [Fact]
        public void ClearingTheEventGivesTheChestOnceThenTheEndPopupClosesTheEvent()
        {
            StageFlowTests.SeedTheMatch3Board();
            var host = ToTheEventMap();
            // The booster count is read before any wins so the chest's grant can be checked as +2
            // whatever the starting amount.
            int moreMoves = PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.MORE_MOVES);
            Run(host, WinEventStageOneOnItsSeededBoard);
            Run(host, WinEventStageTwoOnItsSeededBoard);
            Assert.Equal("You won the cruise chest!", Text("RewardPopup(Clone)/Popup/ClaimTitle"));
            Assert.Equal(moreMoves + 2, PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.MORE_MOVES));
            // The coin count is taken after the chest is granted, so a second grant after the
            // restart would show up as a change.
            int coins = PlayerStatus.GetCurrentSC();

            Run(host, "tap RewardPopup(Clone)/Popup/ClaimButton", "wait 8");
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            Assert.Equal("You cleared 2 of 2 stages", Text("EndOfEventPopup(Clone)/Popup/Levels"));
            Run(host, "tap EndOfEventPopup(Clone)/Popup/OkButton", "wait 2");
            // OK on the end popup removes the current-event key, and the event is recorded as
            // over.
            Assert.False(TPPlayerPrefs.HasKey("ParallelProgressionCurrentEvent"));
            Assert.True(ParallelProgressionPersistence.GetIsEventOver(EventId));

            // After a restart the finished event shows neither popup nor button, and the boosters
            // and coins are unchanged, so the chest was not paid twice.
            Restart();
            Assert.Null(Player.Host.FindObject("EventStartPopup(Clone)"));
            Assert.Null(Player.Host.FindObject("EventAccessHUDButton(Clone)"));
            Assert.Equal(moreMoves + 2, PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.MORE_MOVES));
            Assert.Equal(coins, PlayerStatus.GetCurrentSC());
        }

        [Fact]
        public void TheEventIsOnOnlyInsideItsDatesAndFromItsMinimumStage()
        {
            StartToTheMap();
            // No stage index has been set yet, so no event is active.
            Assert.Null(TPSingleton<SpecialEventsManager>.Instance.GetActiveEvent<ParallelProgressionEvent>());
            Assert.Null(Player.Host.FindObject("EventStartPopup(Clone)"));
            PlayerPrefs.SetInt("stageIndex", 2);
            // The manager is asked again without a restart, so the active check reads the stage
            // index on each call.
            Assert.Equal(EventId, TPSingleton<SpecialEventsManager>.Instance.GetActiveEvent<ParallelProgressionEvent>().id);
            // A start an hour ahead means the event has not begun; the second window ended a
            // minute ago. Both cases are inactive.
            SetTheEventDates(DateTime.UtcNow.AddHours(1), DateTime.UtcNow.AddDays(1));
            Assert.False(TPSingleton<SpecialEventsManager>.Instance.IsEventActive<ParallelProgressionEvent>(EventId));
            SetTheEventDates(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddMinutes(-1));
            Assert.False(TPSingleton<SpecialEventsManager>.Instance.IsEventActive<ParallelProgressionEvent>(EventId));
        }

        [Fact]
        public void WhenTheTimeIsUpTheEventMapSendsBackToTheMapWhereTheEndPopupTellsTheStagesCleared()
        {
            StageFlowTests.SeedTheMatch3Board();
            var host = ToTheEventMap();
            Run(host, WinEventStageOneOnItsSeededBoard);
            // The dates are moved into the past while the player is on the event map. The next tap
            // on a stage then sends the player to the main map.
            SetTheEventDates(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddMinutes(-1));
            Run(host, "wait 2", "tap EventMap(Clone)/Stage2", "wait 8");
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            Assert.Equal("You cleared 1 of 2 stages", Text("EndOfEventPopup(Clone)/Popup/Levels"));
            Run(host, "tap EndOfEventPopup(Clone)/Popup/OkButton", "wait 2");
            // Closing the end popup leaves the current event id empty and marks the event over but
            // not won, since only one of the two stages was cleared.
            Assert.Equal(string.Empty, ParallelProgressionPersistence.GetCurrentEventId());
            Assert.True(ParallelProgressionPersistence.GetIsEventOver(EventId));
            Assert.False(ParallelProgressionPersistence.GetPlayerWon(EventId));
        }
    }
}
