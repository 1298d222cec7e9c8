/*
 * Holds one match found on the board: its pattern, matched cells, special-piece spawn cell and
 * matched colour.
 */
using System.Collections.Generic;

namespace Match3 {

	public struct Match {
		public int                  patternId;
	    public List<GridPosition>   positions;
		public GridPosition         spawnPosition;
		public int					matchableId;

		public Match(int patternId, ref List<GridPosition> matchedPositions, GridPosition spawnPosition, int matchableId) {
			this.patternId  = patternId;
			// Copied, so the caller can reuse its list.
			this.positions 	= new List<GridPosition>(matchedPositions);
			this.spawnPosition = spawnPosition;
			this.matchableId = matchableId;
		}
	}
}
