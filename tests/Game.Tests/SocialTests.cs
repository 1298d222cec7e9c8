/*
 * Xunit tests of the Facebook login, friend life requests and cloud saves, run in the shared
 * "Engine" collection. The game talks to local servers that keep their data under GAME_SERVER_DIR.
 * Each test instance points that variable at its own temporary folder, and Dispose clears the
 * variable and deletes the folder. ConnectFromSettings starts the map and taps the Facebook button
 * in settings. Reinstall switches to a second data folder that shares the same servers, so
 * cloud-save tests can sign in from a new install and resolve a conflict. BucketObjects lists what
 * the storage server holds under cloud-save.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FendaDex;
using Firebase.Auth;
using Match3;
using UnityEngine;
using Valroren.Social;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class SocialTests : GameTest
    {
        /// <summary>
        /// Ids of the two friends the tests expect; the assertions below find exactly these two in
        /// the cached friend list.
        /// </summary>
        const string FriendOne = "1000000000000002";
        const string FriendTwo = "1000000000000003";

        /// <summary>
        /// A new GUID-named folder for each test instance, so tests never share server state.
        /// </summary>
        readonly string serverDir = Path.Combine(Path.GetTempPath(), "valroren-tests", Guid.NewGuid().ToString("N"));

        public SocialTests()
        {
            Environment.SetEnvironmentVariable("GAME_SERVER_DIR", serverDir);
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("GAME_SERVER_DIR", null);
            base.Dispose();
            // Deleted after base.Dispose. An IOException is ignored so that a folder that cannot
            // be removed does not fail the test.
            try { Directory.Delete(serverDir, true); } catch (IOException) { }
        }

        static Player.Host ConnectFromSettings()
        {
            var host = StartToTheMap();
            host.Run("tap SettingsButton");
            host.Run("wait 1");
            host.Run("tap FacebookButton");
            host.Run("wait 2");
            return host;
        }

        static string[] BucketObjects(string dir)
        {
            var objects = Path.Combine(dir, "FirebaseStorage", "default-bucket", "objects", "cloud-save");
            // Returns an empty array while the objects folder does not exist, meaning nothing has
            // been uploaded yet.
            return Directory.Exists(objects) ? Directory.GetFiles(objects).Select(Path.GetFileName).ToArray() : new string[0];
        }

        // A second installation: another data folder, the same servers.
        static void Reinstall(string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            // The new data folder is set before the engine reset so the next start reads and
            // writes there.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
            Engine.Reset();
            // Calls GameTest's private static ForgetSingletons through reflection, so managers
            // from the first install are not reused.
            typeof(GameTest).GetMethod("ForgetSingletons", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }

        [Fact]
        public void ConnectingFromTheRewardButtonSignsInThroughTheAuthServerAndRewardsOnceAndLogoutIsKept()
        {
            var host = StartToTheMap();
            string anonymousUid = FirebaseAuth.DefaultInstance.CurrentUser.UserId;
            host.Run("tap FacebookConnectRewardButton");
            host.Run("wait 1");
            host.Run("tap ConnectButton");
            host.Run("wait 2");

            Assert.True(TPApp.Login.IsLoggedIntoSocial());
            Assert.Equal("Local Test User", TPApp.Login.LoggedUser.Name);
            var gameUser = FirebaseAuth.DefaultInstance.CurrentUser;
            Assert.False(gameUser.IsAnonymous);
            // Linking Facebook keeps the anonymous user's uid, making that user non-anonymous
            // rather than creating a new one.
            Assert.Equal(anonymousUid, gameUser.UserId);
            Assert.Equal(100, PlayerStatus.GetCurrentSC());
            Assert.NotNull(Player.Host.FindObject("FacebookConnectRewardFeedbackPopup(Clone)"));
            Assert.Null(Player.Host.FindObject("FacebookConnectRewardButton"));

            host.Run("tap OkButton");
            host.Run("wait 1");
            host.Run("tap SettingsButton");
            host.Run("wait 1");
            // Tapping the Facebook button while connected logs out and returns to an anonymous
            // user.
            host.Run("tap FacebookButton");
            host.Run("wait 2");
            Assert.False(TPApp.Login.IsLoggedIntoSocial());
            Assert.True(FirebaseAuth.DefaultInstance.CurrentUser.IsAnonymous);

            // After a restart the logout is kept, the connect reward is not offered again and the
            // 100 coins remain.
            Engine.Reset();
            host = StartToTheMap();
            Assert.False(TPApp.Login.IsLoggedIntoSocial());
            Assert.False(FacebookManager.instance.IsRewardedConnectionAvailable());
            Assert.Null(Player.Host.FindObject("FacebookConnectRewardButton"));
            Assert.Equal(100, PlayerStatus.GetCurrentSC());
        }

        [Fact]
        public void AskingFriendsForLivesAndAcceptingALifeFromTheInboxFillsTheWallet()
        {
            // Four saved lives, one short of the five checked after accepting a life, written
            // before the start so it is loaded with the wallet.
            FendaDex.Persistence.TPObjectSerializer.Instance.SerializeAndSave("_TPCreditManager", new System.Collections.Generic.Dictionary<string, double> { { "playerLives", 4 } });
            PlayerPrefs.SetInt("FixtureVersion", 14);
            var host = ConnectFromSettings();
            host.Run("tap Popup/CloseButton");
            host.Run("wait 1");

            host.Run("tap LivesButton");
            host.Run("wait 1");
            host.Run("tap AskLivesButton");
            host.Run("wait 2");
            // Both fixture friends are listed to be asked.
            Assert.Equal(2, Player.Host.FindObject("Popup/Friends").transform.childCount);
            host.Run("tap Popup/AskLivesButton");
            host.Run("wait 2");
            Assert.Null(Player.Host.FindObject("FacebookAskLivesPopup(Clone)"));
            // Asked friends are stored as a timestamp, "=", and the comma-joined ids.
            Assert.EndsWith("=" + FriendOne + "," + FriendTwo, PlayerStatus.GetFacebookAskedForLivesFriends());

            Assert.Equal("1", Player.Host.FindObject("FacebookInboxButton/Counter/Count").GetComponent<UnityEngine.UI.Text>().text);
            host.Run("tap FacebookInboxButton");
            host.Run("wait 2");
            host.Run("tap RequestButton");
            host.Run("wait 2");
            // Accepting the single inbox request adds a life, removes its row and empties the
            // cached SEND requests.
            Assert.Equal(5, PlayerStatus.GetCurrentLives());
            Assert.Null(Player.Host.FindObject("FacebookLivesRequest(Clone)"));
            Assert.Empty(TPApp.Social.CachedRequests[FendaDex.Social.TPSocialRequest.RequestType.SEND]);
        }

        [Fact]
        public void AFriendIsAskedForLivesOnceADay()
        {
            ConnectFromSettings();
            var lives = FacebookManager.instance.fbLivesController;
            // Asking only the first friend leaves only the second one available, while the cached
            // friend list stays at two.
            lives.AskFriendsForLives(TPApp.Social.CachedFriends.Where(f => f.Id == FriendOne).ToList());
            Assert.Equal(new[] { FriendTwo }, lives.GetAskForLivesAvailableFriends().Select(f => f.Id));
            Assert.Equal(2, TPApp.Social.CachedFriends.Count);

            // An ask dated a day back no longer blocks that friend once the cached list is
            // reloaded.
            PlayerStatus.SetFacebookAskedForLivesFriends(DateTime.Now.AddDays(-1) + "=" + FriendOne);
            lives.ReloadFriendsCachedList();
            Assert.Equal(new[] { FriendOne, FriendTwo }, lives.GetAskForLivesAvailableFriends().Select(f => f.Id));
        }

        [Fact]
        public void AcceptingALifeWithFullLivesShowsTheOverflowBannerAndKeepsTheRequest()
        {
            // Lives start full here, so accepting a life shows the overflow banner, adds nothing
            // and keeps the request in the inbox.
            var host = ConnectFromSettings();
            host.Run("tap Popup/CloseButton");
            host.Run("wait 1");
            host.Run("tap FacebookInboxButton");
            host.Run("wait 2");
            host.Run("tap RequestButton");
            host.Run("wait 2");
            Assert.NotNull(Player.Host.FindObject("FacebookLivesOverflowBanner(Clone)"));
            Assert.Equal(5, PlayerStatus.GetCurrentLives());
            Assert.NotNull(Player.Host.FindObject("FacebookLivesRequest(Clone)"));
        }

        [Fact]
        public void AnotherInstallSigningInRestoresTheRemoteSaveThroughTheConflictView()
        {
            var host = ConnectFromSettings();
            string gameUid = FirebaseAuth.DefaultInstance.CurrentUser.UserId;
            PlayerStatus.IncrementSC(250, "test");
            // After 301 seconds of game time the bucket holds one object, named by the game user's
            // uid.
            host.Run("wait 301");
            Assert.Equal(new[] { gameUid }, BucketObjects(serverDir));

            // The new install starts with an empty wallet, so signing in meets a conflict with the
            // remote save.
            Reinstall(DataDir + "b");
            host = ConnectFromSettings();
            Assert.NotNull(Player.Host.FindObject("DefaultCloudSaveConflictView(Clone)/ConflictPopup"));
            Assert.Equal(0, PlayerStatus.GetCurrentSC());
            host.Run("tap RestoreRemoteButton");
            host.Run("wait 1");
            host.Run("tap ConfirmButton");
            host.Run("wait 2");

            Assert.True(TPApp.Login.IsLoggedIntoSocial());
            Assert.Equal(gameUid, FirebaseAuth.DefaultInstance.CurrentUser.UserId);
            // Restoring the remote save shows 250 coins in the top bar and writes them to the new
            // install's TPObjectSerializer.json.
            Assert.Equal("250", Player.Host.FindObject("TopBar(Clone)/ShopButton/Count").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Contains("\"playerSC\": 250", File.ReadAllText(Path.Combine(DataDir + "b", "TPObjectSerializer.json")));
            Assert.Null(Player.Host.FindObject("DefaultCloudSaveConflictView(Clone)"));
        }

        [Fact]
        public void KeepingTheLocalSaveInTheConflictUploadsItOverTheRemoteOne()
        {
            var host = ConnectFromSettings();
            host.Run("wait 301");
            // The single metadata file for the first install's upload, read again after the
            // conflict to see whether it was overwritten.
            var metadata = Directory.GetFiles(Path.Combine(serverDir, "FirebaseStorage", "default-bucket", "metadata", "cloud-save")).Single();
            string firstSave = File.ReadAllText(metadata);

            Reinstall(DataDir + "b");
            host = ConnectFromSettings();
            // Coins are added on the new install before keeping local, so the kept save differs
            // from the remote one.
            PlayerStatus.IncrementSC(30, "test");
            host.Run("tap KeepLocalButton");
            host.Run("wait 1");
            host.Run("tap ConfirmButton");
            host.Run("wait 2");

            Assert.True(TPApp.Login.IsLoggedIntoSocial());
            Assert.Equal(30, PlayerStatus.GetCurrentSC());
            string uploaded = File.ReadAllText(metadata);
            Assert.NotEqual(firstSave, uploaded);
            // The upload carries the new install's current save id.
            Assert.Contains(FendaDex.Persistence.TPPlayerPrefs.Get<string>("tp_currentSaveId"), uploaded);
        }

        [Fact]
        public void TheInstallationSignsInAnonymouslyOnceAndNothingIsUploadedWhenSignedOut()
        {
            var host = StartToTheMap();
            var user = FirebaseAuth.DefaultInstance.CurrentUser;
            Assert.True(user.IsAnonymous);

            Engine.Reset();
            // A restart keeps the same anonymous uid instead of signing in again.
            host = StartToTheMap();
            Assert.Equal(user.UserId, FirebaseAuth.DefaultInstance.CurrentUser.UserId);

            // After a Firebase logout, 301 seconds pass with no upload reaching the bucket.
            TPApp.Login.Logout(null, Providers.Firebase);
            host.Run("wait 301");
            Assert.Empty(BucketObjects(serverDir));
        }
    }
}
