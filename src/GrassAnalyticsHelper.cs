/*
 * Counts grass cleared over treasure cells: a grass piece destroyed at a position already present
 * in TreasureGrass decrements that position's counter and raises CollectedGrass.
 */
using System.Collections.Generic;
using System.Linq;
using Match3;

public class GrassAnalyticsHelper {
    public Dictionary<GridPosition, int> TreasureGrass;
    public int GrassGoals;
    public int CollectedGrass;
    /// <summary>
    /// Reused as the lookup key on every call instead of creating a new position each time.
    /// </summary>
    GridPosition gridPosition;
    public GrassAnalyticsHelper() {
        TreasureGrass = new Dictionary<GridPosition, int>();
        GrassGoals = 0;
        CollectedGrass = 0;
        gridPosition = new GridPosition(0, 0);
    }

    public void DestroyGrassOverTreasure(Piece piece) {
        gridPosition.x = piece.x;
        gridPosition.y = piece.y;
        if (!TreasureGrass.Keys.Contains(gridPosition)) {
            return;
        }

        // Only the two grass piece ids count; other pieces at a treasure position are ignored.
        if (piece.id != Match3Constants.GRASS_LVL_2_ID && piece.id != Match3Constants.GRASS_LVL_1_ID) {
            return;
        }

        TreasureGrass[gridPosition] -= 1;
        CollectedGrass += 1;
    }
}
