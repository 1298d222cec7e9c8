/*
 * Tests chapter DLC download, both at game start and from the map, against a DLC server whose
 * reachability is switched by rewriting DLCServer.json in the data directory. The server's request
 * lines are read from Console.Error. The constructor redirects that stream into a StringWriter,
 * Dispose restores it, and ServerLog extracts the requests. Restart resets the engine and
 * singletons so that a second StartTheGame runs against what the first one saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FendaDex.DLC;
using FendaDex.Persistence;
using UnityEngine;
using UnityEngine.SceneManagement;
using Valroren.CityBuilding;
using Valroren.CityBuilding.ScreenFlow;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class DownloadTests : GameTest
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the error writer that
        /// was in place before the redirect.
        /// </summary>
        readonly TextWriter console = Console.Error;
        readonly StringWriter log = new StringWriter();

        public DownloadTests()
        {
            Console.SetError(log);
        }

        IEnumerable<string> ServerLog
        {
            // Keeps only lines starting with "[DLCServer] " and strips that prefix and any
            // trailing carriage return. Assertions can then compare bare request lines such as
            // "GET /dlc/...".
            get { return log.ToString().Split('\n').Where(l => l.StartsWith("[DLCServer] ")).Select(l => l.Substring("[DLCServer] ".Length).TrimEnd('\r')); }
        }

        public override void Dispose()
        {
            Console.SetError(console);
            base.Dispose();
        }

        void ServerReachable(bool reachable)
        {
            // Writes {"reachable": true} or {"reachable": false}. The retry tests show that later
            // requests follow the new value.
            File.WriteAllText(Path.Combine(DataDir, "DLCServer.json"), "{\"reachable\": " + (reachable ? "true" : "false") + "}");
        }

        static Player.Host StartTheGame()
        {
            var host = new Player.Host(new StringWriter());
            SceneManager.LoadScene(0);
            host.Run("wait 15");
            return host;
        }

        static void Restart()
        {
            Engine.Reset();
            ForgetSingletons();
        }

        [Fact]
        public void TheStartDownloadsTheRequiredChapterBeforeTheMap()
        {
            ChapterTwoAlreadyDownloaded();
            StartTheGame();
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            Assert.NotNull(Player.Host.FindObject("Map/boat/boat_wreck(Clone)"));
            Assert.Contains("GET /dlc/v1/bundles/google/StoryChapter2", ServerLog);
        }

        [Fact]
        public void APackageAlreadyOnDiskIsNotFetchedAgain()
        {
            ChapterTwoAlreadyDownloaded();
            StartTheGame();
            Restart();
            // Clearing the log leaves only the second start's requests to check. That start asks
            // for the download info but not for the bundle again.
            log.GetStringBuilder().Clear();
            StartTheGame();
            Assert.NotNull(Player.Host.FindObject("Map/boat/boat_wreck(Clone)"));
            Assert.Contains("GET /dlc/v1/dlcs/StoryChapter2/download?store=google&scale-suffix=default", ServerLog);
            Assert.DoesNotContain("GET /dlc/v1/bundles/google/StoryChapter2", ServerLog);
        }

        [Fact]
        public void TheMetadataIsPersistedAndReadBackWhenTheServerIsDown()
        {
            ChapterTwoAlreadyDownloaded();
            StartTheGame();
            // The chapter metadata is written to google/StoryChapter2.json. The offline start
            // later reads it back through FetchFromCache without showing the error popup.
            Assert.True(File.Exists(Path.Combine(DataDir, "google", "StoryChapter2.json")));
            Restart();
            ServerReachable(false);
            StartTheGame();
            Assert.Null(Player.Host.FindObject("DLCConnectionErrorPopup(Clone)"));
            Assert.NotNull(Player.Host.FindObject("Map/boat/boat_wreck(Clone)"));
            Assert.Equal("StoryChapter2", TPDLCMetadata.FetchFromCache("StoryChapter2", "").DlcName);
        }

        [Fact]
        public void WithTheServerDownTheStartShowsTheConnectionErrorAndRetryGoesOnWhenItAnswers()
        {
            ChapterTwoAlreadyDownloaded();
            ServerReachable(false);
            var host = StartTheGame();
            // With the server down, the game stays in GameInitialization behind the error popup. A
            // retry while the server is still down brings the popup back.
            Assert.Equal("GameInitialization", SceneManager.GetActiveScene().name);
            Assert.NotNull(Player.Host.FindObject("DLCConnectionErrorPopup(Clone)"));
            host.Run("tap RetryButton");
            host.Run("wait 5");
            Assert.NotNull(Player.Host.FindObject("DLCConnectionErrorPopup(Clone)"));
            ServerReachable(true);
            host.Run("tap RetryButton");
            host.Run("wait 10");
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            Assert.NotNull(Player.Host.FindObject("Map/boat/boat_wreck(Clone)"));
        }

        [Fact]
        public void TheBackKeyOnTheConnectionErrorQuits()
        {
            ChapterTwoAlreadyDownloaded();
            ServerReachable(false);
            var host = StartTheGame();
            host.Run("key escape");
            Assert.True(Engine.QuitRequested);
        }

        static void AssertTheMapReloadedWithChapterTwo(GameObject oldMap)
        {
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            // Uses == rather than Assert.Null because Unity's overloaded equality treats a
            // destroyed GameObject as null. The check therefore shows that the old map was
            // destroyed and replaced.
            Assert.True(oldMap == null);
            Assert.NotNull(Player.Host.FindObject("Map"));
            // Both chapters are loaded, in this order, and the last downloaded chapter is recorded
            // as 1.
            Assert.Equal(new[] { "StoryChapter1", "StoryChapter2" }, StoryDLCManager.Instance.LoadedDLCs.Select(p => p.GetPackageName()));
            Assert.Equal(1, TPPlayerPrefs.Get("LAST_DOWNLOADED_CHAPTER", 0));
        }

        [Fact]
        public void TheNextChapterDownloadsFromTheMapAndTheMapReloadsWithIt()
        {
            var host = StartToTheMap();
            var map = Player.Host.FindObject("Map");
            // Starting the fake home flow begins the next chapter download, and its popup shows
            // within half a second.
            MapScreenFlowController.Instance.FakeHomeScreenFlow.StartFakeHome();
            host.Run("wait 0.5");
            Assert.NotNull(Player.Host.FindObject("FakeHomeScreenPopup(Clone)"));
            host.Run("wait 10");
            AssertTheMapReloadedWithChapterTwo(map);
            Restart();
            StartTheGame();
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            Assert.Equal(2, StoryDLCManager.Instance.LoadedDLCs.Count);
        }

        [Fact]
        public void AFailedChapterDownloadShowsTheTabletErrorAndRetryDownloadsIt()
        {
            var host = StartToTheMap();
            var map = Player.Host.FindObject("Map");
            ServerReachable(false);
            MapScreenFlowController.Instance.FakeHomeScreenFlow.StartFakeHome();
            host.Run("wait 3");
            Assert.NotNull(Player.Host.FindObject("DLCTabletConnectionErrorPopup(Clone)"));
            // The failed download leaves LAST_DOWNLOADED_CHAPTER at 0 until the retry succeeds.
            Assert.Equal(0, TPPlayerPrefs.Get("LAST_DOWNLOADED_CHAPTER", 0));
            ServerReachable(true);
            host.Run("tap RetryButton");
            host.Run("wait 10");
            AssertTheMapReloadedWithChapterTwo(map);
        }
    }
}
