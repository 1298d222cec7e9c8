/*
 * Plain holder for board state: the tile grid, per-piece collect goals, the treasure goal and
 * treasure positions, special and bubble piece positions, and piece counters. It has no logic, and
 * the constructor leaves every field null.
 */
using System.Collections.Generic;

namespace Match3.StageEditor {
    public class Match3GameState {
        public Tile[,] tiles;
        public Dictionary<int, CollectGoalState> pieceCollectGoals;
        public CollectGoalState treasureGoalState;
        public HashSet<GridPosition> specialPieces;
        public HashSet<GridPosition> bubblePieces;
        public List<List<GridPosition>> treasures;
        public Dictionary<GridPosition, int> treasureMap;
        public Dictionary<int, PieceCounter> pieceCounters;
        
		public Match3GameState() {
		}
    }
}
