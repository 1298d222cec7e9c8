/*
 * Chooses the piece id that each spawner tile produces. Init must run first: it builds two
 * weighted random pools from the stage's piece probabilities and one Spawner per spawner tile,
 * keyed by grid position. Spawn picks by mode. End game draws from the bonus pool. Easy zone
 * passes a least-frequent non-goal piece and a repeat of the spawner's last basic piece to the
 * dynamic pool. Otherwise the general pool is used. The result goes into that spawner's history.
 * SetGoalsManager supplies the goals manager used in easy-zone lookups.
 */
using Match3.Config;
using System.Collections.Generic;

namespace Match3 {
    public class SpawnerManager {
        const int INVALID_PIECE_ID = -1;
        /// <summary>
        /// One instance is reused for every lookup in GetSpawner. Its x and y are overwritten on
        /// each call.
        /// </summary>
        GridPosition gridPosition = new GridPosition();

        Dictionary<GridPosition, Spawner> spawners;
        DynamicBalancingConfig dynamicBalancing;

        DynamicWeightedRandomPiece generalWeightedRandomPiece;
        DynamicWeightedRandomPiece bonusWeightedRandomPiece;

        bool isInEasyZone;
        bool isEndGame;
        LogicalBoard logicalBoard;
        GoalsManager goalsManager;
        StageConfig stageConfig;

        public SpawnerManager() {
        }

        /// <summary>
        /// A board must be passed, because it is dereferenced right away. It is also stored first,
        /// since LoadWeightedRandom reads logicalBoard.piecesConfig.
        /// </summary>
        public void Init(LogicalBoard logicalBoard = null) {
            this.logicalBoard = logicalBoard;

            LoadWeightedRandom(logicalBoard.GetLoadedStageConfig());
            spawners = new Dictionary<GridPosition, Spawner>();

            dynamicBalancing = logicalBoard.stageConfig.DynamicBalancing;
            stageConfig = logicalBoard.GetLoadedStageConfig();

            foreach (var tileEntry in stageConfig.fullGridTiles) {
                if (tileEntry.isSpawner) {
                    Spawner spawner = new Spawner();
                    spawner.SpawnsDrink = !tileEntry.isNoDrinkSpawner;

                    // Dictionary.Add throws if two spawner tiles share a position.
                    spawners.Add(new GridPosition(tileEntry.x, tileEntry.y), spawner);
                }
            }
        }

        public void EnterEasyZone() {
            isInEasyZone = true;
        }

        public void ExitEasyZone() {
            isInEasyZone = false;
        }

        public void EnableEndGame() {
            isEndGame = true;
        }

        public bool IsInEasyZone() {
            return isInEasyZone;
        }

        public void SetGoalsManager(GoalsManager goalsManager) {
            this.goalsManager = goalsManager;
        }

        /// <summary>
        /// Each pool is built only while it is still null. The general pool keeps stage pieces with
        /// a positive probability that neither vanish nor are bubbles, and applies
        /// MinimumDropProbability. The bonus pool gives every basic piece weight 50 and keeps the
        /// stage probability for the other pieces.
        /// </summary>
        private void LoadWeightedRandom(StageConfig stageConfig = null) {
            if (stageConfig == null) {
                FendaDex.FenleLix.LogError("SpawnerManager: Load weighted random requires stage configuration!");
            }
            PieceConfig piecesConfig = logicalBoard.piecesConfig;

            if (generalWeightedRandomPiece == null) {
                var probabilities = new Dictionary<int, int>();
                foreach (var pieceProbabilityEntry in stageConfig.piecesProbability) {
                    var pieceConfig = piecesConfig.knownPieces[pieceProbabilityEntry.pieceId];
                    if (pieceProbabilityEntry.probability > 0 && !pieceConfig.vanish && !pieceConfig.isBubble) {
                        probabilities.Add(pieceProbabilityEntry.pieceId, pieceProbabilityEntry.probability);
                    }
                }
                generalWeightedRandomPiece = new DynamicWeightedRandomPiece(probabilities, stageConfig.DynamicBalancing.MinimumDropProbability);
            }

            if (bonusWeightedRandomPiece == null) {
                var bonusProbabilites = new Dictionary<int, int>();
                var extraBasicPieces = new List<int>(piecesConfig.BasicPieces);
                // Removes basic ids that the stage already lists, so the loop below adds them only
                // once. For example, with basics {1,2,3} and stage ids {1,7}, only 2 and 3 get
                // weight 50 here.
                stageConfig.piecesProbability.ForEach(pieceProbabilityEntry => extraBasicPieces.Remove(pieceProbabilityEntry.pieceId));
                extraBasicPieces.ForEach(basicId => bonusProbabilites.Add(basicId, 50));
                foreach (var pieceProbabilityEntry in stageConfig.piecesProbability) {
                    var pieceConfig = piecesConfig.knownPieces[pieceProbabilityEntry.pieceId];
                    int probability = pieceProbabilityEntry.probability;
                    if (piecesConfig.BasicPieces.Contains(pieceConfig.id)) {
                        // A basic piece is forced to 50 even when the stage gives it 0, so it
                        // still appears in the bonus pool. In the example, piece 1 gets 50 and
                        // non-basic piece 7 keeps its stage value.
                        probability = 50;
                    }

                    if (probability > 0 && !pieceConfig.vanish && !pieceConfig.isBubble) {
                        bonusProbabilites.Add(pieceProbabilityEntry.pieceId, probability);
                    }
                }

                bonusWeightedRandomPiece = new DynamicWeightedRandomPiece(bonusProbabilites);
            }
        }

