/*
 * Checks the scene-0 boot output through Player.Host, then several standalone helpers. These are
 * the LimitedQueue and TryParseWithDefault utilities, and FloydWarshall all-pairs shortest paths
 * over a small hand-built graph.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FendaDex.DataStructures;
using FendaDex.GarroNor;
using UnityEngine;
using Valroren.Utils;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class BuildTests : GameTest
    {
        [Fact]
        public void PlayerStartsFromSceneZeroAndPrintsTheNextScene()
        {
            var output = new StringWriter();
            var host = new Player.Host(output);
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            host.Run("wait 1");
            host.Run("screen");
            host.Run("tap Nowhere");
            // The screen command prints the active scene as "== name". A tap on a missing path
            // writes an error line to the output rather than throwing.
            Assert.Contains("== GameInitialization", output.ToString());
            Assert.Contains("SplashCanvas", output.ToString());
            Assert.Contains("error: no active object at 'Nowhere'", output.ToString());
        }

        [Fact]
        public void LimitedQueueDropsTheOldestItemsPastItsCapacity()
        {
            var queue = new LimitedQueue<int>(3);
            // With capacity 3, adding 1..5 leaves 3,4,5. GetInterval(1,3) takes indexes 1 and 2,
            // giving 4 and 5. An end of 4 goes past the three items and throws.
            for (int i = 1; i <= 5; i++) queue.Add(i);
            Assert.Equal(new[] { 3, 4, 5 }, queue.ToArray());
            Assert.Equal(new[] { 4, 5 }, queue.GetInterval(1, 3).ToArray());
            Assert.Throws<System.ArgumentOutOfRangeException>(() => queue.GetInterval(0, 4));
        }

        [Fact]
        public void TryParseWithDefaultFallsBackOnlyWhenTheTextIsNotANumber()
        {
            Assert.Equal(42, TryParseWithDefault.ToInt32("42", 7));
            Assert.Equal(7, TryParseWithDefault.ToInt32("4x2", 7));
            // 300 does not fit in a byte, so the default 9 is returned even though the text is
            // numeric.
            Assert.Equal((byte)9, TryParseWithDefault.ToByte("300", 9));
        }

        /// <summary>
        /// Four nodes in a line. Neighbours cost 1, the one-way shortcut 0→3 costs 10, and every
        /// other pair is unreachable (infinity).
        /// </summary>
        class LineGraph : IGraph
        {
            public int GetNumberOfNodes() { return 4; }

            public float GetEdgeWeight(int fromNode, int toNode)
            {
                if (fromNode == toNode) return 0f;
                if (fromNode == 0 && toNode == 3) return 10f;
                return System.Math.Abs(fromNode - toNode) == 1 ? 1f : float.PositiveInfinity;
            }
        }

        [Fact]
        public void FloydWarshallFindsTheShortestPathAroundALongEdge()
        {
            FloydWarshall.SetGraph(new LineGraph());
            FloydWarshall.Run();
            // Walking 0→1→2→3 costs 3, which beats the direct edge of 10. Path lists both end
            // nodes.
            Assert.Equal(3f, FloydWarshall.Distances[0, 3]);
            Assert.Equal(new List<int> { 0, 1, 2, 3 }, FloydWarshall.Path(0, 3));
        }
    }
}
