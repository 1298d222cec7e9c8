/*
 * Turns the cells of a pre-swap pattern found by MatchCheckerGrid into a hint: the one piece to
 * move and the direction of that move. The constructor copies the cells, and GetPieceToSwap finds
 * the piece lying off the shared row or column. When all cells share one line, it hands off to
 * CheckAlignedXCase or CheckAlignedYCase to find the piece separated by a gap. Equality and
 * hashing use only the piece and direction, which lets MatchCheckerGrid drop duplicate hints
 * through Contains and a HashSet.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Match3
{
    public struct MatchHint
    {
        public List<GridPosition> positions;
        public GridPosition pieceToSwap;
        public Direction direction;

        public MatchHint(ref List<GridPosition> positions)
        {
            // Copies the list because MatchCheckerGrid clears and reuses the one it passes in.
            this.positions = new List<GridPosition>(positions);

            pieceToSwap = GetPieceToSwap(ref this.positions, out direction);
        }

        /// <summary>
        /// Positions are ignored, so hints from different patterns that ask for the same move are
        /// equal. Expects a MatchHint: the unboxing cast throws for any other object, including
        /// null.
        /// </summary>
        public override bool Equals(object obj)
        {
            MatchHint other = (MatchHint)obj;
            return pieceToSwap.Equals(other.pieceToSwap) && direction == other.direction;
        }

        /// <summary>
        /// Built from the same two fields Equals compares, so equal hints hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int code = pieceToSwap.GetHashCode();
            code = code * 31 + direction.GetHashCode();

            return code;
        }

        /// <summary>
        /// Needs at least one position, since the aligned branches read element 0. Example: for
        /// (0,0),(1,0),(2,1) no column holds two cells, while row 0 holds two and leaves (2,1) as
        /// alone2. The row branch then returns (2,1) with Up, because 0 &lt; 1.
        /// </summary>
        static GridPosition GetPieceToSwap(ref List<GridPosition> positions, out Direction direction)
        {
            List<GridPosition> sameX = new List<GridPosition>(3);
            GridPosition alone = new GridPosition();
            // Stops at the first column holding two or more cells, with alone set to the last cell
            // outside that column. When no column qualifies, sameX ends holding one cell.
            for (int i = 0; i < positions.Count; i++)
            {
                sameX.Clear();
                for (int j = 0; j < positions.Count; j++)
                {
                    if (positions[j].x == positions[i].x)
                    {
                        sameX.Add(positions[j]);
                    }
                    else
                    {
                        alone = positions[j];
                    }
                }
                if (sameX.Count > 1)
                {
                    break;
                }
            }

            List<GridPosition> sameY = new List<GridPosition>(3);
            GridPosition alone2 = new GridPosition();
            for (int i = 0; i < positions.Count; i++)
            {
                sameY.Clear();
                for (int j = 0; j < positions.Count; j++)
                {
                    if (positions[j].y == positions[i].y)
                    {
                        sameY.Add(positions[j]);
                    }
                    else
                    {
                        alone2 = positions[j];
                    }
                }
                if (sameY.Count > 1)
                {
                    break;
                }
            }
            if (sameX.Count == positions.Count)
            {
                return CheckAlignedXCase(out direction, sameX);
            }
            else if (sameY.Count == positions.Count)
            {
                return CheckAlignedYCase(out direction, ref sameY);
            }


            // A tie in group size falls to the row branch. Example: (0,0),(0,1),(1,0) has two
            // cells in both column 0 and row 0, so (0,1) is returned with Up.
            if (sameX.Count > sameY.Count)
            {
                GridPosition first = sameX[0];
                if (first.x < alone.x)
                {
                    direction = Direction.Left;
                }
                else
                {
                    direction = Direction.Right;
                }

                return alone;
            }
            else
            {
                if (sameY[0].y < alone2.y)
                {
                    direction = Direction.Up;
                }
                else
                {
                    direction = Direction.Down;
                }

                return alone2;
            }
        }

        /// <summary>
        /// All cells share x, and second becomes the cell farthest in y from the first. If no cell
        /// sits next to the first, the first is the isolated one and the two swap roles. Example: y
        /// values 0, 1, 3 return the cell at y 3 with Up; y values 0, 2, 3 return the cell at y 0
        /// with Down.
        /// </summary>
        static GridPosition CheckAlignedXCase(out Direction direction, List<GridPosition> sameX)
        {
            GridPosition first = sameX[0];
            GridPosition second = first;

            int dist = 0;
            bool isAdjacent = false;
            for (int i = 1; i < sameX.Count; i++)
            {
                int tDist = Mathf.Abs(first.y - sameX[i].y);
                if (tDist == 1)
                {
                    isAdjacent = true;
                }
                if (tDist > dist)
                {
                    dist = tDist;
                    second = sameX[i];
                }
            }
            if (isAdjacent == false)
            {
                GridPosition temp = second;
                second = first;
                first = temp;
            }

            if (first.y < second.y)
            {
                direction = Direction.Up;
            }
            else
            {
                direction = Direction.Down;
            }
            return second;
        }

        /// <summary>
        /// Applies the same rule along x for cells sharing a row. It gives Left when the kept cell,
        /// first, has a smaller x than the returned one, and Right otherwise.
        /// </summary>
        static GridPosition CheckAlignedYCase(out Direction direction, ref List<GridPosition> sameY)
        {
            GridPosition first = sameY[0];
            GridPosition second = first;

            int dist = 0;
            bool isAdjacent = false;
            for (int i = 1; i < sameY.Count; i++)
            {
                int tDist = Mathf.Abs(first.x - sameY[i].x);
                if (tDist == 1)
                {
                    isAdjacent = true;
                }
                if (tDist > dist)
                {
                    dist = tDist;
                    second = sameY[i];
                }
            }
            if (isAdjacent == false)
            {
                GridPosition temp = second;
                second = first;
                first = temp;
            }

            if (first.x < second.x)
            {
                direction = Direction.Left;
            }
            else
            {
                direction = Direction.Right;
            }
            return second;
        }
    }
}
