/*
 * Two scene-free tests of the match-3 balancing and board-graph logic. The first wires a copied
 * stage config, a board, a goals manager and a spawner into a BalancingAnalyzer. It then checks
 * when TryActivateDynamicBalancing turns the spawner's easy zone on and off as the moves left and
 * the goal progress change. The second builds a stage that holds only a row of walls. It reads
 * distances from Match3BoardGraph before and after a teleport is added across that row.
 */
using System.Collections.Generic;
using Match3;
using Match3.Config;
using Match3.StageEditor;
using UnityEngine;
using Valroren.Analytics;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class BalancingTests : GameTest
    {
        [Fact]
        public void TheEasyZoneIsEnteredWhenBehindAndLeftOnceCaughtUp()
        {
            // Object.Instantiate on a ScriptableObject gives a copy, so the DynamicBalancing
            // change below lands on the copy and not on the asset that Resources.Load returns.
            var stage = Object.Instantiate(Resources.Load<StageConfig>("Configs/Match3/Stages/Stage1"));
            stage.DynamicBalancing = new DynamicBalancingConfig { MissingFruitEnabled = true, MovesThreshold = 10, DelayedMovesThreshold = 1 };
            // The statistics object is a shared instance, so it is reset to keep whatever earlier
            // tests recorded out of this run.
            Match3Statistics.Instance.Reset();
            var board = new GameObject("Board").AddComponent<LogicalBoard>();
            board.Init(Resources.Load<PieceConfig>("Configs/Match3/General/PiecesConfig"), stage);
            var goals = new GoalsManager();
            goals.Init(stage, board);
            var spawner = new SpawnerManager();
            spawner.Init(board);
            var analyzer = new BalancingAnalyzer(board, goals, spawner);

            // With MovesThreshold 10, the call at 11 moves left fails and the call at 10 succeeds.
            // Activation therefore starts once the moves left reach the threshold, inclusive.
            Assert.False(analyzer.TryActivateDynamicBalancing(stage.numberOfMoves - 2));
            Assert.False(analyzer.TryActivateDynamicBalancing(11));
            Assert.True(analyzer.TryActivateDynamicBalancing(10));
            Assert.True(spawner.IsInEasyZone());

            // This adds goal.amount destroyed pieces of each collect goal's piece id on the
            // matchable layer, so UpdateGoals sees every goal reach its amount.
            var collected = new List<DestroyedPiece>();
            foreach (var goal in stage.collectGoals)
            {
                for (int i = 0; i < goal.amount; i++) collected.Add(new DestroyedPiece(new Piece(0, 0, goal.pieceId), Match3Constants.MATCHABLE_LAYER, -1, 0));
            }
            goals.UpdateGoals(collected, new List<int>());
            // Once the goals are met, even 5 moves left (below the threshold) gives false, and the
            // spawner has left the easy zone.
            Assert.False(analyzer.TryActivateDynamicBalancing(5));
            Assert.False(spawner.IsInEasyZone());

            // This config sets only MovesThreshold. A fresh, never-initialised GoalsManager then
            // gives false even at 1 move left.
            stage.DynamicBalancing = new DynamicBalancingConfig { MovesThreshold = 10 };
            Assert.False(new BalancingAnalyzer(board, new GoalsManager(), spawner).TryActivateDynamicBalancing(1));
        }

        [Fact]
        public void AWallRowCutsTheBoardAndATeleportJoinsIt()
        {
            // CreateInstance starts from an empty stage, so the only tiles are the walls added
            // below.
            var stage = ScriptableObject.CreateInstance<StageConfig>();
            stage.gridTiles = new List<TileEntry>();
            // Eleven wall tiles, x from 0 through 10, all with the second coordinate 4, separate
            // the tiles below 4 from those above.
            for (int x = 0; x < 11; x++)
            {
                var wall = new TileEntry(x, 4);
                wall.piecesId[Match3Constants.MATCHABLE_LAYER] = Match3Constants.WALL;
                stage.gridTiles.Add(wall);
            }
            // gridTiles was edited directly, so RebuildTiles runs before the graph is built from
            // the stage.
            stage.RebuildTiles();
            var graph = new Match3BoardGraph(stage);
            // (1, 2) and (1, 7) lie on opposite sides of the wall row with no way round, so their
            // distance is positive infinity.
            Assert.True(float.IsPositiveInfinity(graph.GetDistanceBetweenTiles(1, 2, 1, 7)));
            // On one side of the wall, three steps down a column cost exactly three single steps.
            // The assertion compares the floats for exact equality.
            Assert.Equal(3 * graph.GetDistanceBetweenTiles(1, 0, 1, 1), graph.GetDistanceBetweenTiles(1, 0, 1, 3));

            // The teleport enters at (1, 3), just before the wall, and comes out at (1, 6), past
            // it. A new graph is built so the teleport is taken into account.
            stage.teleportEntries = new List<TeleportEntry> { new TeleportEntry { teleportIn = new GridPositionF(1, 3), teleportOut = new GridPositionF(1, 6) } };
            graph = new Match3BoardGraph(stage);
            // The expected distance is the walk to the entry, plus the graph's own cost for the
            // teleport leg, plus the walk from the exit. The assertion holds only if the shortest
            // path takes the teleport.
            float viaTeleport = graph.GetDistanceBetweenTiles(1, 2, 1, 3) + graph.GetDistanceBetweenTiles(1, 3, 1, 6) + graph.GetDistanceBetweenTiles(1, 6, 1, 7);
            Assert.Equal(viaTeleport, graph.GetDistanceBetweenTiles(1, 2, 1, 7));
        }
    }
}