        /// <summary>
        /// Returns null for positions that have no spawner.
        /// </summary>
        public Spawner GetSpawner(int x, int y) {
            gridPosition.x = x;
            gridPosition.y = y;

            Spawner s = null;
            if (spawners.TryGetValue(gridPosition, out s) == true) {
                return s;
            }

            return null;
        }

        /// <summary>
        /// The spawner at (x, y) is used without a check, so the position is expected to be a
        /// spawner tile.
        /// </summary>
        public int Spawn(int x, int y) {
            var dynamicWeightedRandomPiece = generalWeightedRandomPiece;
            var spawner = GetSpawner(x, y);

            int result = INVALID_PIECE_ID;
            // End game takes priority over the easy zone.
            if (isEndGame) {
                result = bonusWeightedRandomPiece.GetItem();
            } else if (isInEasyZone) {
                int doubleFruit = INVALID_PIECE_ID;
                int missingFruit = INVALID_PIECE_ID;

                // A repeat is offered only when the last two spawns differ and the last one is a
                // valid basic piece. The history [5, 3] with 5 basic gives a candidate of 5, while
                // [5, 5] gives none.
                if (dynamicBalancing.DoubleFruitEnabled && !spawner.SpawnedDoubleFruit()) {

                    var lastFruit = spawner.LastSpawnedPiece();
                    if (lastFruit != INVALID_PIECE_ID && logicalBoard.piecesConfig.knownPieces[lastFruit].isBasic) {
                        doubleFruit = lastFruit;
                    }
                }

                if (dynamicBalancing.MissingFruitEnabled) {
                    missingFruit = logicalBoard.GetLessFrequentPieceNonObjective(goalsManager);
                }

                // If the missing piece equals the repeat candidate, the repeat is dropped. With
                // both at 5, the call becomes GetItem(5, -1).
                doubleFruit = (missingFruit != doubleFruit)
                                ? doubleFruit
                                : INVALID_PIECE_ID;

                result = dynamicWeightedRandomPiece.GetItem(missingFruit, doubleFruit);
            } else {
                result = generalWeightedRandomPiece.GetItem();
            }

            if (result == INVALID_PIECE_ID) {
                FendaDex.FenleLix.LogError("SpawnerManager: Could not spawn a valid piece.");
            }

            // The id is recorded even when it is -1. LastSpawnedPiece can then return -1, and the
            // next repeat check skips it.
            spawner.RegisterSpawnedPiece(result);

            return result;
        }

        /// <summary>
        /// Uses the same condition as the easy-zone branch, so callers can read the missing piece
        /// without spawning one.
        /// </summary>
        public int GetMissingFruit() {
            if (isInEasyZone && dynamicBalancing.MissingFruitEnabled) {
                return logicalBoard.GetLessFrequentPieceNonObjective(goalsManager);
            }

            return INVALID_PIECE_ID;
        }
    }
}
