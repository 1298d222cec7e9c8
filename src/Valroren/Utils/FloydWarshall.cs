using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Valroren.Utils
{
    /// <summary>
    /// All state is static: one graph and one set of results is shared by every caller, and
    /// SetGraph discards previous results.
    /// </summary>
    public static class FloydWarshall
    {
        /// <summary>
        /// The matrix of distances between points after the Floyd-Warshall algorithm is run
        /// </summary>
        public static float[,] Distances;

        /// <summary>
        /// The matrix of next nodes to traverse to get the shortest path between points after the Floyd-Warshall algorithm is run
        /// </summary>
        public static int[,] NextNodes;

        /// <summary>
        /// The graph on which the Floyd-Warshall algorithm will run on
        /// </summary>
        private static IGraph graph;

        public static string ERR_NULL_GRAPH = string.Empty;
        public static string ERR_HAS_NOT_RUN = string.Empty;

        private static bool hasRun;

        /// <summary>
        /// Sets the <see cref="graph"/> on which the Floyd-Warshall algorithm will run on
        /// </summary>
        /// <param name="usedGraph"><see cref="IGraph"/> instance</param>
        public static void SetGraph(IGraph usedGraph)
        {
            // Must run before Run. A null graph throws here on GetNumberOfNodes. The matrices are
            // sized now, so the node count must not change before Run.
            graph = usedGraph;
            InitDistances(graph.GetNumberOfNodes());
            InitNextNodes(graph.GetNumberOfNodes());
            hasRun = false;
        }

        /// <summary>
        /// Runs the algorithm to calculate all distances and next node matrices in the set <see cref="graph"/>
        /// </summary>
        /// <param name="debugDistances">Should log the Distances matrix after each iteration of the main for loop</param>
        /// <param name="debugNextNodes">Should log the NextNodes matrix after each iteration of the main for loop</param>
        public static void Run(bool debugDistances = false, bool debugNextNodes = false)
        {
            if (graph == null)
            {
                Debug.LogError(ERR_NULL_GRAPH);
                return;
            }

            int numberOfNodes = graph.GetNumberOfNodes();
            for (int i = 0; i < numberOfNodes; i++)
            {
                for (int j = 0; j < numberOfNodes; j++)
                {
                    // A missing edge must weigh PositiveInfinity. Every entry, including the
                    // diagonal, is overwritten here, so the infinity prefill is only seen before
                    // Run.
                    Distances[i, j] = graph.GetEdgeWeight(i, j);
                    if (i != j)
                    {
                        // Only off-diagonal next hops are written. The diagonal keeps the -1 from
                        // InitNextNodes unless a relaxation below replaces it.
                        NextNodes[i, j] = (float.IsInfinity(Distances[i, j])) ? -1 : j;
                    }
                }
            }

            // k must stay the outermost loop. After pass k, entries hold shortest paths through
            // intermediates 0..k only. E.g. edges 0→1 = 2, 1→2 = 3 and 0→2 = 10: pass k = 1 sets
            // Distances[0,2] to 5 and NextNodes[0,2] to 1.
            for (int k = 0; k < numberOfNodes; k++)
            {
                for (int i = 0; i < numberOfNodes; i++)
                {
                    for (int j = 0; j < numberOfNodes; j++)
                    {
                        // Infinity plus anything finite stays infinity, so an unreachable k never
                        // wins. This assumes there are no negative cycles.
                        if (Distances[i, j] > (Distances[i, k] + Distances[k, j]))
                        {
                            Distances[i, j] = Distances[i, k] + Distances[k, j];
                            // The first hop toward j becomes the first hop toward k.
                            NextNodes[i, j] = NextNodes[i, k];
                        }
                    }
                }

                if (debugDistances)
                {
                    DebugDistances();
                }
                if (debugNextNodes)
                {
                    DebugNextNodes();
                }
            }

            hasRun = true;
        }

        /// <summary>
        /// Returns the shortest path between the two given nodes
        /// </summary>
        /// <param name="fromNode">Start <i>int</i> node</param>
        /// <param name="toNode">End <i>int</i> node</param>
        /// <returns>List of all sequential nodes indices used to reach the end node</returns>
        public static List<int> Path(int fromNode, int toNode)
        {
            // Returns null before Run, for unreachable pairs, and for fromNode == toNode while the
            // diagonal is -1.
            if (!hasRun)
            {
                Debug.LogError(ERR_HAS_NOT_RUN);
                return null;
            }

            if (NextNodes[fromNode, toNode] == -1)
            {
                return null;
            }

            var path = new List<int>();
            int at = fromNode;
            // The loop follows next hops until it reaches toNode. E.g. NextNodes[0,2] = 1 and
            // NextNodes[1,2] = 2 give [0, 1, 2].
            do
            {
                path.Add(at);
                at = NextNodes[at, toNode];
            } while (at != toNode);
            path.Add(toNode);

            return path;
        }

        public static void DebugDistances()
        {
            Debug.Log("Graph Distances:\n" + GetMatrixDebugString(Distances));
        }

        public static void DebugNextNodes()
        {
            Debug.Log("Graph Next Nodes:\n" + GetMatrixDebugString(NextNodes));
        }

        public static void DebugPath(int fromNode, int toNode)
        {
            Debug.Log(GetPathDebugString(fromNode, toNode));
        }

        private static string GetMatrixDebugString(int[,] matrix)
        {
            var matrixString = new StringBuilder();

            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                for (int j = 0; j < matrix.GetLength(1); j++)
                {
                    // NextNodes marks missing paths with -1, not int.MaxValue, so they print as
                    // -1.
                    string val = matrix[i, j] != int.MaxValue ? matrix[i, j].ToString() : "inf";
                    matrixString.Append(val + " ");
                }

                matrixString.Append("\n");
            }

            return matrixString.ToString();
        }

        private static string GetMatrixDebugString(float[,] matrix)
        {
            var matrixString = new StringBuilder();

            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                for (int j = 0; j < matrix.GetLength(1); j++)
                {
                    string val = !float.IsInfinity(matrix[i, j]) ? matrix[i, j].ToString() : "inf";
                    matrixString.Append(val + " ");
                }

                matrixString.Append("\n");
            }

            return matrixString.ToString();
        }

        /// <summary>
        /// Use this only after Run and for reachable pairs, since it walks the list Path returns.
        /// </summary>
        private static string GetPathDebugString(int fromNode, int toNode)
        {
            List<int> path = Path(fromNode, toNode);

            var pathString = new StringBuilder("BEGIN PATH ->");
            foreach (var node in path)
            {
                pathString.Append(node.ToString()).Append(" ->");
            }
            pathString.Append(" END PATH");

            return pathString.ToString();
        }

        /// <summary>
        /// Compares the calculated path between two nodes with a given test path
        /// </summary>
        /// <param name="fromNode">Calculated path's start node</param>
        /// <param name="toNode">Calculated path's end node</param>
        /// <param name="testPath">Array with the indices of test path</param>
        /// <param name="debug">Should log the complete calculated path compared with the test path</param>
        /// <returns>True when <paramref name="testPath"/> is equal to calculated path</returns>
        public static bool ComparePaths(int fromNode, int toNode, int[] testPath, bool debug = false)
        {
            List<int> calculatedPath = Path(fromNode, toNode);

            if (calculatedPath == null)
            {
                // With no computed path, a null or empty test path counts as equal.
                return testPath == null || testPath.Length == 0;
            }

            var pathString = new StringBuilder();
            // Mismatch text is collected only for the optional log. The length check alone can
            // already make the result false.
            bool pathsAreEqual = testPath.Length == calculatedPath.Count;
            int index = 0;
            foreach(var node in calculatedPath)
            {
                if (node != testPath[index])
                {
                    pathsAreEqual = false;
                    pathString.Append(string.Format("Calculated Path [{0}] == {1} != {2} == Test Path [{0}]\n", index, node, testPath[index]));
                }

                index++;
            }

            if (debug)
            {
                Debug.Log(pathString);
            }

            return pathsAreEqual;
        }

        private static void InitDistances(int graphNumberOfNodes)
        {
            Distances = new float[graphNumberOfNodes, graphNumberOfNodes];
            for (int i = 0; i < graphNumberOfNodes; i++)
            {
                for (int j = 0; j < graphNumberOfNodes; j++)
                {
                    Distances[i, j] = float.PositiveInfinity;
                }
            }
        }

        private static void InitNextNodes(int graphNumberOfNodes)
        {
            NextNodes = new int[graphNumberOfNodes, graphNumberOfNodes];
            for (int i = 0; i < graphNumberOfNodes; i++)
            {
                for (int j = 0; j < graphNumberOfNodes; j++)
                {
                    // Run rewrites every off-diagonal entry, so only the -1 diagonal set here
                    // survives into the results. The graph must be set before this call.
                    if (i == j ||
                        float.IsPositiveInfinity(graph.GetEdgeWeight(i, j)))
                    {
                        NextNodes[i, j] = -1;
                    }
                    else
                    {
                        NextNodes[i, j] = j;
                    }
                }
            }
        }
    }
}
