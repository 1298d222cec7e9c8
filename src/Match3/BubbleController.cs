/*
 * Each UpdateBubbles call moves every bubble up one row where a swap is allowed, then may turn one
 * spawner tile into a bubble, and returns both results as PreIdleData. Spawning is throttled by an
 * accumulator that starts at the stage's bubble probability, multiplies by the bubble's multiplier
 * after each failed roll and resets after a spawn. Spawning stops once bubbles on the board plus
 * those collected meet the collect goal. Init must run before UpdateBubbles, and the returned
 * lists are reused and cleared on the next call.
 */
namespace Match3
{
    using System.Collections.Generic;
    using System.Linq;
    using Match3.Config.Remote;
    using FendaDex;

    public class BubbleController
    {
        private LogicalBoard _logicalBoard;
        private GoalsManager _goalsManager;

        private List<GridPosition> _spawnerPoints;

        private Dictionary<int, PieceProbabilityEntry> _bubblesConfigs;

        private List<SwapPair> _movedBubbles;
        private List<Piece> _spawnedBubbles;

        /// <summary>
        /// Current spawn chance, compared against a 0–98 roll in ShouldBubbleSpawn.
        /// </summary>
        private int _accumulatedMultiplier = 0;

        private StageConfig _stageConfig;

        private PieceProbabilityEntry _generalBubble;
        private int _generalBubbleId;
        /// <summary>
        /// Stage piece probabilities keyed by piece ID, built in Init.
        /// </summary>
        public Dictionary<int, PieceProbabilityEntry> _piecesParametersCache;

        /// <summary>
        /// Iterates a sorted copy of the bubble positions, so each bubble moves at most one row per
        /// call, with rows nearer the top handled first. Up lowers y, so bubbles in row 0 stay put.
        /// A move happens only when the cell above holds a main piece and CanSwap allows it, and
        /// each move is recorded as a swap pair.
        /// </summary>
        private void MoveBubbles(ref List<SwapPair> movedBubbles)
        {
            
            var bubbles = new GridPosition[_logicalBoard.bubbles.Count];
            _logicalBoard.bubbles.CopyTo(bubbles);
            
            var bubblesToMove = bubbles.OrderBy(bubble => bubble.y).ToArray();
            foreach (var bubble in bubblesToMove)
            {
                var posUp = bubble + Direction.Up;
                if (bubble.y == 0)
                {
                    continue;
                }
                int bubbleId = _logicalBoard.GetPieceIdAtPosition(bubble.x, bubble.y, BOARD_LAYER.MAIN);
                int bubbleIdUp = _logicalBoard.GetPieceIdAtPosition(posUp.x, posUp.y, BOARD_LAYER.MAIN);

                var pieceBubble = new Piece(bubble.x, bubble.y, bubbleId);
                var pieceBubbleUp = new Piece(bubble.x, bubble.y - 1, bubbleIdUp);

                //only moves if the id in position up is not -1, it means if mainLayer in the position up is not free
                if (bubbleIdUp == -1 || !_logicalBoard.CanSwap(pieceBubble, pieceBubbleUp))
                {
                    continue;
                }

                _logicalBoard.SwapPieces(bubble, posUp, BOARD_LAYER.MAIN);
                movedBubbles.Add(new SwapPair() { from = bubble, to = posUp });
            }
        }

        /// <summary>
        /// Example: probability 10 with multiplier 2 gives chances of 10, 20, 40, 80 and then 160
        /// after successive failures; Random.Range(0, 99) returns 0 to 98, so any value of 99 or
        /// more always spawns.
        /// </summary>
        private bool ShouldBubbleSpawn()
        {
            int collectedBubbles = _goalsManager.GetNumberOfCollectedPieces(_generalBubbleId) + _logicalBoard.bubbles.Count;

            // A goal of 0 means there is no collect goal, so this cap is skipped.
            if (collectedBubbles >= _goalsManager.GetPieceCollectGoal(_generalBubbleId) && _goalsManager.GetPieceCollectGoal(_generalBubbleId) > 0)
            {
                return false;
            }

            // Spawning also requires the bubble to be listed in the stage config, fewer bubbles
            // than limitOnBoard, and at least one spawner point.
            if ( _piecesParametersCache.ContainsKey(_generalBubbleId)
                && _logicalBoard.bubbles.Count < _generalBubble.limitOnBoard
                && _logicalBoard.bubbleSpawnerPoints.Count > 0)
            {
                if (_accumulatedMultiplier > UnityEngine.Random.Range(0, 99))
                {
                    _accumulatedMultiplier = _generalBubble.probability;
                    return true;
                }
                else
                {
                    _accumulatedMultiplier *= _generalBubble.randomMultiplier;
                }
            }

            return false;
        }

