/*
 * Settles the board after destruction and records how each piece moved. ApplyGravity runs in
 * ticks: FallStep pulls pieces one tile down or through teleports and fills empty spawner tiles.
 * SlideStep moves pieces diagonally, but only on a tick where nothing fell. Every move is stored
 * as a GravityPath keyed by the piece's current tile, so each path follows its piece and ends
 * keyed by where it rests. The finished map becomes path, and its juice entries are reported to
 * the drink statistics.
 */
using System.Collections.Generic;
using System.Linq;
using Valroren.Analytics;

namespace Match3
{
    public class GravityController
    {
        /// <summary>
        /// Caps the ticks per ApplyGravity; a board that is still changing after 200 ticks is left
        /// as it is, with a warning.
        /// </summary>
        private const int MAX_TICKS = 200;
        private const int MAX_SPAWN_ATTEMPTS = 20;

        public static GravityController instance { get; private set; }

        /// <summary>
        /// Keyed by each moved piece's final tile; it keeps the previous run's result until a new
        /// run has settled.
        /// </summary>
        public Dictionary<GridPosition, GravityPath> path { get; private set; }

        private readonly LogicalBoard _logicalBoard;
        private readonly SpawnerManager _spawnerManager;
        private readonly GoalsManager _goalsManager;
        private readonly PieceConfig _pieceConfig;
        /// <summary>
        /// Maps an exit tile to its entrance tile: an empty exit pulls the piece on the entrance
        /// instead of the one above it.
        /// </summary>
        private readonly Dictionary<GridPosition, GridPosition> _teleportInByOut;

        private Dictionary<GridPosition, GravityPath> _movingPieces;
        /// <summary>
        /// Tiles that received a piece this tick; their pieces cannot move again until the next
        /// tick, even when a teleport source was scanned earlier.
        /// </summary>
        private HashSet<GridPosition> _movedThisTick;

        public GravityController(LogicalBoard logicalBoard, SpawnerManager spawnerManager, GoalsManager goalsManager)
        {
            instance = this;

            _logicalBoard = logicalBoard;
            _spawnerManager = spawnerManager;
            _goalsManager = goalsManager;
            _pieceConfig = logicalBoard.piecesConfig;

            path = new Dictionary<GridPosition, GravityPath>();
            _movingPieces = new Dictionary<GridPosition, GravityPath>();
            _movedThisTick = new HashSet<GridPosition>();

            _teleportInByOut = new Dictionary<GridPosition, GridPosition>();
            var teleportEntries = logicalBoard.GetLoadedStageConfig().teleportEntries;
            if (teleportEntries != null)
            {
                foreach (TeleportEntry teleport in teleportEntries)
                {
                    _teleportInByOut[teleport.teleportOut.ToGridPosition()] = teleport.teleportIn.ToGridPosition();
                }
            }
        }

        public bool IsTeleportOut(int x, int y)
        {
            return _teleportInByOut.ContainsKey(new GridPosition(x, y));
        }

        public void ApplyGravity()
        {
            _movingPieces = new Dictionary<GridPosition, GravityPath>();

            int tick = 0;
            bool boardChanged = true;
            while (boardChanged)
            {
                if (tick >= MAX_TICKS)
                {
                    FendaDex.FenleLix.LogWarning("GravityController: gravity did not settle, stopping it");
                    break;
                }

                _movedThisTick.Clear();
                boardChanged = FallStep(tick);
                // Sliding is tried only on ticks with no vertical movement, so diagonal moves
                // never compete with falling pieces.
                if (!boardChanged)
                {
                    boardChanged = SlideStep(tick);
                }
                tick++;
            }

            path = _movingPieces;
            UpdateDrinksProgress();
        }

        // Pieces fall one tile per tick, spawners drop one new piece per tick and teleports carry pieces to their exits
        private bool FallStep(int tick)
        {
            bool boardChanged = false;
            // Rows run bottom to top, so a tile emptied by a move is visited later in the same
            // pass and refilled; a gap therefore moves a whole column down one tile per tick.
            for (int y = LogicalBoard.rows - 1; y >= 0; y--)
            {
                for (int x = 0; x < LogicalBoard.cols; x++)
                {
                    if (!IsEmptyTile(x, y))
                    {
                        continue;
                    }

                    var target = new GridPosition(x, y);
                    // An empty spawner tile gets a new piece instead of pulling from above.
                    if (_logicalBoard.GetTileAtPosition(x, y).isSpawner)
                    {
                        SpawnPiece(target, tick);
                        boardChanged = true;
                        continue;
                    }

                    GridPosition source;
                    bool teleported = _teleportInByOut.TryGetValue(target, out source);
                    if (!teleported)
                    {
                        source = new GridPosition(x, y - 1);
                    }

                    // Sources that are out of bounds, chained, without gravity or already moved
                    // are refused, leaving the tile empty this tick.
                    if (CanMovePiece(source))
                    {
                        MovePiece(source, target, teleported, tick);
                        boardChanged = true;
                    }
                }
            }
            return boardChanged;
        }

