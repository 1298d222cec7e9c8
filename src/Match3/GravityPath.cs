/*
 * Records the tiles one piece passes through during a gravity run, the tick of its first move, and
 * which entries it reached by teleport.
 */
using System.Collections.Generic;

namespace Match3
{
    public class GravityPath
    {
        public List<GridPosition> positions;
        public List<int> teleportPoints;
        public int tick;

        public GravityPath(GridPosition startPosition, int tick)
        {
            positions = new List<GridPosition> { startPosition };
            teleportPoints = new List<int>();
            this.tick = tick;
        }

        public GridPosition GetStartPosition()
        {
            return positions[0];
        }

        public GridPosition GetEndPosition()
        {
            return positions[positions.Count - 1];
        }

        public void AddPosition(GridPosition position, bool teleported = false)
        {
            positions.Add(position);
            if (teleported)
            {
                // Stores the index of the entry just added: a start plus one teleported step gives
                // index 1.
                teleportPoints.Add(positions.Count - 1);
            }
        }
    }
}