        /// <summary>
        /// Only plain matchable pieces, neither special nor already bubbles, can become bubbles.
        /// </summary>
        private bool CanSpawnInTile(PieceConfigEntry pieceInTile)
        {
            if (pieceInTile.matchable && !pieceInTile.special && !pieceInTile.isBubble)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the reused spawner buffer from spawner points that hold an eligible piece,
        /// picks one at random and replaces its piece with the bubble version of that piece's ID;
        /// when none qualifies it only logs a warning.
        /// </summary>
        private void SpawnBubbles(ref List<Piece> spawnedPieces)
        {
            _spawnerPoints.Clear();

            //Save all possible spawners, onto a list
            for (int i = 0; i < _logicalBoard.bubbleSpawnerPoints.Count; i++)
            {
                var pos = _logicalBoard.bubbleSpawnerPoints[i];
                int pieceId = _logicalBoard.GetPieceIdAtPosition(pos, BOARD_LAYER.MAIN);

                if ( pieceId != -1 && CanSpawnInTile(_logicalBoard.piecesConfig.knownPieces[pieceId] ))
                {
                    _spawnerPoints.Add(_logicalBoard.bubbleSpawnerPoints[i]);
                }
            }

            //If there exists any spawners, choose one and spawn a piece
            if (_spawnerPoints.Count > 0)
            {
                var spawnerPos = _spawnerPoints[UnityEngine.Random.Range(0, _spawnerPoints.Count)];
                var pieceId = _logicalBoard.GetPieceIdAtPosition(spawnerPos, BOARD_LAYER.MAIN);
                var config = _logicalBoard.piecesConfig.knownPieces[pieceId];

                int bubbleId = _logicalBoard.piecesConfig.GetBubblePieceId(config.id);

                _logicalBoard.SetPiece(spawnerPos.x, spawnerPos.y, BOARD_LAYER.MAIN, bubbleId);

                var bubblePiece = new Piece(spawnerPos.x, spawnerPos.y, bubbleId);
                _spawnedBubbles.Add(bubblePiece);
            }
            else
            {
                FenleLix.LogWarning("No place found to spawn bubble");
            }
        }

        /// <summary>
        /// Moves run before spawning, so a freshly spawned bubble first moves on the next call.
        /// </summary>
        public PreIdleData UpdateBubbles()
        {
            _movedBubbles.Clear();
            MoveBubbles(ref _movedBubbles);

            _spawnedBubbles.Clear();

            if (ShouldBubbleSpawn())
            {
                SpawnBubbles(ref _spawnedBubbles);
            }

            PreIdleData data = new PreIdleData()
            {
                movedBubbles = _movedBubbles,
                spawnedBubbles = _spawnedBubbles
            };

            return data;
        }

        /// <summary>
        /// Dictionary.Add throws if a piece ID appears twice in the stage config.
        /// </summary>
        private void BuildPiecesParametersCache()
        {
            _piecesParametersCache = new Dictionary<int, PieceProbabilityEntry>();

            for (int i = 0; i < _stageConfig.piecesProbability.Count; i++)
            {
                _piecesParametersCache.Add(_stageConfig.piecesProbability[i].pieceId, _stageConfig.piecesProbability[i]);
            }
        }

        public void Init(LogicalBoard logicalBoard)
        {
            _logicalBoard = logicalBoard;

            _spawnerPoints = new List<GridPosition>(_logicalBoard.bubbleSpawnerPoints.Count);
            _movedBubbles = new List<SwapPair>();
            _spawnedBubbles = new List<Piece>();

            _goalsManager = GoalsManager.instance;
            _stageConfig = _logicalBoard.GetLoadedStageConfig();
            _generalBubbleId = _logicalBoard.piecesConfig.generalBubbleId;

            BuildPiecesParametersCache();
            _piecesParametersCache.TryGetValue(_generalBubbleId, out _generalBubble);

            // Without a stage entry, a zero-probability placeholder is used; ShouldBubbleSpawn
            // still requires the ID in the cache, so no bubble spawns.
            if(_generalBubble == null)
            {
                _generalBubble = new PieceProbabilityEntry
                {
                    pieceId = _generalBubbleId,
                    probability = 0
                };
            }


            // This variable adds up the percentage of each update until it is enough to spawn a bubble
            // This is used to avoid the distribution pile up or too many bubbles spawned together
            _accumulatedMultiplier = _generalBubble.probability;
        }
    }
}
