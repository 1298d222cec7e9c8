using System.Collections.Generic;
using System.Text;
using FendaDex;
using UnityEngine;
using Valroren.Utils;

namespace Match3.StageEditor
{
    /// <summary>
    /// Graph over the stage's full grid for FloydWarshall. Node i is currentStage.fullGridTiles[i].
    /// Edges are directed, because diagonal and teleport moves go one way only.
    /// </summary>
    public class Match3BoardGraph : IGraph
    {

        #region Variables & Constants

        //--Constants--

        public const string ERR_NULL_STAGE_CONFIG = "Stage config is null (invalid)!";

        /// <summary>
        /// The default config path the board graph will use to get the weights.
        /// ( The Match3MoveConfig must be in Configs/Match3/AutomaticPlayer/ ).
        /// Do not include the Resouce.Load .prefix preffix or the file extension to this path.
        /// </summary>
        public const string MOVE_CONFIG_PATH = "Configs/Match3/AutomaticPlayer/Match3MoveConfig";

        /// <summary>
        /// Resolution all keys used in PlayerPrefs to save QA debugging weights
        /// </summary>
        public const string QA_HORIZONTAL_WEIGHT_KEY = "horizontalWeight";
        public const string QA_VERTICAL_WEIGHT_KEY = "verticalWeight";
        public const string QA_DIAGONAL_WEIGHT_KEY = "diagonalWeight";
        public const string QA_TELEPORT_WEIGHT_KEY = "teleportWeight";

        /// <summary>
        /// Used as a resource path to indicate that the class should use weights from PlayerPrefs.
        /// </summary>
        public const string QA_USE_WEIGHT_KEYS = "usePlayerPrefs";

        /// <summary>
        /// Default weights used 
        /// </summary>
        public const float HORIZONTAL_EDGE_WEIGHT = 2;
        public const float VERTICAL_EDGE_WEIGHT = 1;
        public const float DIAGONAL_EDGE_WEIGHT = 3;
        public const float TELEPORT_EDGE_WEIGHT = 1;



        //--Variables--

        private StageConfig currentStage;

        // Weight for moving Horizonatally, Vertically, Diagonally, and by Teleporting.
        private float horizontalEdgeWeight = HORIZONTAL_EDGE_WEIGHT;     // X
        private float verticalEdgeWeight = VERTICAL_EDGE_WEIGHT;       // Y
        private float diagonalEdgeWeight = DIAGONAL_EDGE_WEIGHT;       // Slippering
        private float teleportEdgeWeight = TELEPORT_EDGE_WEIGHT;       // Teleports at the same level

        #endregion


        #region Class Methods

        /// <summary>
        /// Leaves currentStage null. The weight and node queries log and return -1 until SetGraph
        /// is called, and GetTileToIndex throws.
        /// </summary>
        public Match3BoardGraph() { }


        public Match3BoardGraph(StageConfig currentStage, bool runShortestPaths = true, string configPath = "")
        {
            if (currentStage == null)
            {
                FenleLix.LogError(ERR_NULL_STAGE_CONFIG);
                // Returns before weights or graph are set, so this object keeps the default
                // constants and has no stage.
                return;
            }

            // Check if a config is being used instead of default values
            if (string.IsNullOrEmpty(configPath))
            {
                // Use config from given path - use QA config if debugTools is enabled
                configPath = TPBuildInfo.GetBuildInfo().debugTools ? QA_USE_WEIGHT_KEYS : string.Empty;
            }

            // Weights are set before SetGraph because SetGraph may run the shortest-path pass,
            // which reads every edge weight.
            SetMatch3Weights(configPath);
            SetGraph(currentStage, runShortestPaths);
        }

        public Match3BoardGraph(StageConfig currentStage, bool runShortestPaths,
            float horizontalWeight, float verticalWeight, float diagonalWeight, float teleportWeight)
        {
            if (currentStage == null)
            {
                FenleLix.LogError(ERR_NULL_STAGE_CONFIG);
                return;
            }

            // Explicit weights skip both the asset and PlayerPrefs.
            SetMatch3Weights(horizontalWeight, verticalWeight, diagonalWeight, teleportWeight);
            SetGraph(currentStage, runShortestPaths);
        }


