/*
 * Drives the game through scripted input commands and checks what the end of a stage does to the
 * scene, the popups and the saved player status. Each test reaches the map through Play, which
 * runs its commands on the returned host in order, and then plays or gives up stage one.
 * GiveUpStageOne and OutOfMoves are shared starting points that later tests continue from.
 * WinStageOneOnItsSeededBoard only wins after SeedTheMatch3Board has been called, because its
 * flicks name pieces by their position on one particular board.
 */
using System.IO;
using Match3;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class StageFlowTests : GameTest
    {
        /// <summary>
        /// Starts the game to the map through the shared base helper, then runs every command in
        /// order; a call with no commands just reaches the map.
        /// </summary>
        static Player.Host Play(params string[] commands)
        {
            var host = StartToTheMap();
            foreach (var command in commands) host.Run(command);
            return host;
        }

        /// <summary>
        /// Piece paths name the Nth active clone of a colour, so these flicks hit the right pieces
        /// only on the board that SeedTheMatch3Board produces. The long waits let cascades and the
        /// win screen finish before TapButton is tapped.
        /// </summary>
        internal static readonly string[] WinStageOneOnItsSeededBoard = {
            "tap OkButton",
            "wait 1",
            "flick Board/Red(Clone)[11] 100 0",
            "wait 5",
            "flick Board/Blue(Clone)[1] 100 0",
            "wait 5",
            "flick Board/Red(Clone)[5] 100 0",
            "wait 5",
            "flick Board/Yellow(Clone)[6] 0 -100",
            "wait 5",
            "flick Board/Blue(Clone)[11] 100 0",
            "wait 5",
            "flick Board/Blue(Clone)[10] 100 0",
            "wait 5",
            "flick Board/Red(Clone)[10] 100 0",
            "wait 5",
            "flick Board/Red(Clone)[4] 100 0",
            "wait 5",
            "wait 60",
            "tap TapButton",
            "wait 6"
        };

        internal static void SeedTheMatch3Board()
        {
            // Seeds Unity's random generator with 1 each time a scene named Match3 loads, so every
            // test that calls this sees the same board.
            SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "Match3") UnityEngine.Random.InitState(1); };
        }

        [Fact]
        public void WinningTheFirstStageGoesBackToTheMapOnTheNextStageWithTheRewards()
        {
            // Must come before Play, because the Match3 scene loads during these commands.
            SeedTheMatch3Board();
            var host = Play(
            "tap PlayButton",
            "wait 2",
            "tap Popup/PlayButton",
            "wait 6");
            foreach (var command in WinStageOneOnItsSeededBoard) host.Run(command);
            // The back key on the map must open the quit popup, which shows the test really ended
            // on the map and not inside a stage.
            host.Run("key escape");
            host.Run("wait 2");
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            Assert.NotNull(Player.Host.FindObject("QuitGamePopup(Clone)"));
            // After the win the map shows stage 2, lives stay at 5, and the rewards are 20 coins
            // and one shell.
            Assert.Equal("2", Player.Host.FindObject("Stage").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(5, PlayerStatus.GetCurrentLives());
            Assert.Equal(20, PlayerStatus.GetCurrentSC());
            Assert.Equal(1, PlayerStatus.GetCurrentShells());
        }

        static Player.Host GiveUpStageOne()
        {
            // Enters stage one, taps OkButton, opens the give-up popup with the back key and
            // confirms, which leaves the host on the game over screen.
            return Play("tap PlayButton", "wait 2", "tap Popup/PlayButton", "wait 6", "tap OkButton", "wait 1", "key escape", "wait 2", "tap GiveUpButton", "wait 5");
        }

        [Fact]
        public void GivingUpCountsAsALossTakesOneLifeOnceAndEndsOnTheMap()
        {
            var host = GiveUpStageOne();
            Assert.NotNull(Player.Host.FindObject("GameOverPopup(Clone)"));
            // Giving up must raise the count of tries on this stage to 1, the same as a loss.
            Assert.Equal(1, PlayerStatus.GetNumberOfTimesOnActualLevel());
            host.Run("tap Popup/CloseButton");
            host.Run("wait 6");
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            // One life is spent, so 5 becomes 4, and the map still shows stage 1.
            Assert.Equal(4, PlayerStatus.GetCurrentLives());
            Assert.Equal("1", Player.Host.FindObject("Stage").GetComponent<UnityEngine.UI.Text>().text);
            // Restarting the engine and returning to the map checks two things: the life was taken
            // only once, and the count of 4 was saved.
            Engine.Reset();
            Play();
            Assert.Equal(4, PlayerStatus.GetCurrentLives());
        }
    
        [Fact]
        public void AfterRetryTheBackKeyOpensTheGiveUpPopupAsOnAFirstTry()
        {
            var host = GiveUpStageOne();
            // Retry reloads the stage, so the same OkButton and back-key steps as on the first try
            // must open the give-up popup again.
            foreach (var command in new[] { "tap RetryButton", "wait 8", "tap OkButton", "wait 1", "key escape", "wait 2" }) host.Run(command);
            Assert.NotNull(Player.Host.FindObject("GiveUpPopup(Clone)"));
        }

        [Fact]
        public void TheFourthLossOnAStageSuggestsABoosterInsteadOfTheGameOverPopup()
        {
            // Presets three earlier tries, so this give-up is the fourth: 3 + 1 = 4.
            UnityEngine.PlayerPrefs.SetInt(PlayerStatus.NUMBER_OF_TIMES_ON_LEVEL_KEY, 3);
            UnlockTheBoosters();
            GiveUpStageOne();
            Assert.Equal(4, PlayerStatus.GetNumberOfTimesOnActualLevel());
            Assert.NotNull(Player.Host.FindObject("SuggestionBoosterPopup(Clone)"));
            Assert.Null(Player.Host.FindObject("GameOverPopup(Clone)"));
            // The concierge must start its thinking animation, the one that goes with the
            // suggestion.
            Assert.Equal("thinking", Mood());
        }

        /// <summary>
        /// Returns the name of the concierge's starting Spine animation, which the tests use to
        /// check which expression a popup shows.
        /// </summary>
        static string Mood()
        {
            return Player.Host.FindObject("Concierge(Clone)").GetComponent<Spine.Unity.SkeletonGraphic>().startingAnimation;
        }

        static Player.Host OutOfMoves()
        {
            // Builds its own host that writes to a throwaway StringWriter, and loads Match3
            // directly without going through the map.
            var host = new Player.Host(new StringWriter());
            SceneManager.LoadScene("Match3");
            host.Run("wait 1");
            // 200 coins pays for the extra moves bought later, and a counter of 1 makes the next
            // move the last.
            PlayerStatus.SetCurrentSC(200, "test");
            Match3Controller.instance.MoveCounter = 1;
            host.Run("flick Board/Red(Clone) 0 -100");
            host.Run("wait 2");
            host.Run("flick Board/Yellow(Clone) 100 0");
            host.Run("wait 8");
            // With no moves left, the out-of-moves popup and its matching concierge animation must
            // show; callers then choose an answer.
            Assert.NotNull(Player.Host.FindObject("OutOfMovesPopUp(Clone)"));
            Assert.Equal("nomoremoves_animation", Mood());
            return host;
        }

        [Fact]
        public void BuyingExtraMovesWhenOutOfMovesAddsMovesForCoinsAndPlayGoesOn()
        {
            var host = OutOfMoves();
            host.Run("tap BuyButton");
            host.Run("wait 3");
            // Buying sets the counter to 5, shows it on the Moves label, and costs 90 coins: 200 -
            // 90 = 110.
            Assert.Equal(5, Match3Controller.instance.MoveCounter);
            Assert.Equal("5", Player.Host.FindObject("Moves").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(110, PlayerStatus.GetCurrentSC());
            Assert.False(Match3Controller.instance.gameOver);
        }

        [Fact]
        public void DecliningExtraMovesLosesTheStageAndTakesOneLife()
        {
            var host = OutOfMoves();
            host.Run("tap DeclineButton");
            host.Run("wait 6");
            // Declining ends the stage as a loss. One life goes, 5 to 4, and the game over popup
            // replaces the out-of-moves one.
            Assert.Equal(4, PlayerStatus.GetCurrentLives());
            Assert.True(Match3Controller.instance.gameOver);
            Assert.Null(Player.Host.FindObject("OutOfMovesPopUp(Clone)"));
            Assert.NotNull(Player.Host.FindObject("GameOverPopup(Clone)"));
            Assert.Equal("sad_animation", Mood());
        }
}
}
