/*
 * Plays a stage automatically on a logical board, with no visuals, and reports the result as an
 * AutomaticPlayerOutput. Init must run first to store the stage, run settings, profile and pieces
 * config. Play is a coroutine that builds the board and its helpers, applies pre-game boosters,
 * then runs one turn per frame until the goals are done, a bubble escapes, moves run out or
 * shuffles repeat too often. Each turn tries every right and down swap on the live board, saving
 * the board state first and restoring it after each test. It scores each swap from the profile
 * weights and picks one by the intelligence setting. The chosen swap is then applied for real, and
 * cascades, gravity and bubble updates run until the board settles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FendaDex;
using UnityEngine;
using Valroren.Analytics;

namespace Match3.StageEditor
{
    public class AIMatch3Controller : MonoBehaviour
    {
        #region Public Attributes

        /// <summary>
        /// Set only by FinishGame, so it stays null until Play's loop ends the game.
        /// </summary>
        public AutomaticPlayerOutput Output { get; private set; }

        #endregion

        #region Private Attributes

        /// <summary>
        /// One candidate swap from a cell to its right or lower neighbour, with the score ScoreMove
        /// gave it during simulation.
        /// </summary>
        private struct AIMove
        {
            public GridPosition from;
            public GridPosition to;
            public float score;
        }

        /// <summary>
        /// Added once to the move counter before play when the settings enable pre-game extra
        /// moves.
        /// </summary>
        private const int PRE_GAME_EXTRA_MOVES = 5;
        /// <summary>
        /// Granted at most once, by TryUseExtraMoves, when moves run out and UseMoreMoves is on.
        /// </summary>
        private const int END_GAME_EXTRA_MOVES = 10;
        /// <summary>
        /// Limit on whole-board match passes after one move or shuffle; past it CheckAllBoard
        /// throws rather than looping forever.
        /// </summary>
        private const int MAX_CASCADES_PER_MOVE = 200;
        /// <summary>
        /// A destroyed bubble in a vanish point's column whose y is from the vanish y up to this
        /// many more counts as dangerous and scores double.
        /// </summary>
        private const int BUBBLE_DANGER_ROWS = 2;
        /// <summary>
        /// Base score for each destroyed piece that has a config entry, so moves that destroy more
        /// pieces rank higher when the profile weights tie.
        /// </summary>
        private const float DESTROYED_PIECE_SCORE = 0.1f;
        /// <summary>
        /// Moves within this margin of the best score count as tied, and one of them is picked at
        /// random.
        /// </summary>
        private const float SAME_SCORE_TOLERANCE = 0.001f;
        /// <summary>
        /// Goal name given to the treasure goal entry in FinishGame's output.
        /// </summary>
        private const string TREASURE_GOAL_NAME = "Seahorse";

        /// <summary>
        /// Only right and down are tried, so each adjacent pair is tested once; left and up would
        /// repeat the same swaps from the other cell.
        /// </summary>
        private static readonly Direction[] swapDirections = { Direction.Right, Direction.Down };

        private StageConfig _stageConfig;
        private RunSettings _settings;
        private AutomaticPlayerProfile _profile;
        private PieceConfig _pieceConfig;

        private LogicalBoard _logicalBoard;
        private GoalsManager _goalsManager;
        private SpawnerManager _spawnerManager;
        private GravityController _gravityController;
        private BubbleController _bubbleController;
        private BalancingAnalyzer _balancingAnalyzer;

        private Match3GameState _gameState;
        /// <summary>
        /// Cells that held the juice piece at the last SaveGameState, used to score drinks moved
        /// down.
        /// </summary>
        private List<GridPosition> _drinkPositions;
        /// <summary>
        /// These lists are reused every turn and filled through ref parameters by the board calls,
        /// so their contents hold only for the most recent call.
        /// </summary>
        private List<MatchHint> _matchHints;
        private List<AIMove> _moves;
        private List<ShuffleInfo> _shuffleData;
        private List<DestroyedPiece> _destroyedPieces;
        private List<Piece> _instantiatePieces;
        private List<int> _discoveredTreasures;

        /// <summary>
        /// Moves left: it starts at the stage's numberOfMoves and can gain both pre-game and
        /// end-game extras.
        /// </summary>
        private int _moveCounter;
        /// <summary>
        /// Moves actually played; unlike _moveCounter it never gains extras.
        /// </summary>
        private int _movesUsed;
        private int _shuffles;
        /// <summary>
        /// Shuffles since the last played move; reaching SHUFFLES_TO_GAMEOVER loses the game.
        /// </summary>
        private int _shufflesInARow;
        private int _specialPiecesCreated;
        /// <summary>
        /// Moves after which the balancing analyzer reported activation; used only in the final log
        /// line.
        /// </summary>
        private int _easyZoneMoves;
        /// <summary>
        /// Makes sure the end-game extra moves are granted at most once per game.
        /// </summary>
        private bool _extraMovesUsed;
        /// <summary>
        /// Set by each played move so that CheckAllBoard advances bubbles once after the cascades
        /// settle; Shuffle never sets it.
        /// </summary>
        private bool _shouldUpdateBubbles;
        /// <summary>
        /// Set when a bubble is on a vanish tile; Play's next pass ends the game as lost unless
        /// every goal is already complete.
        /// </summary>
        private bool _bubbleEscaped;
        /// <summary>
        /// True only while a swap is being tested, so special pieces created then are not counted.
        /// </summary>
        private bool _isSimulating;

        #endregion

        #region Game Flow

        /// <summary>
        /// Only stores the settings and allocates the buffers; the board is built later by Play. A
        /// missing profile falls back to a fresh default instance, while a failed config load is
        /// only logged and then makes Play throw.
        /// </summary>
        public void Init(StageConfig stageConfig, RunSettings settings)
        {
            _stageConfig = stageConfig;
            _settings = settings;
            _profile = settings.PlayerProfile;

            if (_profile == null)
            {
                FenleLix.LogWarning("AIMatch3Controller: no player profile, using the default weights");
                _profile = ScriptableObject.CreateInstance<AutomaticPlayerProfile>();
            }

            _pieceConfig = Resources.Load<PieceConfig>(Match3Constants.PIECES_CONFIG_PATH);
            if (_pieceConfig == null)
            {
                FenleLix.LogError("AIMatch3Controller: pieces config failed to load!");
            }

            _gameState = new Match3GameState();
            _drinkPositions = new List<GridPosition>();
            _matchHints = new List<MatchHint>();
            _moves = new List<AIMove>();
            _shuffleData = new List<ShuffleInfo>();
            _destroyedPieces = new List<DestroyedPiece>();
            _instantiatePieces = new List<Piece>();
            _discoveredTreasures = new List<int>();
        }

        /// <summary>
        /// After setup the coroutine yields once, then each loop pass plays one move or one shuffle
        /// and yields a frame. The end checks run in a fixed order, so completing every goal wins
        /// even on the pass where a bubble escaped or the moves reached zero.
        /// </summary>
        public IEnumerator Play()
        {
            if (_stageConfig == null || _pieceConfig == null)
            {
                throw new InvalidOperationException("AIMatch3Controller: Init must be given a stage and the pieces config must load before Play");
            }

            InitBoard();
            ActivatePreGameBoosters();

            yield return null;

            while (true)
            {
                if (_goalsManager.AreAllGoalsCompleted())
                {
                    FinishGame(true);
                    yield break;
                }

                if (_bubbleEscaped)
                {
                    FinishGame(false);
                    yield break;
                }

                // With no moves left, the one-time extra moves are tried before losing, and the
                // game continues if they were granted.
                if (_moveCounter <= 0 && !TryUseExtraMoves())
                {
                    FinishGame(false);
                    yield break;
                }

                // The hints only decide whether to search; the move list itself comes from
                // simulating every swap in FindMoves.
                _logicalBoard.GetMatchHints(ref _matchHints);
                if (_matchHints.Count > 0)
                {
                    FindMoves();
                }
                else
                {
                    _moves.Clear();
                }

                // A found move resets the shuffle streak; with no moves the board is shuffled,
                // until the streak reaches the game-over limit.
                if (_moves.Count > 0)
                {
                    _shufflesInARow = 0;
                    PlayMove(ChooseMove());
                }
                else if (_shufflesInARow >= Match3Constants.SHUFFLES_TO_GAMEOVER)
                {
                    FinishGame(false);
                    yield break;
                }
                else
                {
                    Shuffle();
                }

                yield return null;
            }
        }

        /// <summary>
        /// Applies the chosen swap for real with the same CheckMatchOnSwap the simulation used,
        /// then spends a move, counts goals, may trigger balancing, drops pieces and resolves
        /// cascades. The throw guards the expectation that a swap which matched in simulation
        /// matches again on the same restored board.
        /// </summary>
        private void PlayMove(AIMove move)
        {
            var p1 = new Piece(move.from.x, move.from.y, _logicalBoard.GetPieceIdAtPosition(move.from));
            var p2 = new Piece(move.to.x, move.to.y, _logicalBoard.GetPieceIdAtPosition(move.to));

            if (!_logicalBoard.CanSwap(p1, p2) ||
                !_logicalBoard.CheckMatchOnSwap(p1, p2, ref _destroyedPieces, ref _instantiatePieces, ref _discoveredTreasures))
            {
                throw new InvalidOperationException(string.Format("AIMatch3Controller: the chosen swap {0} -> {1} makes no match", move.from, move.to));
            }

            _shouldUpdateBubbles = true;
            _movesUsed++;
            _moveCounter--;

            UpdateGoals();
            // Balancing is checked with the counter already decremented; each true result only
            // adds to the logged easy-zone count.
            if (_balancingAnalyzer.TryActivateDynamicBalancing(_moveCounter))
                _easyZoneMoves++;
            _gravityController.ApplyGravity();

            CheckAllBoard();
        }

        /// <summary>
        /// Loops until the board is stable. It first resolves whole-grid matches, each followed by
        /// goal counting and gravity. Only when no matches remain does it run one bubble update, if
        /// a move asked for it; that update can form new matches, so the loop restarts. A bubble
        /// already on a vanish tile ends the call early and flags the loss instead of updating
        /// bubbles.
        /// </summary>
        private void CheckAllBoard()
        {
            int cascades = 0;
            while (true)
            {
                if (_logicalBoard.CheckMatchOnWholeGrid(ref _destroyedPieces, ref _instantiatePieces, ref _discoveredTreasures))
                {
                    cascades++;
                    // For example, the 201st matching pass in one call throws, so a board that
                    // keeps refilling into matches cannot hang the coroutine.
                    if (cascades > MAX_CASCADES_PER_MOVE)
                    {
                        throw new InvalidOperationException("AIMatch3Controller: the board did not stabilize");
                    }

                    UpdateGoals();
                    _gravityController.ApplyGravity();
                    continue;
                }

                // The flag is cleared before the update, so bubbles advance at most once per call
                // even though the loop goes on to resolve any matches they form.
                if (_shouldUpdateBubbles && Match3Controller.HasBubbles(_logicalBoard))
                {
                    _shouldUpdateBubbles = false;

                    if (Match3Controller.IsAnyBubbleOnVanishTile(_logicalBoard))
                    {
                        _bubbleEscaped = true;
                        return;
                    }

                    _bubbleController.UpdateBubbles();
                    continue;
                }

                // Also cleared when the board has no bubbles, so the request does not carry over
                // into a later shuffle's CheckAllBoard.
                _shouldUpdateBubbles = false;
                return;
            }
        }

        /// <summary>
        /// Counts the shuffle in both the streak and the total, reshuffles the board and resolves
        /// any matches the new layout forms; no move is spent.
        /// </summary>
        private void Shuffle()
        {
            _shufflesInARow++;
            _shuffles++;

            _logicalBoard.AutoShuffle(ref _shuffleData);
            CheckAllBoard();
        }

        /// <summary>
        /// Grants END_GAME_EXTRA_MOVES, so 0 moves left becomes 10, but only if the settings allow
        /// it and it has not happened yet this game.
        /// </summary>
        private bool TryUseExtraMoves()
        {
            if (!_settings.UseMoreMoves || _extraMovesUsed)
            {
                return false;
            }

            _extraMovesUsed = true;
            _moveCounter += END_GAME_EXTRA_MOVES;
            return true;
        }

        /// <summary>
        /// Passes the latest destroyed pieces and discovered treasures to the goals and the
        /// statistics. It is called after every real match pass and never during simulation.
        /// </summary>
        private void UpdateGoals()
        {
            _goalsManager.UpdateGoals(_destroyedPieces, _discoveredTreasures);
            Match3Statistics.Instance.CountDestroyedPieces(_destroyedPieces, _pieceConfig.JuiceId);
        }

        /// <summary>
        /// Builds the output from the collect goals, plus a treasure goal entry when the stage has
        /// a treasure goal. DrinkGoalStatus is the goal whose id equals the juice id; List.Find
        /// gives the type's default value when no goal has that id.
        /// </summary>
        private void FinishGame(bool won)
        {
            var goals = new List<GoalStatus>();
            _goalsManager.GetCollectGoalsStatus(ref goals);

            CollectGoalState treasureGoal = _goalsManager.GetTreasureCollectGoalStatus();
            if (treasureGoal.goal > 0)
            {
                goals.Add(new GoalStatus
                {
                    goalName = TREASURE_GOAL_NAME,
                    goal = treasureGoal.goal,
                    collected = treasureGoal.collected,
                    GoalId = treasureGoal.id
                });
            }

            Output = new AutomaticPlayerOutput
            {
                moves = _movesUsed,
                movesLeft = _moveCounter,
                goals = goals,
                specialPiecesCreated = _specialPiecesCreated,
                shuffles = _shuffles,
                won = won,
                DrinkGoalStatus = goals.Find(goal => goal.GoalId == _pieceConfig.JuiceId)
            };

            FenleLix.Log(string.Format("AIMatch3Controller: {0} {1} in {2} moves ({3} left), {4} special pieces, {5} shuffles, {6} moves in the easy zone",
                _stageConfig.name, won ? "won" : "lost", _movesUsed, _moveCounter, _specialPiecesCreated, _shuffles, _easyZoneMoves));
        }

        #endregion

        #region Move Choice

        /// <summary>
        /// Saves the board once, then tries each in-bounds right and down swap from every cell.
        /// Each simulation restores the board, so every candidate is scored from the same starting
        /// state. For example, a 9 by 9 board gives up to 144 swaps: 72 horizontal and 72 vertical.
        /// </summary>
        private void FindMoves()
        {
            _moves.Clear();
            SaveGameState();

            for (int x = 0; x < LogicalBoard.cols; x++)
            {
                for (int y = 0; y < LogicalBoard.rows; y++)
                {
                    var from = new GridPosition(x, y);
                    foreach (Direction direction in swapDirections)
                    {
                        GridPosition to = from + direction;

                        float score;
                        if (!LogicalBoard.IsOutOfBounds(to) && TrySimulateMove(from, to, out score))
                        {
                            _moves.Add(new AIMove { from = from, to = to, score = score });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Intelligence is Intelligence divided by MaxIntelligence, clamped to 0..1, or 1 when the
        /// maximum is zero or less. A random roll above it picks any listed move; otherwise a
        /// random move is taken from those tied for best. At 1 a roll can never exceed it, so the
        /// best move is always chosen.
        /// </summary>
        private AIMove ChooseMove()
        {
            float intelligence = _settings.MaxIntelligence > 0 ? Mathf.Clamp01(_settings.Intelligence / _settings.MaxIntelligence) : 1f;
            if (UnityEngine.Random.value > intelligence)
            {
                return _moves[UnityEngine.Random.Range(0, _moves.Count)];
            }

            float bestScore = float.MinValue;
            foreach (AIMove move in _moves)
            {
                bestScore = Mathf.Max(bestScore, move.score);
            }

            // For example, a best score of 2.5 keeps every move scoring at least 2.499, so float
            // rounding does not split moves with equal scores.
            List<AIMove> bestMoves = _moves.FindAll(move => move.score >= bestScore - SAME_SCORE_TOLERANCE);
            return bestMoves[UnityEngine.Random.Range(0, bestMoves.Count)];
        }

        /// <summary>
        /// Tests one swap by running the real match check on the live board, then undoes it. Empty
        /// cells and swaps that CanSwap refuses are rejected without touching the board. A swap
        /// with no match restores only its two tiles. A matching swap is scored from the match
        /// buffers before the full restore overwrites the board.
        /// </summary>
        private bool TrySimulateMove(GridPosition from, GridPosition to, out float score)
        {
            score = 0;

            int fromId = _logicalBoard.GetPieceIdAtPosition(from);
            int toId = _logicalBoard.GetPieceIdAtPosition(to);
            if (fromId == Match3Constants.EMPTY_TILE || toId == Match3Constants.EMPTY_TILE)
            {
                return false;
            }

            var p1 = new Piece(from.x, from.y, fromId);
            var p2 = new Piece(to.x, to.y, toId);
            if (!_logicalBoard.CanSwap(p1, p2))
            {
                return false;
            }

            // The flag covers only the match check, so any special piece that this test swap
            // creates is not counted as a played one.
            _isSimulating = true;
            bool matched = _logicalBoard.CheckMatchOnSwap(p1, p2, ref _destroyedPieces, ref _instantiatePieces, ref _discoveredTreasures);
            _isSimulating = false;

            if (!matched)
            {
                RestoreTile(from.x, from.y);
                RestoreTile(to.x, to.y);
                return false;
            }

            score = ScoreMove(from, to, fromId, toId);

            // Reverses the counter changes of the test match: destroyed pieces are counted back in
            // and created pieces are counted back out.
            foreach (DestroyedPiece destroyed in _destroyedPieces)
            {
                _logicalBoard.IncrementPieceCounter(destroyed.piece.id);
            }
            foreach (Piece instantiated in _instantiatePieces)
            {
                _logicalBoard.DecrementPieceCounter(instantiated.id);
            }

            RestoreGameState();

            // Runs for every matching test swap that moves a juice piece, reporting its from and
            // to cells to the drink progress tracker once the board is restored.
            DrinkGoalProgress drinkGoalProgress = Match3Statistics.Instance.DrinkGoalProgress;
            if (fromId == _pieceConfig.JuiceId)
            {
                drinkGoalProgress.UpdateDrinkPosition(from, to);
            }
            else if (toId == _pieceConfig.JuiceId)
            {
                drinkGoalProgress.UpdateDrinkPosition(to, from);
            }

            return true;
        }

        /// <summary>
        /// Sums profile weights over what the test match did. Each known destroyed piece gives 0.1,
        /// plus goal and special weights, plus one of chain, grass or treasure, bubble or box,
        /// chosen by its layer and config. Created specials, discovered treasures and drinks pushed
        /// down add more. For example, destroying three plain pieces of a pending goal colour with
        /// a goal weight of 1 scores 3 × (0.1 + 1) = 3.3.
        /// </summary>
        private float ScoreMove(GridPosition from, GridPosition to, int fromId, int toId)
        {
            float score = 0;

            foreach (DestroyedPiece destroyed in _destroyedPieces)
            {
                PieceConfigEntry config;
                // Pieces missing from the config add nothing at all, not even the base score.
                if (!_pieceConfig.knownPieces.TryGetValue(destroyed.piece.id, out config))
                {
                    continue;
                }

                score += DESTROYED_PIECE_SCORE;

                if (IsPendingGoal(config))
                {
                    score += _profile.goal;
                }

                if (config.special)
                {
                    score += _profile.specials;
                }

                if (destroyed.layer == Match3Constants.CHAIN_LAYER)
                {
                    score += _profile.chain;
                }
                else if (destroyed.layer == Match3Constants.GRASS_LAYER)
                {
                    // Grass on a cell in the treasure map saved by SaveGameState scores the
                    // treasure weight instead of the grass weight.
                    bool overTreasure = _gameState.treasureMap.ContainsKey(new GridPosition(destroyed.piece.x, destroyed.piece.y));
                    score += overTreasure ? _profile.treasure : _profile.grass;
                }
                else if (config.isBubble)
                {
                    // The bubble weight is scaled by the danger, which is 1, or 2 near a vanish
                    // point.
                    score += _profile.bubbleAware * GetBubbleDanger(destroyed.piece);
                }
                else if (!config.matchable && !config.vanish)
                {
                    // Any remaining piece that neither matches nor vanishes counts as a box.
                    score += _profile.box;
                }
            }

            foreach (Piece instantiated in _instantiatePieces)
            {
                if (_pieceConfig.isSpecial(instantiated.id))
                {
                    score += _profile.specials;
                }
            }

            // Each treasure the match reported as discovered adds one treasure weight.
            score += _profile.treasure * _discoveredTreasures.Count;
            score += _profile.juice * CountDrinksMovedDown(from, to, fromId, toId);

            return score;
        }

        /// <summary>
        /// A piece serves a pending goal by its own id. A bubble also serves the general bubble
        /// goal or its matchableId's goal, and a matchable piece also serves its matchableId's
        /// goal.
        /// </summary>
        private bool IsPendingGoal(PieceConfigEntry config)
        {
            if (IsPendingGoal(config.id))
            {
                return true;
            }

            if (config.isBubble)
            {
                return IsPendingGoal(_pieceConfig.generalBubbleId) || IsPendingGoal(config.matchableId);
            }

            return config.matchable && IsPendingGoal(config.matchableId);
        }

        private bool IsPendingGoal(int goalId)
        {
            // -1 means no id. A goal is pending while the collected count is below the target, so
            // 4 of 5 is pending and 5 of 5 is not.
            return goalId != -1 && _goalsManager.GetNumberOfCollectedPieces(goalId) < _goalsManager.GetPieceCollectGoal(goalId);
        }

        /// <summary>
        /// For example, a vanish point at (3, 0) makes a bubble at (3, 2) score 2 and one at (3, 3)
        /// or (4, 1) score 1.
        /// </summary>
        private int GetBubbleDanger(Piece bubble)
        {
            foreach (GridPosition vanishPoint in _logicalBoard.bubbleVanishPoints)
            {
                if (vanishPoint.x == bubble.x && bubble.y >= vanishPoint.y && bubble.y - vanishPoint.y <= BUBBLE_DANGER_ROWS)
                {
                    return 2;
                }
            }
            return 1;
        }

        /// <summary>
        /// Counts saved juice cells that move toward a larger y. Either the swap itself moves the
        /// juice to a larger y, or the match destroys a matchable piece in the same column at a
        /// larger y. Each juice cell counts at most once.
        /// </summary>
        private int CountDrinksMovedDown(GridPosition from, GridPosition to, int fromId, int toId)
        {
            int drinks = 0;
            foreach (GridPosition drink in _drinkPositions)
            {
                bool swappedDown = drink == from && to.y > from.y || drink == to && from.y > to.y;
                if (swappedDown || _destroyedPieces.Exists(destroyed => destroyed.layer == Match3Constants.MATCHABLE_LAYER &&
                                                                        destroyed.piece.x == drink.x && destroyed.piece.y > drink.y))
                {
                    drinks++;
                }
            }
            return drinks;
        }

        #endregion

        #region Game State

        /// <summary>
        /// Copies everything RestoreGameState puts back, instead of holding references: each tile's
        /// flags and layers, the special and bubble position sets, the treasure lists and map, and
        /// the piece counter values. It also records where juice pieces sit, for drink scoring.
        /// </summary>
        private void SaveGameState()
        {
            var tiles = new Tile[LogicalBoard.cols, LogicalBoard.rows];
            _drinkPositions.Clear();

            for (int x = 0; x < LogicalBoard.cols; x++)
            {
                for (int y = 0; y < LogicalBoard.rows; y++)
                {
                    Tile tile = _logicalBoard.GetTileAtPosition(x, y);
                    var savedTile = new Tile
                    {
                        x = tile.x,
                        y = tile.y,
                        isSpawner = tile.isSpawner,
                        isBubbleSpawner = tile.isBubbleSpawner,
                        isVanishTile = tile.isVanishTile,
                        isBubbleVanishTile = tile.isBubbleVanishTile,
                        hasDefaultPiece = tile.hasDefaultPiece
                    };
                    // The layers go into the new tile's own array; sharing the live array would
                    // let simulated matches overwrite the snapshot.
                    Array.Copy(tile.layers, savedTile.layers, tile.layers.Length);
                    tiles[x, y] = savedTile;

                    if (tile.layers[Match3Constants.MATCHABLE_LAYER] == _pieceConfig.JuiceId)
                    {
                        _drinkPositions.Add(new GridPosition(x, y));
                    }
                }
            }

            _gameState.tiles = tiles;
            _gameState.specialPieces = new HashSet<GridPosition>(_logicalBoard.GetSpecialPiecesInBoard());
            _gameState.bubblePieces = new HashSet<GridPosition>(_logicalBoard.GetBubblePiecesInBoard());
            _gameState.treasures = _logicalBoard.GetTreasures().ConvertAll(treasure => new List<GridPosition>(treasure));
            _gameState.treasureMap = new Dictionary<GridPosition, int>(_logicalBoard.GetTreasuresMap());
            _gameState.pieceCounters = new Dictionary<int, PieceCounter>();
            foreach (KeyValuePair<int, PieceCounter> counter in _logicalBoard.GetPieceCounters())
            {
                _gameState.pieceCounters.Add(counter.Key, new PieceCounter { actualCount = counter.Value.actualCount, maxCount = counter.Value.maxCount });
            }
        }

        /// <summary>
        /// Puts back every tile, then the board's special, bubble, treasure and piece counter
        /// records from the last SaveGameState.
        /// </summary>
        private void RestoreGameState()
        {
            for (int x = 0; x < LogicalBoard.cols; x++)
            {
                for (int y = 0; y < LogicalBoard.rows; y++)
                {
                    RestoreTile(x, y);
                }
            }

            _logicalBoard.SetSpecialPiecesInBoard(_gameState.specialPieces);
            _logicalBoard.SetBubblePiecesInBoard(_gameState.bubblePieces);
            _logicalBoard.SetTreasureMap(_gameState.treasures, _gameState.treasureMap);
            _logicalBoard.SetPieceCounter(_gameState.pieceCounters);
        }

        /// <summary>
        /// Matchable and chain layers are written through SetPiece, while the grass and treasure
        /// layers and the default-piece flag are written straight into the tile.
        /// </summary>
        private void RestoreTile(int x, int y)
        {
            Tile savedTile = _gameState.tiles[x, y];
            Tile tile = _logicalBoard.GetTileAtPosition(x, y);

            _logicalBoard.SetPiece(x, y, Match3Constants.MATCHABLE_LAYER, savedTile.layers[Match3Constants.MATCHABLE_LAYER]);
            _logicalBoard.SetPiece(x, y, Match3Constants.CHAIN_LAYER, savedTile.layers[Match3Constants.CHAIN_LAYER]);
            tile.layers[Match3Constants.GRASS_LAYER] = savedTile.layers[Match3Constants.GRASS_LAYER];
            tile.layers[Match3Constants.TREASURE_LAYER] = savedTile.layers[Match3Constants.TREASURE_LAYER];
            tile.hasDefaultPiece = savedTile.hasDefaultPiece;
        }

        #endregion

        #region Setup

        /// <summary>
        /// Reuses a LogicalBoard already on this object or adds one, then builds the helpers in
        /// dependency order. Goals need the board, the spawner needs the goals, and balancing and
        /// gravity need all three. OnSpecialPieceCreated is subscribed to the board's destroyer
        /// here.
        /// </summary>
        private void InitBoard()
        {
            _logicalBoard = GetComponent<LogicalBoard>();
            if (_logicalBoard == null)
            {
                _logicalBoard = gameObject.AddComponent<LogicalBoard>();
            }
            _logicalBoard.Init(_pieceConfig, _stageConfig);
            _logicalBoard.GetDestroyer().OnSpecialPieceCreated += OnSpecialPieceCreated;

            _goalsManager = new GoalsManager();
            _goalsManager.Init(_stageConfig, _logicalBoard);

            _spawnerManager = new SpawnerManager();
            _spawnerManager.Init(_logicalBoard);
            _spawnerManager.SetGoalsManager(_goalsManager);

            _balancingAnalyzer = new BalancingAnalyzer(_logicalBoard, _goalsManager, _spawnerManager);
            _gravityController = new GravityController(_logicalBoard, _spawnerManager, _goalsManager);

            _bubbleController = new BubbleController();
            _bubbleController.Init(_logicalBoard);

            // Drink progress is tracked only when the stage's juice collect goal is above zero;
            // otherwise it is disabled.
            int drinkGoal = _goalsManager.GetPieceCollectGoal(_pieceConfig.JuiceId);
            if (drinkGoal > 0)
            {
                Match3Statistics.Instance.InitDrinkProgress(drinkGoal, new Match3BoardGraph(_stageConfig));
            }
            else
            {
                Match3Statistics.Instance.DrinkGoalProgress.Disable();
            }

            _moveCounter = _stageConfig.numberOfMoves;
        }

        /// <summary>
        /// Applies the boosters in order: extra moves, then a line or column piece (a 50/50 choice)
        /// and an area piece, then a rainbow. All pieces are drawn from one shared candidate list,
        /// so no cell is picked twice.
        /// </summary>
        private void ActivatePreGameBoosters()
        {
            if (_settings.EnablePreGameMoreMoves)
            {
                _moveCounter += PRE_GAME_EXTRA_MOVES;
            }

            List<GridPosition> candidates = _logicalBoard.GetReplaceablePiecesPositions();
            if (_settings.EnablePreGameAreaLine)
            {
                PlacePreGameSpecialPiece(candidates, UnityEngine.Random.value < 0.5f ? DestroyMethod.Line : DestroyMethod.Collumn);
                PlacePreGameSpecialPiece(candidates, DestroyMethod.Area);
            }
            if (_settings.EnablePreGameRainbow)
            {
                PlacePreGameSpecialPiece(candidates, DestroyMethod.Rainbow);
            }
        }

        /// <summary>
        /// Draws random candidates, removing each one so it is not retried, until one holds a basic
        /// piece that has a special id; -1 means it has none. If the candidates run out, it only
        /// logs a warning.
        /// </summary>
        private void PlacePreGameSpecialPiece(List<GridPosition> candidates, DestroyMethod specialType)
        {
            while (candidates.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, candidates.Count);
                GridPosition position = candidates[index];
                candidates.RemoveAt(index);

                PieceConfigEntry candidateConfig = _pieceConfig.knownPieces[_logicalBoard.GetPieceIdAtPosition(position)];
                if (!candidateConfig.isBasic)
                {
                    continue;
                }

                int specialId = specialType == DestroyMethod.Rainbow
                    ? _pieceConfig.RainbowId
                    : _pieceConfig.GetSpecialPieceId(candidateConfig.matchableId, specialType);
                if (specialId == -1)
                {
                    continue;
                }

                _logicalBoard.SetPiece(position.x, position.y, Match3Constants.MATCHABLE_LAYER, specialId);
                return;
            }

            FenleLix.LogWarning(string.Format("AIMatch3Controller: no piece to turn into a pre-game {0}", specialType));
        }

        /// <summary>
        /// Counts specials only from real moves and cascades; _isSimulating hides those made by
        /// test swaps.
        /// </summary>
        private void OnSpecialPieceCreated()
        {
            if (!_isSimulating)
            {
                _specialPiecesCreated++;
            }
        }

        #endregion
    }
}
