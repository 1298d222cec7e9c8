/*
 * Plays the Match3 scene through Player.Host flick and wait commands and checks what the player
 * sees: the move counter, the goal and moves labels, the pieces under Board, the idle hint and the
 * out-of-moves path. Every test starts from OpenStage, which makes a fresh host, loads the scene
 * and waits one step for Match3Controller.instance to appear. The flick targets and expected
 * counts rely on each test starting from the same board.
 */
using System.IO;
using System.Linq;
using Match3;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class BoardTests : GameTest
    {
        readonly StringWriter output = new StringWriter();
        Player.Host host;

        void OpenStage()
        {
            host = new Player.Host(output);
            SceneManager.LoadScene("Match3");
            host.Run("wait 1");
            Assert.NotNull(Match3Controller.instance);
        }

        /// <summary>
        /// Reads every UI Text under the Goals object in hierarchy order, giving one
        /// "collected/target" string per goal.
        /// </summary>
        static string[] GoalTexts()
        {
            return Player.Host.FindObject("Goals").GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).ToArray();
        }

        [Fact]
        public void AnInvalidFlickSwapsBackAndUsesNoMoveWhileAValidOneMatchesAndCountsTheGoal()
        {
            OpenStage();
            Assert.Equal(20, Match3Controller.instance.MoveCounter);
            // This flick makes no match, so the pieces swap back. The counter stays at 20 and both
            // goals stay at 0/20.
            host.Run("flick Board/Red(Clone) 0 -100");
            host.Run("wait 2");
            Assert.Equal(20, Match3Controller.instance.MoveCounter);
            Assert.Equal(new[] { "0/20", "0/20" }, GoalTexts());

            // A valid flick spends one move, 20 to 19, and matches three pieces of the first goal,
            // giving 3/20. The Moves label shows the new count.
            host.Run("flick Board/Yellow(Clone) 100 0");
            host.Run("wait 5");
            Assert.Equal(19, Match3Controller.instance.MoveCounter);
            Assert.Equal(new[] { "3/20", "0/20" }, GoalTexts());
            Assert.Equal("19", Player.Host.FindObject("Moves").GetComponent<UnityEngine.UI.Text>().text);
        }

        [Fact]
        public void ACascadeAfterAValidFlickRefillsTheBoardAndMakesALineSpecial()
        {
            OpenStage();
            host.Run("flick Board/Red(Clone) 0 -100");
            host.Run("wait 2");
            host.Run("flick Board/Yellow(Clone) 100 0");
            host.Run("wait 5");
            host.Run("flick Board/Yellow(Clone) 0 100");
            host.Run("wait 2");
            host.Run("flick Board/Blue(Clone) -100 0");
            host.Run("wait 5");
            // After two valid flicks, 18 moves remain. The cascade counted 6 and 4 toward the
            // goals, made a YellowLine special and refilled the board to 49 visual pieces under
            // Board.
            Assert.Equal(18, Match3Controller.instance.MoveCounter);
            Assert.Equal(new[] { "6/20", "4/20" }, GoalTexts());
            Assert.NotNull(Player.Host.FindObject("Board/YellowLine(Clone)"));
            Assert.Equal(49, Player.Host.FindObject("Board").GetComponentsInChildren<VisualPieceBehaviour>().Length);
        }
    
        [Fact]
        public void AHintShowsAfterTheBoardIsLeftIdle()
        {
            OpenStage();
            // The animation controller is looked up first, so its state can be read after each
            // wait.
            var animation = Object.FindObjectOfType<BoardAnimationController>();
            host.Run("wait 1");
            // The board is Idle after one wait and has switched to the Hint state after six more.
            Assert.True(animation.IsStateMachineInState(Match3AnimationState.Idle));
            host.Run("wait 6");
            Assert.True(animation.IsStateMachineInState(Match3AnimationState.Hint));
        }

        [Fact]
        public void TheLastMoveEndsInTheOutOfMovesPath()
        {
            OpenStage();
            host.Run("wait 1");
            // The counter is set to 1 directly so the next valid move is the last one. The invalid
            // flick that follows spends nothing and raises no out-of-moves event.
            Match3Controller.instance.MoveCounter = 1;
            var outOfMoves = 0;
            Match3Controller.instance.OnOutOfMoves += () => outOfMoves++;
            host.Run("flick Board/Red(Clone) 0 -100");
            host.Run("wait 2");
            Assert.Equal(0, outOfMoves);
            host.Run("flick Board/Yellow(Clone) 100 0");
            host.Run("wait 6");
            // The valid flick spends the last move, raises OnOutOfMoves exactly once and sets
            // gameOver.
            Assert.Equal(0, Match3Controller.instance.MoveCounter);
            Assert.Equal(1, outOfMoves);
            Assert.True(Match3Controller.instance.gameOver);
        }
}
}
