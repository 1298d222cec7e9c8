/*
 * Drives the match-3 booster flows through Player.Host text commands, then checks both the UI and
 * the coin and stock counts in PlayerStatus. Two tests cover boosters bought before a stage in the
 * pre-game popup. The other two cover the in-game Popsicle booster. For those, the shared
 * OpenStage helper loads the Match3 scene directly and makes one purchase attempt with a chosen
 * coin balance.
 */
using System.IO;
using Match3;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Putting the class in the "Engine" xUnit collection stops it running in parallel with the
    /// other classes in that collection. This matters because all of them drive shared static
    /// engine and singleton state such as Match3Controller.instance and PlayerStatus.
    /// </summary>
    [Collection("Engine")]
    public class BoosterTests : GameTest
    {
        [Fact]
        public void PreGameBoostersBoughtInThePreGamePopupAreAppliedOnTheBoardAndTakenFromTheStock()
        {
            UnlockTheBoosters();
            var host = StartToTheMap();
            // The balance starts at 500. The final check of 360 means the two pre-game boosters
            // cost 140 together.
            PlayerStatus.SetCurrentSC(500, "test");
            host.Run("tap PlayButton");
            host.Run("wait 2");
            Assert.Equal("green fruits", Player.Host.FindObject("Goals/PreGameGoal(Clone)/Piece").GetComponent<UnityEngine.UI.Text>().text);
            host.Run("tap Popup/Boosters/MoreMoves");
            host.Run("wait 2");
            host.Run("tap BuyButton");
            host.Run("wait 2");
            host.Run("tap Popup/Boosters/DoubleArea");
            host.Run("wait 2");
            host.Run("tap BuyButton");
            host.Run("wait 2");
            Assert.True(IsOn("Popup/Boosters/MoreMoves"));
            Assert.True(IsOn("Popup/Boosters/DoubleArea"));
            host.Run("tap Popup/PlayButton");
            host.Run("wait 6");
            Assert.Equal(25, Match3Controller.instance.MoveCounter);
            var pieces = Match3Controller.instance.pieceConfig.knownPieces;
            int areas = 0;
            // Counts board cells that hold a piece whose destroy method is Area. Negative ids are
            // excluded before knownPieces is indexed. Exactly two are expected once DoubleArea has
            // been applied.
            for (int x = 0; x < LogicalBoard.cols; x++)
                for (int y = 0; y < LogicalBoard.rows; y++)
                {
                    int id = LogicalBoard.Instance.GetPieceIdAtPosition(x, y);
                    if (id >= 0 && pieces[id].destroyMethod == DestroyMethod.Area) areas++;
                }
            Assert.Equal(2, areas);
            Assert.Equal(360, PlayerStatus.GetCurrentSC());
            Assert.Equal(2, PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.MORE_MOVES));
            Assert.Equal(2, PlayerStatus.GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters.DOUBLE_AREA));
        }

        /// <summary>
        /// Returns the Toggle state of the object at path. A booster's toggle is on while that
        /// booster is selected for the stage.
        /// </summary>
        static bool IsOn(string path)
        {
            return Player.Host.FindObject(path).GetComponent<UnityEngine.UI.Toggle>().isOn;
        }

        [Fact]
        public void AtABoostersUnlockStageThePreGameTutorialShowsOnceWithOnlyThatBoosterUsable()
        {
            // Starts the player at stage index 10, which the popup later shows as level "10". At
            // this stage the DoubleArea tutorial appears instead of the DoubleLine one.
            UnityEngine.PlayerPrefs.SetInt("stageIndex", 10);
            UnlockTheBoosters();
            var host = StartToTheMap();
            host.Run("tap PlayButton");
            host.Run("wait 2");
            Assert.NotNull(Player.Host.FindObject("PreGameBoosterTutorial(Clone)/DoubleAreaText"));
            Assert.Null(Player.Host.FindObject("PreGameBoosterTutorial(Clone)/DoubleLineText"));
            // While the tutorial is showing, other boosters can't be picked: tapping MoreMoves
            // leaves its toggle off.
            host.Run("tap Popup/Boosters/MoreMoves");
            Assert.False(IsOn("Popup/Boosters/MoreMoves"));
            host.Run("tap Popup/Boosters/DoubleArea");
            host.Run("wait 2");
            Assert.Null(Player.Host.FindObject("PreGameBoosterTutorial(Clone)"));
            // Choosing DoubleArea closes the tutorial. With too little to buy it, the not-enough
            // popup opens instead.
            Assert.NotNull(Player.Host.FindObject("NotEnoughBoosterPopUp(Clone)"));
            host.Run("tap NotEnoughBoosterPopUp(Clone)/Popup/CloseButton");
            host.Run("wait 1");
            host.Run("tap PreGamePopup(Clone)/Popup/CloseButton");
            host.Run("wait 2");
            host.Run("tap PlayButton");
            host.Run("wait 2");
            Assert.Equal("10", Player.Host.FindObject("PreGamePopup(Clone)/Popup/Level").GetComponent<UnityEngine.UI.Text>().text);
            // Reopening the same stage does not show the tutorial again. MoreMoves is no longer
            // blocked, so tapping it reaches the not-enough popup.
            Assert.Null(Player.Host.FindObject("PreGameBoosterTutorial(Clone)"));
            host.Run("tap Popup/Boosters/MoreMoves");
            Assert.NotNull(Player.Host.FindObject("NotEnoughBoosterPopUp(Clone)"));
        }

        /// <summary>
        /// Loads the Match3 scene directly and dismisses its first OK dialog. It then sets the coin
        /// balance and taps Popsicle followed by BuyButton, so the caller sees the result of
        /// exactly one purchase attempt.
        /// </summary>
        static Player.Host OpenStage(int coins)
        {
            UnlockTheBoosters();
            var host = new Player.Host(new StringWriter());
            SceneManager.LoadScene("Match3");
            host.Run("wait 1");
            host.Run("tap OkButton");
            host.Run("wait 1");
            PlayerStatus.SetCurrentSC(coins, "test");
            host.Run("tap Boosters/Popsicle");
            host.Run("wait 2");
            host.Run("tap BuyButton");
            host.Run("wait 2");
            return host;
        }

        [Fact]
        public void AnInGameBoosterBoughtWithCoinsDestroysTheTappedPieceAndTheStockGoesDown()
        {
            var host = OpenStage(500);
            // 500 - 80 = 420, so one Popsicle purchase costs 80 coins and leaves 3 in stock.
            Assert.Equal(420, PlayerStatus.GetCurrentSC());
            Assert.Equal(3, PlayerStatus.GetInGameBoosterAmount(BoosterInfo.InGameBoosters.POPSICLE));
            // Selecting the booster and tapping a piece uses one charge. The stock goes from 3 to
            // 2 and the selection resets to NONE.
            host.Run("tap Boosters/Popsicle");
            host.Run("wait 1");
            host.Run("tap Board/Green(Clone)");
            host.Run("wait 4");
            Assert.Equal(2, PlayerStatus.GetInGameBoosterAmount(BoosterInfo.InGameBoosters.POPSICLE));
            Assert.Equal(1, GoalsManager.instance.GetNumberOfCollectedPieces(3));
            Assert.Equal(20, Match3Controller.instance.MoveCounter);
            Assert.Equal(BoosterInfo.InGameBoosters.NONE, BoosterController.Instance.GetSelectedInGameBooster());
        }

        [Fact]
        public void WithTooFewCoinsTheBoosterIsNotBoughtAndTheShopOpens()
        {
            // 10 coins are below the 80 the purchase needs. The balance and stock stay unchanged,
            // the shop opens and the toggle stays off.
            OpenStage(10);
            Assert.Equal(10, PlayerStatus.GetCurrentSC());
            Assert.Equal(0, PlayerStatus.GetInGameBoosterAmount(BoosterInfo.InGameBoosters.POPSICLE));
            Assert.NotNull(Player.Host.FindObject("ShopPopup(Clone)"));
            Assert.False(Player.Host.FindObject("Boosters/Popsicle").GetComponent<UnityEngine.UI.Toggle>().isOn);
        }
    }
}
