/*
 * Drives the Match3 scene through Player.Host commands and direct Match3Controller calls to check
 * three board rules. A line special swapped into a match clears its row. A board left with no move
 * keeps shuffling until the game ends. A bubble that escapes through an exit ends the game. Static
 * helpers read and repaint the shared LogicalBoard instance and play its hints. Each test starts
 * with OpenStage, which selects the stage only when it is not stage 1 and then loads the scene.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Match3;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The Engine collection keeps xUnit from running these tests in parallel with other engine
    /// tests, since they all go through shared singletons such as LogicalBoard.Instance and
    /// Match3Controller.instance.
    /// </summary>
    [Collection("Engine")]
    public class BoardRulesTests : GameTest
    {
        readonly StringWriter output = new StringWriter();
        Player.Host host;

        /// <summary>
        /// For stages other than 1, the app is initialised first. Frames are then stepped until
        /// IsInitialized holds, up to 600 frames, and the stage index is set and checked before the
        /// scene loads.
        /// </summary>
        void OpenStage(int stage = 1)
        {
            host = new Player.Host(output);
            if (stage != 1)
            {
                FendaDex.TPApp.Initialize(new FendaDex.TPArguments { GameSaveManager = new Valroren.ValrorenGameSaveContentProvider() }, null);
                for (int i = 0; i < 600 && !FendaDex.TPApp.IsInitialized; i++) UnityEngine.Engine.Frame();
                ProgressionController.SetCurrentStageIndex(stage);
                Assert.Equal(stage, PlayerStatus.GetCurrentStageIndex());
            }
            SceneManager.LoadScene("Match3");
            host.Run("wait 1");
            Assert.NotNull(Match3Controller.instance);
        }

        static LogicalBoard Board { get { return LogicalBoard.Instance; } }

        static PieceConfigEntry ConfigAt(int x, int y)
        {
            int id = Board.GetPieceIdAtPosition(x, y);
            // A negative id means the cell holds no piece and gives null. Any other id indexes
            // knownPieces directly.
            return id < 0 ? null : Board.piecesConfig.knownPieces[id];
        }

        static bool IsPlayable(int x, int y)
        {
            // Cells outside the board are never playable. Inside it, the piece must be both
            // matchable and swappable.
            if (x < 0 || y < 0 || x >= LogicalBoard.cols || y >= LogicalBoard.rows) return false;
            var config = ConfigAt(x, y);
            return config != null && config.matchable && config.swappable;
        }

        // Whether a piece of matchable id `colour` would make a 3-in-a-row if it stood at (x, y), with (fromX, fromY) emptied by the swap.
        static bool WouldMatch(int colour, int x, int y, int fromX, int fromY)
        {
            // The swap's source cell is excluded, because the piece there moves away and cannot
            // count toward the run.
            System.Func<int, int, bool> same = (cx, cy) =>
                !(cx == fromX && cy == fromY) && IsPlayable(cx, cy) && Board.GetMatchableIdAtPosition(cx, cy) == colour;
            // Both counts start at 1 for (x, y) itself, and each loop walks outward until a cell
            // differs. For example, two same-coloured cells to the left and none to the right give
            // h = 3, which is a match.
            int h = 1, v = 1;
            for (int i = 1; same(x - i, y); i++) h++;
            for (int i = 1; same(x + i, y); i++) h++;
            for (int i = 1; same(x, y - i); i++) v++;
            for (int i = 1; same(x, y + i); i++) v++;
            return h >= 3 || v >= 3;
        }

        static Piece PieceAt(int x, int y)
        {
            return new Piece(x, y, Board.GetPieceIdAtPosition(x, y));
        }

        [Fact]
        public void SwappingALineSpecialIntoAMatchDestroysItsWholeRow()
        {
            OpenStage();
            // This is the same four-flick opening as BoardTests' cascade test, which leaves a
            // YellowLine piece on the board with 18 moves left.
            host.Run("flick Board/Red(Clone) 0 -100");
            host.Run("wait 2");
            host.Run("flick Board/Yellow(Clone) 100 0");
            host.Run("wait 5");
            host.Run("flick Board/Yellow(Clone) 0 100");
            host.Run("wait 2");
            host.Run("flick Board/Blue(Clone) -100 0");
            host.Run("wait 5");

            var visual = VisualBoard.Instance;
            var line = visual.GetComponentsInChildren<VisualPieceBehaviour>().Single(p => p.name == "YellowLine(Clone)");
            Assert.Equal(DestroyMethod.Line, ConfigAt(line.x, line.y).destroyMethod);
            int colour = Board.GetMatchableIdAtPosition(line.x, line.y);

            // The deterministic board leaves the line no match: recolour one piece so that moving it down lines up three.
            var target = new { x = line.x, y = line.y + 1 };
            // side points to whichever neighbour of the target already has the line's colour; the
            // assertion fails if neither does. With the line at x = 3 and side = 1, (4, y+1)
            // already matches and (5, y+1) is recoloured, so the moved line completes three.
            int side = Board.GetMatchableIdAtPosition(line.x + 1, target.y) == colour ? 1 : -1;
            Assert.Equal(colour, Board.GetMatchableIdAtPosition(line.x + side, target.y));
            Board.SetPiece(line.x + 2 * side, target.y, 1, colour);
            Assert.True(WouldMatch(colour, target.x, target.y, line.x, line.y));

            // These are every playable visual piece in the target row except the line's column.
            // Requiring at least six gives the row-clear assertion below something to check.
            var row = Enumerable.Range(0, LogicalBoard.cols)
                .Where(x => x != line.x && IsPlayable(x, target.y))
                .Select(x => visual.GetVisualPiece(x, target.y))
                .ToList();
            Assert.True(row.Count >= 6);

            // The swap is sent straight to the controller rather than flicked, since it needs the
            // exact line and target cells.
            Match3Controller.instance.BoardChangedByPlayer(PieceAt(line.x, line.y), PieceAt(target.x, target.y));
            host.Run("wait 6");

            // The two valid flicks took the count from 20 to 18, and this swap spends one more,
            // leaving 17.
            Assert.Equal(17, Match3Controller.instance.MoveCounter);
            var onBoard = new HashSet<VisualPieceBehaviour>(visual.GetComponentsInChildren<VisualPieceBehaviour>());
            // No collected row piece is still under the board, and the line piece itself is gone.
            Assert.DoesNotContain(row, onBoard.Contains);
            Assert.Null(Player.Host.FindObject("Board/YellowLine(Clone)"));
        }

        // A board with no possible move: alternating rows ABAB... / CDCD...
        static void LeaveNoMove()
        {
            // Index (y % 2) * 2 + x % 2 gives colours 2, 3, 2, 3 on even rows and 4, 5, 4, 5 on
            // odd rows. For example, (0, 0) is 2, (1, 0) is 3, (0, 1) is 4 and (1, 1) is 5.
            var colours = new[] { 2, 3, 4, 5 };
            for (int x = 0; x < LogicalBoard.cols; x++)
                for (int y = 0; y < LogicalBoard.rows; y++)
                    if (IsPlayable(x, y)) Board.SetPiece(x, y, 1, colours[(y % 2) * 2 + x % 2]);
        }

        [Fact]
        public void ABoardWithNoMoveShufflesAndTheThirdDeadBoardEndsTheGame()
        {
            OpenStage();
            host.Run("wait 1");
            int shuffles = 0, gameOvers = 0;
            var controller = Match3Controller.instance;
            // Every shuffle is repainted into the dead pattern, so each shuffle still leaves no
            // move and the controller keeps shuffling until it ends the game.
            controller.OnShuffle += () => { shuffles++; LeaveNoMove(); };
            controller.OnGameOverByShuffle += () => gameOvers++;

            LeaveNoMove();
            var hints = new List<MatchHint>();
            // An empty hint list confirms the board is dead before the controller is asked to
            // stabilise.
            Board.GetMatchHints(ref hints, 5, true);
            Assert.Empty(hints);

            controller.Stabilize();
            host.Run("wait 10");

            // The shuffle count must equal SHUFFLES_TO_GAMEOVER, with exactly one game over raised
            // and gameOver set.
            Assert.Equal(Match3Constants.SHUFFLES_TO_GAMEOVER, shuffles);
            Assert.Equal(900f, Player.Host.FindObject("ShuffleLabel").transform.localPosition.y);
            Assert.Equal(1, gameOvers);
            Assert.True(controller.gameOver);
        }

        // Makes the hinted move farthest from `away`, as the player would by flicking the hinted piece.
        static bool MakeHintedMove(GridPosition away)
        {
            var hints = new List<MatchHint>();
            // Up to 50 hints are fetched, and none means no move is possible.
            Board.GetMatchHints(ref hints, 50, true);
            if (hints.Count == 0) return false;
            // Each hint is scored by its position closest to away, using Manhattan distance, and
            // the highest score wins. For example, positions (2, 5) and (3, 5) with away at (6, 0)
            // score min(9, 8) = 8.
            var hint = hints.OrderByDescending(h => h.positions.Min(p => System.Math.Abs(p.x - away.x) + System.Math.Abs(p.y - away.y))).First();
            var from = hint.pieceToSwap;
            // The destination is the hinted piece shifted one step in the hint's direction.
            var to = from + hint.direction;
            Match3Controller.instance.BoardChangedByPlayer(PieceAt(from.x, from.y), PieceAt(to.x, to.y));
            return true;
        }

        [Fact]
        public void ABubbleRisesAfterEachMoveAndEscapingEndsTheGame()
        {
            OpenStage(3);
            var controller = Match3Controller.instance;
            int escaped = 0, outOfMoves = 0;
            controller.OnBubbleEscaped += () => escaped++;
            controller.OnOutOfMoves += () => outOfMoves++;
            // The exit is the vanish point with the largest x. The piece below it, at y + 1, is
            // turned into the bubble variant of its own colour.
            var exit = Board.bubbleVanishPoints.OrderBy(p => p.x).Last();
            var below = new GridPosition(exit.x, exit.y + 1);
            Board.SetPiece(below.x, below.y, 1, Board.piecesConfig.GetBubblePieceId(Board.GetMatchableIdAtPosition(below.x, below.y)));
            Assert.Contains(below, Board.bubbles);
            host.Run("wait 2");

            // The move is picked far from the exit, so the bubble can rise one row, from below the
            // exit onto the exit, without escaping yet.
            Assert.True(MakeHintedMove(exit));
            host.Run("wait 6");
            Assert.Contains(exit, Board.bubbles);
            Assert.Equal(0, escaped);
            Assert.False(controller.gameOver);

            // The second move carries the bubble out through the exit. The game ends once by
            // escape and not through the out-of-moves path.
            Assert.True(MakeHintedMove(exit));
            host.Run("wait 6");
            Assert.Equal(23, controller.MoveCounter);
            Assert.Equal(1, escaped);
            Assert.Equal(0, outOfMoves);
            Assert.True(controller.gameOver);
            // After more waiting, the game-over popup is on screen and no bubble game-over banner
            // remains.
            host.Run("wait 8");
            Assert.Null(Player.Host.FindObject("BubbleGameOverBanner(Clone)"));
            Assert.NotNull(Player.Host.FindObject("GameOverPopup(Clone)"));
        }
    }
}