        /// <summary>
        /// Sets the stage that this Match3BoardGraph will use to generate graph edges and distances.
        /// </summary>
        /// <param name="stageConfig">Stage that has the tile info to generate graph edges.</param>
        /// <param name="runShortestPaths">If set to true it will run the Floyd-Warshal shortest path 
        /// algorithm and save the result to be obtained with the Distances and Successors Lists.</param>
        public void SetGraph(StageConfig stageConfig, bool runShortestPaths)
        {
            currentStage = stageConfig;

            if (currentStage == null)
                Debug.LogError(ERR_NULL_STAGE_CONFIG);

            // Sets the graph to be used for Shortest Path calculation in the Floyd-Warshall Object
            FloydWarshall.SetGraph(this);

            // FloydWarshall is used through static members, so the last graph set and the last Run
            // serve every Match3BoardGraph. When this is false, Distances and Path keep earlier
            // results.
            if (runShortestPaths)
            {
                // Run the Floyd-Warshall Shortest Path Algorithm
                FloydWarshall.Run(false, false);
            }
        }


        /// <summary>
        /// Sets the horizontal, vertical and diagonal weight properties of 
        /// this Match3BoardGraph using a Match3Config object loaded from the given path.
        /// </summary>
        /// <param name="configPath">Config to be loaded for Weight values.</param>
        public void SetMatch3Weights(string configPath)
        {
            // Empty means the default asset. QA_USE_WEIGHT_KEYS is passed to Resources.Load
            // unchanged, so it only loads if an asset of that name exists.
            string path = !string.IsNullOrEmpty(configPath) ? configPath : MOVE_CONFIG_PATH;

            Match3MoveConfig config = Resources.Load<Match3MoveConfig>(path);

            // Resources.Load yields null for a missing asset. The weights held so far then stay,
            // which are the constants on a fresh object.
            if (config != null)
            {
                horizontalEdgeWeight = config.horizontalSwap;
                verticalEdgeWeight = config.verticalSwap;
                diagonalEdgeWeight = config.diagonalSlipper;
                teleportEdgeWeight = config.teleportMove;
            }

            // PlayerPrefs apply after the asset, and each missing key falls back to the current
            // value. QA may store only diagonalWeight and keep the other three.
            if (configPath.Equals(QA_USE_WEIGHT_KEYS))
            {
                FenleLix.Log("Match3BoardGraph: using player prefs weights!");
                
                horizontalEdgeWeight = PlayerPrefs.GetFloat(QA_HORIZONTAL_WEIGHT_KEY, horizontalEdgeWeight);
                verticalEdgeWeight = PlayerPrefs.GetFloat(QA_VERTICAL_WEIGHT_KEY, verticalEdgeWeight);
                diagonalEdgeWeight = PlayerPrefs.GetFloat(QA_DIAGONAL_WEIGHT_KEY, diagonalEdgeWeight);
                teleportEdgeWeight = PlayerPrefs.GetFloat(QA_TELEPORT_WEIGHT_KEY, teleportEdgeWeight);
            }
        }


        /// <summary>
        /// Sets the Edge Weight of Horizontal and Vertical and Diagonal edges of this 
        /// Match3BoardGraph object to the given values.
        /// </summary>
        /// <param name="horizontalWeight">Desired weight for edges between two horizontally adjacent tiles.</param>
        /// <param name="verticalWeight">Desired weight for edges between two vertically adjacent tiles.</param>
        /// <param name="diagonalWeight">Desired weight for edges between two diagonally adjacent tiles.</param>
        /// <param name="teleportWeight">Desired weight for edges between two connected teleport tiles.</param>
        public void SetMatch3Weights(float horizontalWeight, float verticalWeight, float diagonalWeight, float teleportWeight)
        {
            // Values are not checked. Horizontal and vertical edges exist both ways, so a negative
            // weight there forms a negative cycle and shortest paths lose meaning.
            horizontalEdgeWeight = horizontalWeight;
            verticalEdgeWeight = verticalWeight;
            diagonalEdgeWeight = diagonalWeight;
            teleportEdgeWeight = teleportWeight;
        }


        /// <summary>
        /// Returns the number of nodes of the Graph described by this Match3BoardGraph.
        /// </summary>
        /// <returns><c>This Graph's number of nodes</c>; -1 if the current stage config is null.</returns>
        public int GetNumberOfNodes()
        {
            if (currentStage == null)
            {
                Debug.LogError(ERR_NULL_STAGE_CONFIG);
                return -1;
            }
                

            // The number of nodes is the same as the full grid's tile number
            return currentStage.fullGridTiles.Count;
        }