        // Only when nothing falls anymore: a tile that nothing can reach from above takes a piece from a diagonal neighbour
        private bool SlideStep(int tick)
        {
            bool boardChanged = false;
            // Stops at y = 1, because row 0 has no row above it.
            for (int y = LogicalBoard.rows - 1; y > 0; y--)
            {
                for (int x = 0; x < LogicalBoard.cols; x++)
                {
                    if (!IsEmptyTile(x, y))
                    {
                        continue;
                    }

                    var target = new GridPosition(x, y);
                    // A tile still reachable from above waits to be filled by falling rather than
                    // by a neighbour.
                    if (IsFedFromAbove(target))
                    {
                        continue;
                    }

                    var left = new GridPosition(x - 1, y - 1);
                    var right = new GridPosition(x + 1, y - 1);

                    // The left diagonal (x - 1, y - 1) goes first; the right one is used only when
                    // the left cannot move.
                    if (CanMovePiece(left))
                    {
                        MovePiece(left, target, false, tick);
                        boardChanged = true;
                    }
                    else if (CanMovePiece(right))
                    {
                        MovePiece(right, target, false, tick);
                        boardChanged = true;
                    }
                }
            }
            return boardChanged;
        }

        /// <summary>
        /// Walks up from the position through empty tiles, via teleport entrances where present. A
        /// spawner or a falling piece means yes; the board edge or a blocked tile means no.
        /// </summary>
        private bool IsFedFromAbove(GridPosition position)
        {
            var visited = new HashSet<GridPosition>();
            // If a teleport loop leads back to a tile already checked, the walk ends with false.
            while (visited.Add(position))
            {
                if (_logicalBoard.GetTileAtPosition(position.x, position.y).isSpawner)
                {
                    return true;
                }

                GridPosition source;
                if (!_teleportInByOut.TryGetValue(position, out source))
                {
                    source = new GridPosition(position.x, position.y - 1);
                }

                if (LogicalBoard.IsOutOfBounds(source))
                {
                    return false;
                }

                if (IsFallingPiece(source))
                {
                    return true;
                }

                if (!IsEmptyTile(source.x, source.y))
                {
                    return false;
                }

                position = source;
            }
            return false;
        }

        private bool IsEmptyTile(int x, int y)
        {
            Tile tile = _logicalBoard.GetTileAtPosition(x, y);
            return tile.layers[Match3Constants.MATCHABLE_LAYER] == Match3Constants.EMPTY_TILE
                && tile.layers[Match3Constants.CHAIN_LAYER] == Match3Constants.EMPTY_TILE;
        }

        private bool CanMovePiece(GridPosition position)
        {
            return !LogicalBoard.IsOutOfBounds(position) && !_movedThisTick.Contains(position) && IsFallingPiece(position);
        }

        /// <summary>
        /// True only for an unchained piece whose id is known to the piece config and has gravity
        /// set.
        /// </summary>
        private bool IsFallingPiece(GridPosition position)
        {
            Tile tile = _logicalBoard.GetTileAtPosition(position.x, position.y);
            int pieceId = tile.layers[Match3Constants.MATCHABLE_LAYER];
            if (pieceId == Match3Constants.EMPTY_TILE || tile.layers[Match3Constants.CHAIN_LAYER] != Match3Constants.EMPTY_TILE)
            {
                return false;
            }

            PieceConfigEntry pieceConfig;
            return _pieceConfig.knownPieces.TryGetValue(pieceId, out pieceConfig) && pieceConfig.gravity;
        }

        private void MovePiece(GridPosition from, GridPosition to, bool teleported, int tick)
        {
            int pieceId = _logicalBoard.GetPieceIdAtPosition(from);
            _logicalBoard.SetPiece(to.x, to.y, Match3Constants.MATCHABLE_LAYER, pieceId);
            _logicalBoard.SetPiece(from.x, from.y, Match3Constants.MATCHABLE_LAYER, Match3Constants.EMPTY_TILE);

            GravityPath gravityPath;
            // A moving piece brings its path along: the entry is rekeyed from the old tile to the
            // new one, and the path keeps the tick of the first move.
            if (_movingPieces.TryGetValue(from, out gravityPath))
            {
                _movingPieces.Remove(from);
            }
            else
            {
                gravityPath = new GravityPath(from, tick);
            }

            gravityPath.AddPosition(to, teleported);
            _movingPieces[to] = gravityPath;
            _movedThisTick.Add(to);
        }

