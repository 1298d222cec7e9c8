/*
 * Keeps the logical state of a match-three board as a grid of tiles, each holding one piece id per
 * layer. It mirrors layer 1 into a match-checking grid that holds matchable ids and obstacle
 * flags. Init creates the collections and calls LoadBoard, which builds the tiles from the stage
 * config, fills random pieces, rerolls initial matches and sets up treasures, counters and goal
 * tallies. During play, callers ask CanSwap, then CheckMatchOnSwap or CheckMatchOnWholeGrid, which
 * hand matches to the destroyer and fill caller-owned result lists. Layer-1 writes should go
 * through SetPiece, which keeps the special and bubble sets, obstacle flags, hint cache and
 * checker grid in step with the tiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Valroren.Analytics;

namespace Match3
{
    public class LogicalBoard : MonoBehaviour
    {
        /// <summary>
        /// Pattern set whose rotations are precalculated in InitPatterns; it is loaded from
        /// Resources when none is assigned.
        /// </summary>
        public MatchPatternsConfig patternsConfig;
        /// <summary>
        /// Raised by AutoShuffle after its swaps and before the shuffable list is rebuilt.
        /// </summary>
        public Action OnShuffle;
        /// <summary>
        /// Positions of pieces AutoShuffle may move; rebuilt by UpdateShuffablePieces and emptied
        /// as AutoShuffle pairs them off.
        /// </summary>
        public List<GridPosition> shuffablePieces;

        /// <summary>
        /// Set unconditionally in Awake, and in Init only while it is still null.
        /// </summary>
        public static LogicalBoard Instance { get; private set; }

        /// <summary>
        /// Indexed [x, y]; each tile's layers array holds one piece id per layer, with -1 meaning
        /// empty. An occupied layer 0 blocks swapping, layer 1 is the playable piece, and layer 2
        /// is read for treasures and goal tallies.
        /// </summary>
        public Tile[,] tiles { get; set; }
        public PieceConfig piecesConfig { get; private set; }

        private readonly int _width = Match3Constants.BOARD_WIDTH;
        private readonly int _height = Match3Constants.BOARD_HEIGHT;
        public const int cols = Match3Constants.BOARD_WIDTH, rows = Match3Constants.BOARD_HEIGHT;

        /// <summary>
        /// Positions whose layer-1 piece is configured special; SetPiece keeps it current, and
        /// special-swap hints start from it.
        /// </summary>
        private HashSet<GridPosition> _specialPieces;

        public StageConfig stageConfig;
        /// <summary>
        /// Mirror of layer 1 holding matchable ids (-1 for none), plus obstacle flags for
        /// unswappable or covered cells; all match searches and hints run on it.
        /// </summary>
        private MatchCheckerGrid _checkerGrid;

        /// <summary>
        /// Draws from every non-vanish, non-bubble piece with positive probability.
        /// </summary>
        private DynamicWeightedRandomPiece generalPieceWeightedRandom;
        /// <summary>
        /// Draws only basic pieces with positive probability; used for tiles whose layer 0 is
        /// occupied.
        /// </summary>
        private DynamicWeightedRandomPiece basicPieceWeightedRandom;

        private LogicalDestroyer _destroyer;

        /// <summary>
        /// Positions of vanish tiles, passed by ref to the destroyer whenever vanishable pieces are
        /// processed.
        /// </summary>
        private List<GridPosition> _vanishPoints;

        /// <summary>
        /// Live count and board limit for each piece, keyed only by vanish piece ids taken from the
        /// stage probabilities.
        /// </summary>
        private Dictionary<int, PieceCounter> _pieceCounters;
        /// <summary>
        /// Live counts keyed by basic piece id but incremented through each placed piece's
        /// matchableId, so variants that share a matchableId add to the same entry.
        /// </summary>
        private Dictionary<int, int> aggregatedPieceCounter;

        /// <summary>
        /// One position list per stage treasure, in stage order; a list is emptied once its
        /// treasure is removed.
        /// </summary>
        private List<List<GridPosition>> _treasures;
        /// <summary>
        /// Maps each still-covered treasure position to its treasure index; positions leave the map
        /// as they are uncovered.
        /// </summary>
        private Dictionary<GridPosition, int> _treasureMap;

        /// <summary>
        /// Cached hints; every layer-1 SetPiece clears it, so GetMatchHints searches again only
        /// after the board changes.
        /// </summary>
        private List<MatchHint> _matchHints;

        /// <summary>
        /// Percentage threshold from the stage's dynamic balancing, compared against each piece's
        /// share of piecesWeightSum.
        /// </summary>
        private int minimumDropProbability;
        /// <summary>
        /// Sum of every probability entry, including zero, vanish and bubble entries.
        /// </summary>
        private int piecesWeightSum;

        public MultiLevelStatisticsHelper MultiLevelStatisticsHelper;
        /// <summary>
        /// Optional hook that can veto a swap or a selection before the built-in rules run.
        /// </summary>
        public ICanSwapExtension CanSwapExtension;

        public HashSet<GridPosition> bubbles { get; private set; }

        public List<GridPosition> bubbleVanishPoints { get; private set; }

        public List<GridPosition> spawnerPoints { get; private set; }
        public List<GridPosition> bubbleSpawnerPoints { get; private set; }

        public List<GridPosition> vanishPoints
        {
            get { return _vanishPoints; }
        }

        /// <summary>
        /// Ensures a pattern config exists and precalculates each pattern's rotations, so match
        /// searches can test rotated forms without computing them per search.
        /// </summary>
        private void InitPatterns()
        {
            if (patternsConfig == null)
            {
                patternsConfig = Resources.Load<MatchPatternsConfig>("Configs/Match3/Patterns/Patterns");
            }

            if (patternsConfig == null)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: Patterns Config failed to load!");
            }

            foreach (var newPattern in patternsConfig.patterns)
            {
                newPattern.PrecalculateRotations();
            }
        }

        /// <summary>
        /// Translates a layer-1 id into what the checker grid stores: a known non-matchable piece
        /// becomes -1, a known matchable piece becomes its matchableId, and -1 passes through. For
        /// example, a matchable piece whose matchableId is 3 is written as 3, so all pieces sharing
        /// matchableId 3 match each other.
        /// </summary>
        private void UpdateCheckerGrid(int x, int y, int id)
        {
            if (piecesConfig.knownPieces.ContainsKey(id))
            {
                id = !piecesConfig.knownPieces[id].matchable ? -1 : id;
                if (id != -1)
                {
                    id = piecesConfig.knownPieces[id].matchableId;
                }
            }
            else if (id != -1)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: Invalid piece id");
            }
            _checkerGrid.UpdateCell(x, y, id);
        }

        /// <summary>
        /// Rebuilds the tiles, checker grid and treasure data from stageConfig; a null argument
        /// keeps the config given to Init. It adds to the collections created in Init without
        /// clearing them, and Dictionary.Add throws if a piece id repeats in piecesProbability or a
        /// treasure position repeats across treasures.
        /// </summary>
        public void LoadBoard(StageConfig config = null)
        {
            shuffablePieces = new List<GridPosition>(16);
            Match3Statistics.Instance.Reset();

            if(config != null)
            {
                stageConfig = config;
            }

            if (stageConfig == null)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: StageConfig is not initialized!");
            }

            // Builds the weighted draws before any tile needs a random piece. They are built only
            // the first time, so later loads reuse the first stage's weights.
            LoadWeightedRandom();
            
            var stageTiles = stageConfig.fullGridTiles;
            if (stageTiles == null)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: gridTiles on Stage is null");
            }
            
            int width = _width;
            int height = _height;

            _checkerGrid = new MatchCheckerGrid(width, height, null);

            // Basic pieces get an aggregated counter starting at zero, and vanish pieces get a
            // counter capped at the entry's limitOnBoard; IncrementPieceCounter fills both as
            // pieces are placed below.
            foreach (PieceProbabilityEntry entry in stageConfig.piecesProbability)
            {
                if (piecesConfig.BasicPieces.Contains(entry.pieceId))
                {
                    aggregatedPieceCounter.Add(entry.pieceId, 0);
                }
                if (piecesConfig.knownPieces[entry.pieceId].vanish)
                {
                    PieceCounter pieceCounter = new PieceCounter
                    {
                        actualCount = 0,
                        maxCount = entry.limitOnBoard
                    };

                    _pieceCounters.Add(entry.pieceId, pieceCounter);
                }
            }

            tiles = new Tile[width, height];
            foreach (TileEntry tileEntry in stageTiles)
            {
                var newTile = new Tile();

                newTile.x = tileEntry.x;
                newTile.y = tileEntry.y;
                newTile.isSpawner = tileEntry.isSpawner;
                newTile.isBubbleSpawner = tileEntry.isBubbleSpawner;

                // Each flag adds the tile position to its list, so these lists follow the order of
                // fullGridTiles.
                if (tileEntry.isVanish)
                {
                    newTile.isVanishTile = true;
                    var newVanishPoint = new GridPosition { x = newTile.x, y = newTile.y };
                    _vanishPoints.Add(newVanishPoint);
                }

                if (tileEntry.isBubbleVanish)
                {
                    newTile.isBubbleVanishTile = true;
                    var newBubbleVanishPoint = new GridPosition { x = newTile.x , y = newTile.y};
                    bubbleVanishPoints.Add(newBubbleVanishPoint);
                }

                if (tileEntry.isSpawner)
                {
                    var newSpawnerPoint = new GridPosition { x = newTile.x , y = newTile.y};
                    spawnerPoints.Add(newSpawnerPoint);
                }
                if (tileEntry.isBubbleSpawner)
                {
                    newTile.isBubbleSpawner = true;
                    var newSpawnerPoint = new GridPosition { x = newTile.x , y = newTile.y};
                    bubbleSpawnerPoints.Add(newSpawnerPoint);
                }

                if(newTile.layers.Length != tileEntry.piecesId.Count)
                {
                    FendaDex.FenleLix.LogError("LogicalBoard: Invalid number of layers");
                }

                // An occupied layer 0 marks the cell as a covered obstacle; layer 1 is filled,
                // tracked and mirrored into the checker grid; any further layer is only stored.
                for (int i = 0; i < tileEntry.piecesId.Count; i++)
                {
                    int id = tileEntry.piecesId[i];
                    // On a non-empty tile, a -1 in layer 1 gets a random piece, drawn from basic
                    // pieces only when layer 0 is occupied. A stage-given id, or -1 on an empty
                    // tile, marks the tile as holding its default piece, which shuffles and
                    // replacements later skip.
                    if (i == 1)
                    {
                        if (id == -1 && !tileEntry.isEmpty)
                        {
                            var basic = !(tileEntry.piecesId[0] == -1);
                            id = GetRandomPieceId(basic);
                        }
                        else
                        {
                            newTile.hasDefaultPiece = true;
                        }

                        // Tiles are written directly here rather than through SetPiece, so
                        // special, bubble and obstacle tracking is done by hand in this block.
                        if (id != -1)
                        {
                            PieceConfigEntry pieceConfig = piecesConfig.knownPieces[id];
                            if (pieceConfig.special)
                            {
                                var specialPoint = new GridPosition(newTile.x, newTile.y);
                                _specialPieces.Add(specialPoint);
                            }
                            if (!pieceConfig.swappable)
                            {
                                _checkerGrid.AddObstacle(newTile.x, newTile.y);
                            }

                            if (pieceConfig.isBubble)
                            {
                                var bubblePoint = new GridPosition(newTile.x, newTile.y);
                                bubbles.Add(bubblePoint);
                            }
                        }
                        IncrementPieceCounter(id);
                        UpdateCheckerGrid(newTile.x, newTile.y, id);
                    }
                    else if (i == 0 && id != -1)
                    {
                        _checkerGrid.AddObstacle(newTile.x, newTile.y);
                    }
                    newTile.layers[i] = id;
                }

                tiles[newTile.x, newTile.y] = newTile;
            }


            // Rerolls initial matches. While the basic pattern is found, each randomly filled
            // position in the match gets a new draw, and stage-fixed positions are rewritten with
            // their current id. If a match holds only stage-fixed pieces nothing can change, so
            // the loop warns and stops; otherwise the search repeats until no match remains.
            List<GridPosition> matches = new List<GridPosition>();

            MatchPattern basicPattern = _checkerGrid.GetPatternsConfig().basicPattern;
            
            // SearchPattern returning -1 ends the loop; matches is filled by ref and cleared at
            // the end of each pass.
            while (_checkerGrid.SearchPattern(basicPattern, ref matches, -1, -1) != -1)
            {
                bool regenerate = false;
                foreach (GridPosition match in matches)
                {
                    TileEntry stageTile = stageConfig.GetGridTile(match.x, match.y);
                    int newPieceId;

                    // A stage-fixed id is written back unchanged, so only randomly filled cells
                    // can break the match.
                    if (stageTile.piecesId[1] != -1)
                    {
                        newPieceId = GetPieceIdAtPosition(match.x, match.y, 1);
                    }
                    else
                    {
                        regenerate = true;
                        bool basic = !(stageTile.piecesId[0] == -1);
                        newPieceId = GetRandomPieceId(basic);
                    }
                    // Going through SetPiece updates the checker grid before the next search, so
                    // that search sees the rerolled piece.
                    SetPiece(match.x, match.y, 1, newPieceId);
                }
                if (!regenerate)
                {
                    FendaDex.FenleLix.LogWarning("LogicalBoard: Stage contains an initial match");
                    break;
                }
                matches.Clear();
            }
            // Treasure positions are stored as floats; the cast truncates toward zero, so 2.7
            // becomes 2 and -0.5 becomes 0.
            _treasures = new List<List<GridPosition>>();
            _treasureMap = new Dictionary<GridPosition, int>();

            for (int i = 0; i < stageConfig.collectTreasures.Count; i++)
            {
                List<GridPosition> positions = new List<GridPosition>();
                var treasureEntry = stageConfig.collectTreasures[i];
                foreach (GridPositionF positionF in treasureEntry.positions)
                {
                    int x = (int)positionF.x;
                    int y = (int)positionF.y;
                    var pos = new GridPosition(x, y);
                    positions.Add(pos);

                    if (x < 0 || x >= _width)
                    {
                        FendaDex.FenleLix.LogError("LogicalBoard: Invalid x position");
                    }
                    if (y < 0 || y >= _height)
                    {
                        FendaDex.FenleLix.LogError("LogicalBoard: Invalid y position");
                    }

                    // Only positions with a layer-2 piece enter the map. A treasure whose
                    // positions all lack one is never covered, so CheckTreasureDiscovery reports
                    // it as discovered at once.
                    if (GetPieceIdAtPosition(x, y, 2) != -1)
                    {
                        _treasureMap.Add(pos, i);
                    }
                }

                _treasures.Add(positions);
            }

            // Builds the shuffable list now that all tiles exist; default pieces are skipped
            // because discardDefaultPieces is false.
            UpdateShuffablePieces();
            piecesWeightSum = stageConfig.piecesProbability.Sum(piece => piece.probability);

            MultiLevelStatisticsHelper = Match3Statistics.Instance.MultiLevelStatisticsHelper;

            // Goal tallies run last because they read layers 1 and 2 of the finished tiles.
            InitMultiLayerAnalitics();
        }

        /// <summary>
        /// Adds goal totals from the loaded tiles. First, each treasure position whose layer-2 id
        /// is one of the two grass levels adds that level (2 or 1) to the grass goal and records
        /// the position with its value. Then a full-board scan adds twig levels found on layer 2
        /// and pearl levels found on layer 1; a level-3 pearl, for example, adds 3 to PearlGoals.
        /// </summary>
        private void InitMultiLayerAnalitics()
        {
            foreach (var treasure in stageConfig.collectTreasures)
            {
                foreach (GridPositionF positionF in treasure.positions)
                {
                    var positionI = positionF.ToGridPosition();
                    var treasureBottomPiece = GetPieceIdAtPosition(positionI, 2);

                    bool generateTreasureGoal = false;
                    int grassGoal = 0;
                    switch (treasureBottomPiece)
                    {
                        case Match3Constants.GRASS_LVL_2_ID:
                            grassGoal = 2;
                            generateTreasureGoal = true;
                            break;
                        case Match3Constants.GRASS_LVL_1_ID:
                            grassGoal = 1;
                            generateTreasureGoal = true;
                            break;
                    }
                    if(generateTreasureGoal)
                    {
                        // A position listed in two treasures adds its grass level twice here.
                        MultiLevelStatisticsHelper.GrassAnalyticsHelper.GrassGoals += grassGoal;
                        MultiLevelStatisticsHelper.GrassAnalyticsHelper.TreasureGrass.Add(positionI, grassGoal);
                    }
                }   
            }
            
            for (int i = 0; i < _width; i++)
            {
                for (int j = 0; j < _height; j++)
                {
                    var treasureBottomPiece = GetPieceIdAtPosition(i, j, 2);
                    var otherPiece = GetPieceIdAtPosition(i, j, 1);

                    bool generateTreasureGoal = false;
                    int grassGoal = 0;
                    bool generateBonusGoals = false;
                    int pearlOrTwig = 0;

                    switch (treasureBottomPiece)
                    {
                        case Match3Constants.TWIG_LVL_2_ID:
                            generateTreasureGoal = true;
                            grassGoal = 2;
                            break;

                        case Match3Constants.TWIG_LVL_1_ID:
                            generateTreasureGoal = true;
                            grassGoal = 1;
                            break;
                    }

                    switch (otherPiece)
                    {
                        case Match3Constants.PEARL_LVL_3_ID:
                            generateBonusGoals = true;
                            pearlOrTwig = 3;
                            break;

                        case Match3Constants.PEARL_LVL_2_ID:
                            generateBonusGoals = true;
                            pearlOrTwig = 2;
                            break;

                        case Match3Constants.PEARL_LVL_1_ID:
                            generateBonusGoals = true;
                            pearlOrTwig = 1;
                            break;
                    }

                    if(generateTreasureGoal)
                    {
                        MultiLevelStatisticsHelper.TwigGoals += grassGoal;
                    }
                    if(generateBonusGoals)
                    {
                        MultiLevelStatisticsHelper.PearlGoals += pearlOrTwig;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the three caller-owned result lists, then lets the destroyer remove the piece at
        /// one position, applying the booster when one is given.
        /// </summary>
        public void DestroyPosition(GridPosition position, ref List<DestroyedPiece> destroyedPieces, ref List<Piece> instantiatePieces, ref List<int> discoveredTreasures, BoosterInfo.InGameBoosters booster = BoosterInfo.InGameBoosters.NONE)
        {
            destroyedPieces.Clear();
            instantiatePieces.Clear();
            discoveredTreasures.Clear();

            _destroyer.DestroyPositionWithBooster(position, ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures, booster);
        }

        /// <summary>
        /// Same contract as DestroyPosition, but for a caller-chosen set of pieces.
        /// </summary>
        public void DestroyPositions(ref List<Piece> pieces ,ref List<DestroyedPiece> destroyedPieces, ref List<Piece> instantiatePieces, ref List<int> discoveredTreasures)
        {
            destroyedPieces.Clear();
            instantiatePieces.Clear();
            discoveredTreasures.Clear();
            _destroyer.DestroyPieces(pieces, ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures);
        }

        /// <summary>
        /// Runs a full-board pass: vanishable pieces first, then every current match. It returns
        /// true when either step destroyed something, so a vanish alone still counts as a change.
        /// </summary>
        public bool CheckMatchOnWholeGrid(ref List<DestroyedPiece> destroyedPieces, ref List<Piece> instantiatePieces, ref List<int> discoveredTreasures)
        {
            List<Match> matches = new List<Match>(4);

            destroyedPieces.Clear();
            instantiatePieces.Clear();
            discoveredTreasures.Clear();

            UpdateVanishablePieces(ref destroyedPieces);
            
            _checkerGrid.FindMatches(ref matches, false);
            if (matches.Count > 0)
            {
                _destroyer.Destroy(ref matches, ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures);
            }

            if(destroyedPieces.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the swap rules in order: the extension's veto, an occupied layer 0 on either
        /// side, an unswappable piece on either side, a rainbow paired with an empty cell, and a
        /// pair in which neither piece is matchable unless one of them is the rainbow. An empty
        /// cell with id -1 counts as swappable but not matchable, so a matchable piece may still
        /// swap into an empty cell.
        /// </summary>
        public bool CanSwap(Piece p1, Piece p2)
        {
            if (CanSwapExtension != null && !CanSwapExtension.CanSwap(p1, p2))
            {
                return false;
            }

            // An occupied layer 0 on either cell forbids the swap, whatever piece lies beneath it.
            if (GetPieceIdAtPosition(p1.x, p1.y, 0) != -1)
            {
                return false;
            }
            
            if (GetPieceIdAtPosition(p2.x, p2.y, 0) != -1)
            {
                return false;
            }


            if (p1.id != -1 && !piecesConfig.knownPieces[p1.id].swappable)
            {
                return false;
            }

            if (p2.id != -1 && !piecesConfig.knownPieces[p2.id].swappable)
            {
                return false;
            }

            // && binds before ||, so this reads as a rainbow with an empty cell, or an empty cell
            // with a rainbow.
            if (p1.id == piecesConfig.RainbowId && p2.id == -1 || p1.id == -1 && p2.id == piecesConfig.RainbowId)
            {
                return false;
            }

            if (AreNotMatchable(p1, p2) && p1.id != piecesConfig.RainbowId && p2.id != piecesConfig.RainbowId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the extension can refuse a selection; without one, every piece is selectable.
        /// </summary>
        public bool CanSelectPiece(Piece p1)
        {
            if (CanSwapExtension != null && !CanSwapExtension.CanSelect(p1))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Swaps on the board first, so matches are searched on the new layout. A special swap goes
        /// straight to the destroyer; otherwise matches through either moved cell are collected.
        /// With no match, the second SwapPieces restores both cells and both Piece ids, and the
        /// method returns false.
        /// </summary>
        public bool CheckMatchOnSwap(Piece p1, Piece p2, ref List<DestroyedPiece> destroyedPieces, ref List<Piece> instantiatePieces, ref List<int> discoveredTreasures)
        {
            destroyedPieces.Clear();
            instantiatePieces.Clear();
            discoveredTreasures.Clear();

            List<Match> matches = new List<Match>(2);

            SwapPieces(p1, p2);

            // Checked before normal matches, so a rainbow or special-special pair takes the
            // two-piece destroyer call even when it also forms a line.
            if (CheckSpecialSwap(p1, p2))
            {
                _destroyer.Destroy(p1, p2, ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures);
                return true;
            }

            _checkerGrid.FindMatches(ref matches, p1.x, p1.y);
            _checkerGrid.FindMatches(ref matches, p2.x, p2.y);

            if (matches.Count > 0)
            {
                _destroyer.Destroy(ref matches, ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures);
                return true;
            }

            SwapPieces(p1, p2);

            return false;
        }

        /// <summary>
        /// True when both cells hold destructible pieces and either one destroys by the Rainbow
        /// method or both are special. An empty side or an indestructible piece never qualifies.
        /// </summary>
        private bool CheckSpecialSwap(Piece p1, Piece p2)
        {
            if (p1.id != -1 && p2.id != -1)
            {
                var p1Config = piecesConfig.knownPieces[p1.id];
                var p2Config = piecesConfig.knownPieces[p2.id];

                if (!p1Config.destructible || !p2Config.destructible)
                {
                    return false;
                }

                return p1Config.destroyMethod == DestroyMethod.Rainbow ||
                       p2Config.destroyMethod == DestroyMethod.Rainbow ||
                       p1Config.special && p2Config.special;
            }

            return false;
        }

        /// <summary>
        /// Returns the cached hints when present, ignoring numberOfHints and fullSearch in that
        /// case. Otherwise special swaps are tried first, and ordinary pattern hints are searched
        /// only when none is found. The result is copied, so the caller's list never aliases the
        /// cache.
        /// </summary>
        public void GetMatchHints(ref List<MatchHint> matchHints, int numberOfHints = 5, bool fullSearch = false)
        {
            if (_matchHints.Count == 0)
            {
                if (_specialPieces.Count > 0)
                {
                    GetSpecialMatchHints(ref _matchHints);
                }

                if (_matchHints.Count == 0)
                {
                    if (fullSearch)
                    {
                        _checkerGrid.FindAllMatchHints(ref _matchHints, numberOfHints);
                    }
                    else
                    {
                        _checkerGrid.FindMatchHints(ref _matchHints, numberOfHints);
                    }
                }
            }

            matchHints.Clear();
            matchHints.AddRange(_matchHints);
        }

        /// <summary>
        /// Picks a single hint. Each special piece not covered on layer 0 is paired with each
        /// in-bounds, uncovered, occupied neighbour, one for every Direction value. A pair counts
        /// when the neighbour is special, or when the first piece is the rainbow and the neighbour
        /// is swappable and destructible.
        /// </summary>
        private void GetSpecialMatchHints(ref List<MatchHint> matchHints)
        {
            Array directions = Enum.GetValues(typeof(Direction));

            int bestHintScore = 0;
            foreach (var specialPiecePos in _specialPieces)
            {
                int specialPieceId = GetPieceIdAtPosition(specialPiecePos, 1);
                if (GetPieceIdAtPosition(specialPiecePos, 0) != -1)
                {
                    continue;
                }

                var firstConfig = piecesConfig.knownPieces[specialPieceId];

                for (int i = 0; i < directions.Length; i++)
                {
                    var direction = (Direction)directions.GetValue(i);
                    var swapPosition = specialPiecePos + direction;

                    if (IsOutOfBounds(swapPosition) || GetPieceIdAtPosition(swapPosition, 0) != -1)
                    {
                        continue;
                    }

                    int secondPieceId = GetPieceIdAtPosition(swapPosition, 1);

                    if(secondPieceId == -1)
                    {
                        continue;
                    }

                    var secondConfig = piecesConfig.knownPieces[secondPieceId];

                    if (((specialPieceId != piecesConfig.RainbowId) || !secondConfig.swappable || !secondConfig.destructible) && !secondConfig.special)
                    {
                        continue;
                    }
                    // The two destroy-method enum values are summed as integers, and the highest
                    // sum wins. Ties keep the earlier pair, and a sum of 0 never yields a hint
                    // because bestHintScore starts at 0.
                    int hintScore = (int)secondConfig.destroyMethod + (int)firstConfig.destroyMethod;
                    if (hintScore > bestHintScore)
                    {
                        bestHintScore = hintScore;
                        var localMatchHint = new MatchHint
                        {
                            positions = new List<GridPosition> { specialPiecePos, swapPosition },
                            direction = direction,
                            pieceToSwap = specialPiecePos
                        };

                        // Clearing before each add leaves at most one hint in the list.
                        matchHints.Clear();
                        matchHints.Add(localMatchHint);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the shuffable list, then pairs positions and swaps their layer-1 ids until
        /// fewer than two remain, recording each pair in shuffleData. Each pass takes the last
        /// entry and a random earlier one and removes both, so no position is used twice; with 5
        /// positions, two pairs are swapped and one position stays put.
        /// </summary>
        public void AutoShuffle(ref List<ShuffleInfo> shuffleData)
        {
            UpdateShuffablePieces();

            shuffleData.Clear();

            while (shuffablePieces.Count > 1)
            {
                // UnityEngine.Random.Range with int arguments excludes the maximum and returns the
                // minimum when both are equal, so with 2 entries the first index is 0.
                int firstIndex = UnityEngine.Random.Range(0, shuffablePieces.Count - 2);
                int secondIndex = shuffablePieces.Count - 1;

                ShuffleInfo si = new ShuffleInfo();
                si.p1 = shuffablePieces[firstIndex];
                si.p2 = shuffablePieces[secondIndex];
                SwapPieces(si.p1, si.p2, 1);

                // The higher index is removed first, so the lower firstIndex still points at the
                // right entry afterwards.
                shuffablePieces.RemoveAt(secondIndex);
                shuffablePieces.RemoveAt(firstIndex);

                shuffleData.Add(si);
            }

            // OnShuffle fires after the ids have moved but before the shuffable list is rebuilt.
            if (OnShuffle != null)
            {
                OnShuffle();
            }

            UpdateShuffablePieces();
        }

        /// <summary>
        /// Writes each Piece's id into the other's cell through SetPiece, then swaps the ids on the
        /// Piece objects so they describe the new layout. If juice took part, drink tracking
        /// receives the position the juice ends up at first and the position it left second; the
        /// GridPosition overload passes them in the same order.
        /// </summary>
        public void SwapPieces(Piece p1, Piece p2)
        {
            int newX = p1.x;
            int newY = p1.y;
            int newId =  p2.id;

            SetPiece(newX, newY, 1, newId);

            newX = p2.x;
            newY = p2.y;
            newId = p1.id;

            SetPiece(newX, newY, 1, newId);

            int temp = p1.id;
            p1.id = p2.id;
            p2.id = temp;

            var p1Position = new GridPosition(p1.x, p1.y);
            var p2Position = new GridPosition(p2.x, p2.y);

            if (p1.id == piecesConfig.JuiceId)
            {
                Match3Statistics.Instance.DrinkGoalProgress.UpdateDrinkPosition(p1Position, p2Position);
            }
            else if (p2.id == piecesConfig.JuiceId)
            {
                Match3Statistics.Instance.DrinkGoalProgress.UpdateDrinkPosition(p2Position, p1Position);
            }
        }

        /// <summary>
        /// Swaps the ids on one layer of two cells, with the same juice tracking as the Piece
        /// overload; AutoShuffle uses it on layer 1.
        /// </summary>
        public void SwapPieces(GridPosition p1, GridPosition p2, int layer = 1)
        {
            var p1Id = GetPieceIdAtPosition(p1, layer);
            var p2Id = GetPieceIdAtPosition(p2, layer);

            SetPiece(p1.x, p1.y, layer, p2Id);
            SetPiece(p2.x, p2.y, layer, p1Id);

            if (p1Id == piecesConfig.JuiceId)
            {
                Match3Statistics.Instance.DrinkGoalProgress.UpdateDrinkPosition(p2, p1);
            }
            else if (p2Id == piecesConfig.JuiceId)
            {
                Match3Statistics.Instance.DrinkGoalProgress.UpdateDrinkPosition(p1, p2);
            }
        }

        /// <summary>
        /// Passes the vanish tiles by ref, so the destroyer may change the list that the
        /// vanishPoints property returns.
        /// </summary>
        public void UpdateVanishablePieces(ref List<DestroyedPiece> destroyedPieces)
        {
            _destroyer.DestroyVanishablePieces(ref destroyedPieces, ref _vanishPoints);
        }

        /// <summary>
        /// Keeps derived state consistent with each write. On layer 1 it clears the hint cache and
        /// drops the old piece from the special and bubble sets. It lifts the obstacle when an
        /// unswappable piece gives way to nothing or to a swappable piece, then adds the new piece
        /// to the sets and marks an obstacle if it is unswappable. On layer 0 an id covers the cell
        /// as an obstacle, and -1 uncovers it unless the layer-1 piece is unswappable; other layers
        /// only change the stored id.
        /// </summary>
        public void SetPiece(int x, int y, int layer = 1, int id = -1)
        {
            if(layer == 1)
            {
                if(_matchHints.Count > 0)
                {
                    _matchHints.Clear();
                }

                // Despite its name, previousChainId holds the layer-1 id; ids -1 and 0 skip the
                // config lookup and the set updates.
                int previousChainId = GetPieceIdAtPosition(x, y, 1);

                PieceConfigEntry newPieceConfig = null;
                if (id != -1)
                {
                    newPieceConfig = piecesConfig.knownPieces[id];
                }

                PieceConfigEntry previousPieceConfig = null;
                if (previousChainId != -1 && previousChainId != 0)
                {
                    previousPieceConfig = piecesConfig.knownPieces[previousChainId];
                }

                if(previousChainId != -1 && previousChainId != 0)
                {
                    var specialPoint = new GridPosition(x, y);
                    if (previousPieceConfig.special)
                    {
                        _specialPieces.Remove(specialPoint);
                    }

                    if (previousPieceConfig.isBubble)
                    {
                        bubbles.Remove(specialPoint);
                    }

                    bool unlock = id == -1 || (newPieceConfig != null && newPieceConfig.swappable);

                    if (!previousPieceConfig.swappable)
                    {
                        if (unlock)
                        {
                            _checkerGrid.RemoveObstable(x, y);
                        }
                    }
                }

                if (id != -1)
                {
                    if (newPieceConfig.special)
                    {
                        var specialPoint = new GridPosition(x, y);
                        _specialPieces.Add(specialPoint);
                    }

                    if (!newPieceConfig.swappable && !_checkerGrid.isObstacle(x, y))
                    {
                        _checkerGrid.AddObstacle(x, y);
                    }

                    if (newPieceConfig.isBubble)
                    {
                        var bubblePoint = new GridPosition(x, y);
                        bubbles.Add(bubblePoint);
                    }
                }

                var tile = GetTileAtPosition(x, y);

                // Writing a different id means the tile no longer holds its default piece, so
                // shuffles and booster replacement can pick it again; rewriting the same id keeps
                // the flag.
                if (tile.hasDefaultPiece && id != previousChainId)
                {
                    tile.hasDefaultPiece = false;
                }

                UpdateCheckerGrid(x, y, id);
            }
            else if(layer == 0)
            {
                if(id == -1)
                {
                    int pieceId = GetPieceIdAtPosition(x, y, 1);
                    bool unlock = true;
                    if (pieceId != -1 && pieceId != 0)
                    {
                        var pieceConfig = piecesConfig.knownPieces[pieceId];
                        unlock = pieceConfig.swappable;
                    }

                    if(unlock)
                    {
                        _checkerGrid.RemoveObstable(x, y);
                    }
                }
                else
                {
                    _checkerGrid.AddObstacle(x, y);
                }
            }

            // The tile array is written last, so the reads above still returned the previous id.
            tiles[x, y].layers[layer] = id;
        }

        public void SetPiece(Piece p, int layer = 1)
        {
            SetPiece(p.x, p.y, layer, p.id);
        }

        public Tile GetTileAtPosition(int x, int y)
        {
            if (x >= _width || y >= _height)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: Invalid position!");
            }

            if (tiles == null)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: Not initialized!");
            }

            return tiles[x, y];
        }

        /// <summary>
        /// Reads the checker grid first; when it holds -1, the matchableId of the layer-1 piece is
        /// used instead. A non-matchable piece therefore still reports its matchableId, and an
        /// empty cell yields -1.
        /// </summary>
        public int GetMatchableIdAtPosition(int x, int y)
        {
            if (x >= _width || y >= _height)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: Invalid position!");
            }

            if (tiles == null)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: Not initialized!");
            }

            int id = _checkerGrid.GetCellValue(x, y);
            if (id == -1)
            {
                int inGridId = GetPieceIdAtPosition(x, y, 1);
                if (inGridId != -1)
                {
                    if(!piecesConfig.knownPieces.ContainsKey(inGridId))
                    {
                        FendaDex.FenleLix.LogError("LogicalBoard: Piece config does not constains id");
                    }
                    id = piecesConfig.knownPieces[inGridId].matchableId;
                }
            }

            return id;
        }

        public StageConfig GetLoadedStageConfig()
        {
            return stageConfig;
        }


        public int GetPieceIdAtPosition(GridPosition pos, int layer = 1)
        {
            return GetPieceIdAtPosition(pos.x, pos.y, layer);
        }

        /// <summary>
        /// Every tile read in the class passes through here and then GetTileAtPosition.
        /// </summary>
        public int GetPieceIdAtPosition(int x, int y, int layer = 1)
        {
            if (x < 0 || x >= _width)
            {
                FendaDex.FenleLix.LogError(string.Format("LogicalBoard: Invalid position! x: {0} y: {1}", x, y));
            }

            if (y < 0 || y >= _height)
            {
                FendaDex.FenleLix.LogError(string.Format("LogicalBoard: Invalid position! x: {0} y: {1}", x, y));
            }

            if (tiles == null)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: Not initialized!");
            }

            return GetTileAtPosition(x, y).layers[layer];
        }

        /// <summary>
        /// Negative coordinates count as walls; otherwise the test is whether layer 1 holds id 1.
        /// </summary>
        public bool IsWall(int x, int y)
        {
            return x < 0 || y < 0 || tiles[x, y].layers[1] == 1;
        }

        /// <summary>
        /// Negative coordinates count as spawners too.
        /// </summary>
        public bool IsSpawner(int x, int y)
        {
            return x < 0 || y < 0 || tiles[x, y].isSpawner;
        }

        /// <summary>
        /// Uses the board constants directly, so it needs no instance; the bounds equal _width and
        /// _height.
        /// </summary>
        public static bool IsOutOfBounds(GridPosition dirPos)
        {
            return dirPos.x < 0 || dirPos.x >= Match3Constants.BOARD_WIDTH || dirPos.y < 0 || dirPos.y >= Match3Constants.BOARD_HEIGHT;
        }

        /// <summary>
        /// Returns -1 for pieces without a capped counter, meaning anything other than the vanish
        /// pieces listed in the stage probabilities.
        /// </summary>
        public int GetPieceCount(int pieceId)
        {
            if (_pieceCounters.ContainsKey(pieceId))
            {
                return _pieceCounters[pieceId].actualCount;
            }

            return -1;
        }

        /// <summary>
        /// A piece without a counter is never at its limit.
        /// </summary>
        public bool IsPieceCounterAtMaxCount(int pieceId)
        {
            if (_pieceCounters.ContainsKey(pieceId))
            {
                var counter = _pieceCounters[pieceId];
                return counter.actualCount >= counter.maxCount;
            }

            return false;
        }

        /// <summary>
        /// A vanish piece bumps its own counter. Any other known piece bumps the aggregated entry
        /// for its matchableId when that id is a basic key, and unknown ids change nothing.
        /// </summary>
        public void IncrementPieceCounter(int pieceId)
        {
            if (_pieceCounters.ContainsKey(pieceId))
            {
                _pieceCounters[pieceId].actualCount++;
            }
            else
            {
                PieceConfigEntry pieceConfig;
                if (piecesConfig.knownPieces.TryGetValue(pieceId, out pieceConfig))
                {
                    var matchableId = pieceConfig.matchableId;
                    if (aggregatedPieceCounter.ContainsKey(matchableId))
                    {
                        aggregatedPieceCounter[matchableId]++;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors IncrementPieceCounter; a capped counter that drops below zero is reported but
        /// not clamped.
        /// </summary>
        public void DecrementPieceCounter(int pieceId)
        {
            if (_pieceCounters.ContainsKey(pieceId))
            {
                var counter = _pieceCounters[pieceId];
                counter.actualCount--;
                if (counter.actualCount < 0)
                {
                    FendaDex.FenleLix.LogError(string.Format("LogicalBoard: Piece Counter for piece {0} is below 0!", pieceId));
                }
            }
            else
            {
                PieceConfigEntry pieceConfig;
                if (piecesConfig.knownPieces.TryGetValue(pieceId, out pieceConfig))
                {
                    var matchableId = pieceConfig.matchableId;
                    if (aggregatedPieceCounter.ContainsKey(matchableId))
                    {
                        aggregatedPieceCounter[matchableId]--;
                    }
                }
            }
        }

        /// <summary>
        /// Scans the bubble positions and compares the matchableId of each one's layer-1 piece with
        /// pieceId, which is treated as a matchable id.
        /// </summary>
        public bool ExistsBubbleOverPiece(int pieceId)
        {
            foreach (GridPosition boardBubble in bubbles)
            {
                int bubbleId = GetPieceIdAtPosition(boardBubble.x, boardBubble.y, 1);
                var bubbleConfig = piecesConfig.knownPieces[bubbleId];

                var matchableId = bubbleConfig.matchableId;

                if (matchableId == pieceId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns zero for ids that are not aggregated keys.
        /// </summary>
        public int GetPieceCountByMatchableId(int pieceId)
        {
            if (aggregatedPieceCounter.ContainsKey(pieceId))
            {
                return aggregatedPieceCounter[pieceId];
            }

            return 0;
        }

        /// <summary>
        /// Picks the basic piece with the lowest live count that is not a goal, has no bubble of
        /// its kind on the board, and whose drop share exceeds the stage minimum. Ties keep the
        /// first key in dictionary enumeration order, and -1 means there is no candidate or no
        /// goals manager.
        /// </summary>
        public int GetLessFrequentPieceNonObjective(GoalsManager goalsManager)
        {
            if(goalsManager == null)
            {
                return -1;
            }

            int pieceId = -1;
            int pieceCount = Int32.MaxValue;

            foreach (int matchablePiecesId in aggregatedPieceCounter.Keys)
            {
                int actualPieceCount = GetPieceCountByMatchableId(matchablePiecesId);
                if (!goalsManager.IsAGoal(matchablePiecesId) && actualPieceCount < pieceCount
                                                            && piecesConfig.knownPieces[matchablePiecesId].isBasic
                                                            && !ExistsBubbleOverPiece(matchablePiecesId)
                                                            && IsGreaterThanMinimumDropProbability(matchablePiecesId))
                {
                    pieceId = matchablePiecesId;
                    pieceCount = actualPieceCount;
                }
            }

            return pieceId;
        }

        public MatchCheckerGrid GetMatchChecker()
        {
            return _checkerGrid;
        }

        public LogicalDestroyer GetDestroyer()
        {
            return _destroyer;
        }

        /// <summary>
        /// Uncovers one treasure position. It returns the index of the treasure that owned it and
        /// removes it from the map, or returns -1 if the position was not tracked, so a second call
        /// for the same cell returns -1.
        /// </summary>
        public int RemoveTreasurePosition(int x, int y)
        {
            var position = new GridPosition(x, y);
            int treasureId = -1;
            if (_treasureMap.ContainsKey(position))
            {
                treasureId = _treasureMap[position];
                _treasureMap.Remove(position);
            }

            return treasureId;
        }

        /// <summary>
        /// A treasure counts as discovered once none of its positions remain in the map. An emptied
        /// list, as RemoveTreasure leaves it, returns false, so a removed treasure is not reported
        /// again.
        /// </summary>
        public bool CheckTreasureDiscovery(int treasureId)
        {
            if (treasureId <= -1 || treasureId >= _treasures.Count)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: Invalid treasure index");
                return false;
            }

            var treasure = _treasures[treasureId];
            if (treasure.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < treasure.Count; i++)
            {
                if (_treasureMap.ContainsKey(treasure[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the stored list itself, so edits by the caller change the board's treasure data.
        /// </summary>
        public List<GridPosition> GetTreasurePositions(int treasureId)
        {
            if (treasureId <= -1 || treasureId >= _treasures.Count)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: Invalid treasure index");
                return null;
            }

            return _treasures[treasureId];
        }

        /// <summary>
        /// Empties the list rather than removing it, which keeps every other treasure index valid.
        /// </summary>
        public void RemoveTreasure(int treasureId)
        {
            if (treasureId <= -1 || treasureId >= _treasures.Count)
            {
                FendaDex.FenleLix.LogError("LogicalBoard: Invalid treasure index");
                return;
            }

            _treasures[treasureId].Clear();
        }

        /// <summary>
        /// Splits the stage probabilities into two weight tables and leaves zero-probability
        /// entries out of both. A basic piece that is also vanish or bubble lands only in the basic
        /// table.
        /// </summary>
        private void LoadWeightedRandom()
        {
            if (generalPieceWeightedRandom == null)
            {
                var pieces = new Dictionary<int, int>();
                var basicPieces = new Dictionary<int, int>();
                foreach (PieceProbabilityEntry entry in stageConfig.piecesProbability)
                {
                    var pieceConfig = piecesConfig.knownPieces[entry.pieceId];
                    if (entry.probability > 0)
                    {
                        if (!pieceConfig.vanish && !pieceConfig.isBubble)
                        {
                            pieces.Add(entry.pieceId, entry.probability);
                        }
                        if (piecesConfig.BasicPieces.Contains(pieceConfig.id))
                        {
                            basicPieces.Add(entry.pieceId, entry.probability);
                        }
                    }
                }

                generalPieceWeightedRandom = new DynamicWeightedRandomPiece(pieces);
                basicPieceWeightedRandom = new DynamicWeightedRandomPiece(basicPieces);
            }
        }

        /// <summary>
        /// Draws from the basic table when asked, otherwise from the general one.
        /// </summary>
        private int GetRandomPieceId(bool basic)
        {
            DynamicWeightedRandomPiece pieceRandom = generalPieceWeightedRandom;

            if (basic)
            {
                pieceRandom = basicPieceWeightedRandom;
            }

            return pieceRandom.GetItem(-1, -1, -1);
        }

        /// <summary>
        /// Collects layer-1 pieces that are matchable, not special, not bubbles and not covered on
        /// layer 0; default pieces are left out unless discardDefaultPieces is set.
        /// </summary>
        public void UpdateShuffablePieces(bool discardDefaultPieces = false)
        {
                shuffablePieces.Clear();
                ExecuteActionOnNonEmptyTiles((Tile tile, int pieceId) =>
                {
                    PieceConfigEntry pieceConfig = piecesConfig.knownPieces[pieceId];
                    int chainId = tile.layers[0];

                    if (IsPieceShuffable(pieceConfig, chainId))
                    {
                        if (!tile.hasDefaultPiece || discardDefaultPieces)
                        {
                            var gridPosition = new GridPosition { x = tile.x, y = tile.y };
                            shuffablePieces.Add(gridPosition);
                        }
                    }
                });
        }

        /// <summary>
        /// Applies the same filter as UpdateShuffablePieces without the matchable requirement, and
        /// returns a fresh list.
        /// </summary>
        public List<GridPosition> GetReplaceablePiecesPositions(bool discardDefaultPieces = false)
        {
            var piecesPositions = new List<GridPosition>();
            ExecuteActionOnNonEmptyTiles((Tile tile, int pieceId) =>
            {
                PieceConfigEntry pieceConfig = piecesConfig.knownPieces[pieceId];
                int chainId = tile.layers[0];

                if (IsReplacebleByBooster(pieceConfig, chainId))
                {
                    if (!tile.hasDefaultPiece || discardDefaultPieces)
                    {
                        var gridPosition = new GridPosition { x = tile.x, y = tile.y };
                        piecesPositions.Add(gridPosition);
                    }
                }
            });

            return piecesPositions;
        }
        
        /// <summary>
        /// Walks columns, then rows, and calls the action only for cells with a layer-1 piece,
        /// passing that id.
        /// </summary>
        private void ExecuteActionOnNonEmptyTiles(Action<Tile, int> doAction)
        {
            for (int x = 0; x < _width; x++)
            {
                for (int y = 0; y < _height; y++)
                {
                    Tile tile = GetTileAtPosition(x, y);
                    int pieceId = tile.layers[1];

                    if (pieceId == -1)
                    {
                        continue;
                    }

                    doAction(tile, pieceId);
                }
            }
        }

        private static bool IsPieceShuffable(PieceConfigEntry pieceConfig, int chainId)
        {
            return IsReplacebleByBooster(pieceConfig, chainId) && pieceConfig.matchable;
        }
        
        private static bool IsReplacebleByBooster(PieceConfigEntry pieceConfig, int chainId)
        {
            return chainId == -1 && !pieceConfig.special && !pieceConfig.isBubble;
        }

        /// <summary>
        /// Reports the grass goals under the name "treasure"; it depends on
        /// MultiLevelStatisticsHelper, which LoadBoard sets.
        /// </summary>
        public GoalStatus GetTreasureGoalStatus()
        {
            GoalStatus status;
            status = new GoalStatus();
            status.goalName = "treasure";
            status.goal = MultiLevelStatisticsHelper.GrassAnalyticsHelper.GrassGoals;
            status.collected = MultiLevelStatisticsHelper.GrassAnalyticsHelper.CollectedGrass;
            return status;
        }

        /// <summary>
        /// Must run before the other members: it stores both configs, creates every collection
        /// LoadBoard fills, then loads the board. InitPatterns can run before piecesConfig is
        /// assigned because it touches only patterns.
        /// </summary>
        public void Init(PieceConfig pieceConfig, StageConfig stageConfig)
        {
            if (Instance == null)
            {
                Instance = this;
            }

            InitPatterns();
            piecesConfig = pieceConfig;
            this.stageConfig = stageConfig;
            _destroyer = new LogicalDestroyer(this);
            _vanishPoints = new List<GridPosition>();
            spawnerPoints = new List<GridPosition>();
            bubbleVanishPoints = new List<GridPosition>();
            bubbleSpawnerPoints = new List<GridPosition>();
            _pieceCounters = new Dictionary<int, PieceCounter>();
            aggregatedPieceCounter = new Dictionary<int, int>();
            _specialPieces = new HashSet<GridPosition>();
            bubbles = new HashSet<GridPosition>();
            _matchHints = new List<MatchHint>();
			// Reads the parameter, which is the same object just stored in the field.
			minimumDropProbability = stageConfig.DynamicBalancing.MinimumDropProbability;
            LoadBoard();
        }

        /// <summary>
        /// Writes every layer-1 id back onto itself through SetPiece, which resyncs checker-grid
        /// values, obstacle flags and the special and bubble sets with the tile array.
        /// hasDefaultPiece survives because the id does not change.
        /// </summary>
        public void UpdateMatchChecker()
        {
            for (int i = 0; i < _width; i++)
            {
                for (int j = 0; j < _height; j++)
                {
                    int x = i;
                    int y = j;
                    int pieceId = GetPieceIdAtPosition(i, j);
                    SetPiece(x, y, 1, pieceId);
                }
            }
        }

        /// <summary>
        /// Returns the live set, so changes the caller makes affect hint search.
        /// </summary>
        public HashSet<GridPosition> GetSpecialPiecesInBoard()
        {
            return _specialPieces;
        }
        public HashSet<GridPosition> GetBubblePiecesInBoard()
        {
            return bubbles;
        }

        /// <summary>
        /// Copies the given positions into the existing set, so earlier callers of the getter see
        /// the new contents.
        /// </summary>
        public void SetSpecialPiecesInBoard(HashSet<GridPosition> specialPiecesInBoard)
        {
            _specialPieces.Clear();
            foreach (var pos in specialPiecesInBoard)
            {
                var specialPoint = new GridPosition(pos.x, pos.y);
                _specialPieces.Add(specialPoint);
            }
        }
        public void SetBubblePiecesInBoard(HashSet<GridPosition> bubblePiecesInBoard)
        {
            bubbles.Clear();
            foreach (var pos in bubblePiecesInBoard)
            {
                var bubblePoint = new GridPosition(pos.x, pos.y);
                bubbles.Add(bubblePoint);
            }
        }

        /// <summary>
        /// Replaces the treasure lists and map with copies of the arguments, so later changes to
        /// the arguments do not reach the board.
        /// </summary>
        public void SetTreasureMap(List<List<GridPosition>> treasure, Dictionary<GridPosition, int> treasureMap)
        {
            _treasures = new List<List<GridPosition>>();
            foreach (var pos in treasure)
            {
                List<GridPosition> positions = new List<GridPosition>();
                foreach (var unicPos in pos)
                {
                    var treasurePoint = new GridPosition(unicPos.x, unicPos.y);
                    positions.Add(treasurePoint);
                }
                _treasures.Add(positions);
            }
            _treasureMap = new Dictionary<GridPosition, int>();
            foreach (var pos in treasureMap)
            {
                var treasurePoint = new GridPosition(pos.Key.x, pos.Key.y);
                _treasureMap[treasurePoint] = pos.Value;
            }
        }

        public List<List<GridPosition>> GetTreasures()
        {
            return _treasures;
        }

        public Dictionary<GridPosition, int> GetTreasuresMap()
        {
            return _treasureMap;
        }

        /// <summary>
        /// Returns the live dictionary; SetPieceCounter, by contrast, builds a new one from copies.
        /// </summary>
        public Dictionary<int, PieceCounter> GetPieceCounters()
        {
            return _pieceCounters;
        }

        /// <summary>
        /// Copies each counter into a new PieceCounter, so the caller's counter objects are not
        /// shared with the board.
        /// </summary>
        public void SetPieceCounter(Dictionary<int, PieceCounter> pieceCounter)
        {
            _pieceCounters = new Dictionary<int, PieceCounter>();
            foreach (var pos in pieceCounter)
            {
                var cell = new PieceCounter();
                cell.actualCount = pos.Value.actualCount;
                cell.maxCount = pos.Value.maxCount;
                _pieceCounters[pos.Key] = cell;
            }
        }

        /// <summary>
        /// Computes the piece's share of all weights as a percentage: with probability 20 and a
        /// weight sum of 80 the share is 25, which passes a minimum of 10 but not a minimum of 25.
        /// </summary>
        private bool IsGreaterThanMinimumDropProbability(int pieceId)
        {
            var pieceProbabilitiesConfig = stageConfig.piecesProbability;
            var piece = pieceProbabilitiesConfig.Find(x => x.pieceId == pieceId);
            var pieceProbability = piece.probability;

            float pieceProbabilityPercentage = (((float)pieceProbability) / ((float)piecesWeightSum)) * 100;

            return pieceProbabilityPercentage > minimumDropProbability;
        }

        /// <summary>
        /// True only when neither side holds a matchable piece; an empty cell counts as not
        /// matchable.
        /// </summary>
        private bool AreNotMatchable(Piece p1, Piece p2)
        {
            return (p1.id == -1 || !piecesConfig.knownPieces[p1.id].matchable) &&
                   (p2.id == -1 || !piecesConfig.knownPieces[p2.id].matchable);
        }

        #region Juice Analytics

        /// <summary>
        /// Reads the stage config rather than the live tiles, so it gives the starting drink
        /// positions; a tile with juice on two layers is listed twice.
        /// </summary>
        public List<GridPosition> FetchOnBoardDrinksPositions()
        {
            List<GridPosition> drinksPosition = new List<GridPosition>();

            var tileEntries = stageConfig.fullGridTiles;
            foreach (var tileEntry in tileEntries)
            {
                var layerIds = tileEntry.piecesId;

                foreach (var layerId in layerIds)
                {
                    if (layerId == piecesConfig.JuiceId)
                    {
                        var position = new GridPosition(tileEntry.x, tileEntry.y);
                        drinksPosition.Add(position);
                    }
                }
            }

            return drinksPosition;
        }

        #endregion

        /// <summary>
        /// Awake replaces any earlier Instance, while Init sets it only when it is still null.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }
    }
}