        /// <summary>
        /// Gets the weight/cost of the Edge between two Nodes (tiles) of this Graph.
        /// Nodes are identifed by their index in the full grid tiles list of Stage Configs.
        /// If there is no Edge between the given nodes, Infinity is returned.
        /// </summary>
        /// <param name="fromNode">The start node.</param>
        /// <param name="toNode">The end node.</param>
        /// <returns>
        /// Either the weight of the Edge between two Nodes (tiles),
        /// If There is no Edge between the given nodes, Infinity is returned.
        /// This function returns -1 if the current stage config is null.
        /// </returns>
        public float GetEdgeWeight(int fromNode, int toNode)
        {
            if (currentStage == null)
            {
                Debug.LogError(ERR_NULL_STAGE_CONFIG);
                return -1;
            }

            // Checked before any lookup, so every node, wall or not, has cost 0 to itself.
            if (fromNode == toNode)
                return 0; // No need to move

            // Indices outside fullGridTiles make the List indexer throw
            // ArgumentOutOfRangeException.
            TileEntry fromTile = currentStage.fullGridTiles[fromNode];
            TileEntry toTile = currentStage.fullGridTiles[toNode];

            return GetEdgeWeight(fromTile, toTile);
        }


        /// <summary>
        /// Gets the weight/cost of the Edge between two Nodes (tiles) of this Graph.
        /// This Overload allows checking for tiles by their grid position.
        /// If there is no Edge between the given nodes, Infinity is returned.
        /// </summary>
        /// <param name="fromNode">The start node's position (X and Y).</param>
        /// <param name="toNode">The end node's position (X and Y).</param>
        /// <returns>
        /// Either the weight of the Edge between two Nodes (tiles),
        /// If There is no Edge between the given nodes, Infinity is returned.
        /// This function returns -1 if the current stage config is null.
        /// </returns>
        public float GetEdgeWeight(int xFrom, int yFrom, int xTo, int yTo)
        {
            if (currentStage == null)
            {
                Debug.LogError(ERR_NULL_STAGE_CONFIG);
                return -1;
            }

            if (xFrom == xTo && yFrom == yTo)
                return 0; // No need to move

            TileEntry fromTile = currentStage.GetGridTile(xFrom, yFrom);
            TileEntry toTile = currentStage.GetGridTile(xTo, yTo);

            return GetEdgeWeight(fromTile, toTile);
        }


        /// <summary>
        /// Returns the weight of an edge between two tiles - The weight/cost of the edge varies
        /// depending on the direction of the movement. Match3Weights attribute has the 
        /// weights for each movement.
        /// 
        /// Use this method only if fromTile and toTile are adjacent.
        /// 
        /// no adjacent tiles are given, InfinityValue is returned meaning no movement can be done. 
        /// </summary>
        /// <param name="tileFrom"> Tile where the movement will be originated </param>
        /// <param name="tileTo"> TIle where the movement will end up </param>
        /// <returns> The weight/cost of the edge </returns>
        private float GetEdgeWeight(TileEntry fromTile, TileEntry toTile)
        {
            // Check for walls on both tiles
            if (IsWall(fromTile) || IsWall(toTile))
            {
                // Either end being a wall removes the edge in both directions, teleports included.
                return float.PositiveInfinity;
            }


            // Check posible Horizontal movement (X diference of 1, 0 on Slipper)
            int xDist = toTile.x - fromTile.x;
            // Order matters: walls win, then horizontal, vertical, diagonal and teleport. A
            // teleport pair that is also adjacent gets the adjacent weight. From (2,3), the move
            // to (3,3) is horizontal and the move to (2,4) is vertical.
            int yDist = toTile.y - fromTile.y;
            bool peaceHasHorizontalX = xDist == 1 || xDist == -1;
            bool peaceHasHorizontalY = yDist == 1 || yDist == -1;

            if (peaceHasHorizontalX && !peaceHasHorizontalY && yDist == 0) //tiles are adjacent horizontally
                return horizontalEdgeWeight;

            // Check posible Vertical movement (Y diference of 1, 0 on Slipper)
            if (!peaceHasHorizontalX && peaceHasHorizontalY && xDist == 0) //tiles are adjacent vertically
                return verticalEdgeWeight;

            // Check posible Slipper movement (Y diference = X diference of 1 and Slipper is possible)
            if (xDist == 1 || xDist == -1)
            {
                // Only yDist == 1 counts, so the diagonal edge runs one way. (2,3) to (3,4) can
                // cost diagonalEdgeWeight, while (3,4) to (2,3) is infinite unless a teleport
                // links them. The slipper check uses the destination column.
                if (yDist == 1 && IsSlipperingPossible(toTile.x, toTile.y)) //tiles are adjacent diagonally
                {
                    return diagonalEdgeWeight;
                }
            }

            // Check if the tiles are connected by a teleport
            if (AreTeleportConnected(fromTile, toTile))
                return teleportEdgeWeight;


            // Infinity marks a missing edge for the shortest-path pass.
            return float.PositiveInfinity; //We couldn't find an accepted movement. 
        }