        /// <summary>
        /// The path starts one row above the spawner, which for a spawner in row 0 is off the board
        /// at y = -1.
        /// </summary>
        private void SpawnPiece(GridPosition spawnerPosition, int tick)
        {
            int pieceId = GetSpawnPieceId(spawnerPosition.x, spawnerPosition.y);
            _logicalBoard.IncrementPieceCounter(pieceId);
            _logicalBoard.SetPiece(spawnerPosition.x, spawnerPosition.y, Match3Constants.MATCHABLE_LAYER, pieceId);

            var gravityPath = new GravityPath(new GridPosition(spawnerPosition.x, spawnerPosition.y - 1), tick);
            gravityPath.AddPosition(spawnerPosition);
            _movingPieces[spawnerPosition] = gravityPath;
            _movedThisTick.Add(spawnerPosition);
        }

        /// <summary>
        /// Tries up to 20 spawner draws against CanSpawnPiece, then logs a warning and uses the
        /// fallback, which CanSpawnPiece never checks.
        /// </summary>
        private int GetSpawnPieceId(int x, int y)
        {
            for (int attempt = 0; attempt < MAX_SPAWN_ATTEMPTS; attempt++)
            {
                int pieceId = _spawnerManager.Spawn(x, y);
                if (CanSpawnPiece(pieceId, x, y))
                {
                    return pieceId;
                }
            }

            FendaDex.FenleLix.LogWarning(string.Format("GravityController: no valid piece from spawner ({0}, {1})", x, y));
            return GetFallbackPieceId();
        }

        /// <summary>
        /// Unknown ids are refused and non-vanishing pieces always pass. A vanishing piece also
        /// needs a drink spawner or no spawner here, a piece counter below its maximum and, when
        /// there is a collect goal, collected plus on-board count below the goal.
        /// </summary>
        private bool CanSpawnPiece(int pieceId, int x, int y)
        {
            PieceConfigEntry pieceConfig;
            if (!_pieceConfig.knownPieces.TryGetValue(pieceId, out pieceConfig))
            {
                return false;
            }

            if (!pieceConfig.vanish)
            {
                return true;
            }

            Spawner spawner = _spawnerManager.GetSpawner(x, y);
            if (spawner != null && !spawner.SpawnsDrink)
            {
                return false;
            }

            if (_logicalBoard.IsPieceCounterAtMaxCount(pieceId))
            {
                return false;
            }

            // Goal 5 with 3 collected and 2 on board gives 5 < 5, so it is refused; with 1 on
            // board it gives 4 < 5, so it is accepted. A negative count reads as 0.
            int goal = _goalsManager.GetPieceCollectGoal(pieceId);
            if (goal > 0)
            {
                int onBoard = UnityEngine.Mathf.Max(_logicalBoard.GetPieceCount(pieceId), 0);
                return _goalsManager.GetNumberOfCollectedPieces(pieceId) + onBoard < goal;
            }

            return true;
        }

        /// <summary>
        /// Takes the first stage probability entry with a positive chance that is a known basic
        /// piece and neither vanishing nor a bubble; otherwise a random basic piece.
        /// </summary>
        private int GetFallbackPieceId()
        {
            foreach (PieceProbabilityEntry entry in _logicalBoard.GetLoadedStageConfig().piecesProbability)
            {
                PieceConfigEntry pieceConfig;
                if (entry.probability > 0 && _pieceConfig.knownPieces.TryGetValue(entry.pieceId, out pieceConfig)
                    && pieceConfig.isBasic && !pieceConfig.vanish && !pieceConfig.isBubble)
                {
                    return entry.pieceId;
                }
            }

            return _pieceConfig.GetRandomBasicPieceId();
        }

        /// <summary>
        /// For each moved piece that now holds juice, reports its final tile and its path's start,
        /// bottom rows first; juice that did not move this run is not reported.
        /// </summary>
        private void UpdateDrinksProgress()
        {
            int juiceId = _pieceConfig.JuiceId;
            var drinkPaths = path.Where(pair => _logicalBoard.GetPieceIdAtPosition(pair.Key) == juiceId)
                                 .OrderByDescending(pair => pair.Key.y);

            foreach (var pair in drinkPaths)
            {
                Match3Statistics.Instance.DrinkGoalProgress.UpdateDrinkPosition(pair.Key, pair.Value.GetStartPosition());
            }
        }
    }
}
