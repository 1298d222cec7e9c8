/*
 * Remembers the last two piece ids a spawner produced, newest first, so callers can read the
 * latest piece and check whether the last two were equal. SpawnsDrink is a per-spawner flag set
 * from the stage tile.
 */
using System.Collections.Generic;

namespace Match3 {
    public class Spawner {
        const int MAX_SPAWNER_MEMORY = 2;
        List<int> lastSpawnedPieces = new List<int>();

		public bool SpawnsDrink = true;

		public Spawner() { }


        public void RegisterSpawnedPiece(int pieceId) {
            lastSpawnedPieces.Insert(0, pieceId);

            if (lastSpawnedPieces.Count > MAX_SPAWNER_MEMORY) {
                lastSpawnedPieces.RemoveAt(MAX_SPAWNER_MEMORY);
            }
        }

        public int LastSpawnedPiece() {
            if (lastSpawnedPieces.Count < 1) {
                return -1;
            }

            return lastSpawnedPieces[0];
        }

        public bool SpawnedDoubleFruit() {
            // Needs both memory slots filled. For example, the history [4, 4] gives true, while
            // [4] or [4, 7] gives false.
            return lastSpawnedPieces.Count == 2 && lastSpawnedPieces[0] == lastSpawnedPieces[1];
        }
    }
}