        /// <summary>
        /// Gets the index of the cell with the X and Y values in full grid tiles list of stage configs.
        /// </summary>
        /// <param name="x">X position of the Cell.</param>
        /// <param name="y">Y position of the Cell.</param>
        /// <returns><c>This Cell Index</c>; -1 if the cell position is Out of Bounds.</returns>
        public int GetTileToIndex(int x, int y)
        {
            // Does not check currentStage, so a null stage throws NullReferenceException.
            return currentStage.GetGridTileIndex(x, y);
        }


        /// <summary>
        /// Gets the distance from tile to tile calculated value is used on Heuristic Automatic player, 
        /// this value depends on board graph and the movement weights. 
        /// </summary>
        /// <param name="xFrom">Column from where the movement starts</param>
        /// <param name="yFrom">Line from where the movement starts</param>
        /// <param name="xTo">Column for the position of the desired tile</param>
        /// <param name="yTo">Line for the position of the desired tile</param>
        /// <returns></returns>
        public float GetDistanceBetweenTiles(int xFrom, int yFrom, int xTo, int yTo)
        {
            // A -1 index from an out-of-bounds position is passed on, and the Distances lookup is
            // not guarded here.
            int tileFromIndex = GetTileToIndex(xFrom, yFrom);
            int tileToIndex = GetTileToIndex(xTo, yTo);

            // Reads the result of the last Run, so stage edits made after that Run are not
            // reflected.
            return FloydWarshall.Distances[tileFromIndex, tileToIndex];
        }


        /// <summary>
        /// Gets a list of tiles that represent the shortest path between the two given tiles.
        /// Note: the first tile is at index 0, and the last tile at index count-1.
        /// </summary>
        /// <returns>The path tiles list.</returns>
        /// <param name="xFrom">Column from where the movement starts</param>
        /// <param name="yFrom">Line from where the movement starts</param>
        /// <param name="xTo">Column for the position of the desired tile</param>
        /// <param name="yTo">Line for the position of the desired tile</param>
        /// <returns><c>The Tile List</c>; <c>null</c> if there is no path between the given tiles.</returns>
        public List<TileEntry> GetPathTiles(int xFrom, int yFrom, int xTo, int yTo)
        {

            int tileFromIndex = GetTileToIndex(xFrom, yFrom);
            int tileToIndex = GetTileToIndex(xTo, yTo);

            List<int> pathTilesIndices = FloydWarshall.Path(tileFromIndex, tileToIndex);

            if (pathTilesIndices == null)
                return null; // No path found



            // Tiles keep the order of the index list, from the start tile to the end tile.
            List<TileEntry> pathTiles = new List<TileEntry>(pathTilesIndices.Count);

            foreach (int tileIndex in pathTilesIndices)
            {
                pathTiles.Add(currentStage.fullGridTiles[tileIndex]);
            }

            return pathTiles;
        }

        /// <summary>
        /// Outputs in Console the path that has to be followed from one tile to another.
        /// </summary>
        public void DebugPath(int xFrom, int yFrom, int xTo, int yTo)
        {
            // A missing path logs an empty line. Otherwise each step ends in an arrow, e.g. "(0,0)
            // -> (1,0) -> ".
            StringBuilder sb = new StringBuilder();
            
            int tileFromIndex = GetTileToIndex(xFrom, yFrom);
            int tileToIndex = GetTileToIndex(xTo, yTo);

            List<int> pathTilesIndices = FloydWarshall.Path(tileFromIndex, tileToIndex);

            if (pathTilesIndices != null)
            {
                foreach (int tileIndex in pathTilesIndices)
                {
                    TileEntry tile = currentStage.fullGridTiles[tileIndex];
                    sb.Append(string.Format("({0},{1}) -> ", tile.x, tile.y));
                }
            }

            Debug.Log(sb);
        }


