/*
 * Plays into a stage with the popsicle tutorial and checks each guided step: the popup, the
 * spotlight text, selecting the booster and using it. Board pieces are tapped through the host's
 * path syntax, which PathOfPiece builds from board coordinates.
 */
using System.Linq;
using Match3;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class TutorialTests : GameTest
    {
        // The host's path of a board piece: its name, and its index among the active pieces of that name.
        static string PathOfPiece(int x, int y)
        {
            var piece = VisualBoard.Instance.GetVisualPiece(x, y).gameObject;
            var board = Player.Host.FindObject("Board").transform;
            // Walks the Board's direct children in order and keeps the active ones with the same
            // name; IndexOf gives -1 if the piece is not among them.
            int n = board.Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeInHierarchy && g.name == piece.name).ToList().IndexOf(piece);
            return "Board/" + piece.name + "[" + n + "]";
        }

        [Fact]
        public void TheStagesTutorialPopupAndItsSpotlightLeaveOnlyTheBoosterAndTheLitPieceUsable()
        {
            // Starts on saved stage index 7, which this test expects to carry the popsicle
            // tutorial.
            PlayerPrefs.SetInt("stageIndex", 7);
            var host = StartToTheMap();
            host.Run("tap PlayButton");
            host.Run("wait 2");
            host.Run("tap Popup/PlayButton");
            host.Run("wait 6");
            // Grants one popsicle so the tutorial's booster can be used.
            PlayerStatus.UpdateInGameBooster(BoosterInfo.InGameBoosters.POPSICLE, 1, "test");
            Assert.NotNull(Player.Host.FindObject("tutorial_popup_popsicle"));
            Assert.NotNull(Player.Host.FindObject("Boosters/Popsicle/CircleMask"));
            host.Run("tap OkButton");
            host.Run("wait 1");
            Assert.NotNull(Player.Host.FindObject("Spotlight/TutorialBox/PopsicleText0"));

            // Taps the line and then the booster itself. Afterwards the popsicle must be selected
            // and the spotlight must show its second text.
            host.Run("tap Boosters/PopsicleLine");
            host.Run("tap Boosters/Popsicle");
            host.Run("wait 1");
            Assert.Equal(BoosterInfo.InGameBoosters.POPSICLE, BoosterController.Instance.GetSelectedInGameBooster());
            Assert.NotNull(Player.Host.FindObject("Spotlight/TutorialBox/PopsicleText1"));

            // The first tap at (4, 4) must not spend the booster. Only the tap at (5, 4) does,
            // taking it from 1 to 0, after which the spotlight is gone and no not-enough-boosters
            // popup appears.
            host.Run("tap " + PathOfPiece(4, 4));
            host.Run("wait 1");
            Assert.Equal(1, PlayerStatus.GetInGameBoosterAmount(BoosterInfo.InGameBoosters.POPSICLE));
            host.Run("tap " + PathOfPiece(5, 4));
            host.Run("wait 3");
            Assert.Equal(0, PlayerStatus.GetInGameBoosterAmount(BoosterInfo.InGameBoosters.POPSICLE));
            Assert.Null(Player.Host.FindObject("Spotlight"));
            Assert.Null(Player.Host.FindObject("NotEnoughBoosterPopUp(Clone)"));
        }
    }
}