        /// <summary>
        /// Check is a tile is a wall (out of bounds or wall type).
        /// </summary>
        /// <param name="tile"> Tile to be checked </param>
        /// <returns> True if it's a wall, False if not </returns>
        private bool IsWall(TileEntry tile)
        {
            // Check if Tile is out of bounds
            if (tile.x < 0 || tile.y < 0 || tile.x >= Grid.MAX_COLUMNS || tile.y >= Grid.MAX_LINES)
            {
                // Bounds come from Grid.MAX_COLUMNS and Grid.MAX_LINES, not from the stage's own
                // size.
                return true;
            }

            // Check if the tile is a wall
            if (tile.piecesId[PieceConfigs.LAYER_MAIN] == 1)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Check is two tiles are connected by a teleport. One tile must be
        /// connected to the enter of the teleport, and another tile must be connected to the exit.
        /// </summary>
        /// <param name="fromTile"> Origin tile, where the movement is supossed to start </param>
        /// <param name="toTile"> Tile where the movement should end up </param>
        /// <returns> Returns true if the two tiles are connected by a teleport, false if not </returns>
        private bool AreTeleportConnected(TileEntry tileFrom, TileEntry tileTo)
        {
            List<TeleportEntry> teleportEntries = currentStage.teleportEntries;

            // Make sure the is at least one teleport tile
            if (teleportEntries == null || teleportEntries.Count == 0)
                return false;


            // The first entry whose teleportIn is fromTile decides, so a later entry with the same
            // entrance is never reached.
            foreach (TeleportEntry tp in teleportEntries)
            {
                bool fromTileIsTeleportIn = tp.teleportIn.x == tileFrom.x && tp.teleportIn.y == tileFrom.y;
                bool toTileIsTeleportOut = tp.teleportOut.x == tileTo.x && tp.teleportOut.y == tileTo.y;

                if (fromTileIsTeleportIn && toTileIsTeleportOut)
                    return true;

                else if (fromTileIsTeleportIn)
                    return false; // Tile is from another teleport exit (no need to check)
            }

            return false;
        }


        /// <summary>
        /// Check if a cell is a teleport exit (teleport out).
        /// </summary>
        /// <param name="x"> X values of the tile </param>
        /// <param name="y"> Y values of the tile </param>
        /// <param name="tileIn"> If the tile is a teleport out,
        /// then the related teleport in (out object will be returned) </param>
        /// <returns> Returns true if the cell has a teleport out, false if not </returns>
        private bool IsTeleportOut(int xOut, int yOut, out TileEntry tileIn)
        {
            // tileIn stays null whenever false is returned.
            tileIn = null;

            List<TeleportEntry> teleportEntries = currentStage.teleportEntries;

            // Make sure the is at least one teleport tile
            if (teleportEntries == null || teleportEntries.Count == 0)
                return false;


            // If two entries share one exit, the first matching entry wins.
            foreach (TeleportEntry tp in teleportEntries)
            {
                bool tileIsTeleportOut = tp.teleportOut.x == xOut && tp.teleportOut.y == yOut;

                if (tileIsTeleportOut)
                {
                    tileIn = currentStage.GetGridTile((int)tp.teleportIn.x, (int)tp.teleportIn.y);
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Checks if there is an obstacle between two Diagonal Tiles or Slipping in the same column.
        /// A wall below lets the piece slip, a spawner blocks it and a teleport exit
        /// continues the check from its teleport in.
        /// </summary>
        /// <param name="x"> X - the column of the tile </param>
        /// <param name="y"> Y - the line of the tile </param>
        /// <returns> True if the slippering is possible, False if not </returns>
        private bool IsSlipperingPossible(int x, int y)
        {
            // Check the tiles where the slippering is supposed to pass through
            for (int h = y; h >= 0; h--)
            {
                // Scans column x from y down to 0, destination tile included. The first wall,
                // spawner or teleport exit decides, and reaching the end allows the slip.
                TileEntry currentTile = currentStage.GetGridTile(x, h);

                if (currentTile.piecesId[PieceConfigs.LAYER_MAIN] == 1)
                {
                    return true; // Slipper Possible
                }


                // Checked after the wall test, so a tile flagged as both counts as a wall and
                // allows the slip.
                if (currentTile.isSpawner)
                {
                    return false; // Slipper not possible
                }


                // Checked last, and the scan restarts on the entrance tile itself. With an exit at
                // (3,6) fed from (5,2), the scan of column 3 goes on from (5,2) down to (5,0).
                if (IsTeleportOut(x, h, out TileEntry teleportIn))
                {
                    // Check for the other tile adjacent at the teleport
                    return IsSlipperingPossible(teleportIn.x, teleportIn.y);
                }
            }
            return true;
        }
        #endregion
    }
}
