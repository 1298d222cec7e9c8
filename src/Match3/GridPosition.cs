/*
 * Integer board coordinate with value equality, so it works as a dictionary and set key; y grows
 * downward, since Up subtracts one from y.
 */
namespace Match3
{
    public struct GridPosition
    {
        public int x;
        public int y;

        public GridPosition(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public GridPositionF ToGridPositionF()
        {
            return new GridPositionF(x, y);
        }

        /// <summary>
        /// Any object that is not a boxed GridPosition, null included, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is GridPosition))
            {
                return false;
            }

            var other = (GridPosition)obj;
            return x == other.x && y == other.y;
        }

        public override int GetHashCode()
        {
            // (2, 3) hashes to 65; (0, 31) and (1, 0) both hash to 31, and Equals tells them
            // apart.
            return x * 31 + y;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", x, y);
        }

        /// <summary>
        /// Compares the same fields as Equals, so == and Equals agree.
        /// </summary>
        public static bool operator ==(GridPosition left, GridPosition right)
        {
            return left.x == right.x && left.y == right.y;
        }

        public static bool operator !=(GridPosition left, GridPosition right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Steps one tile; a Direction value outside the four cases returns the position unchanged.
        /// </summary>
        public static GridPosition operator +(GridPosition position, Direction direction)
        {
            switch (direction)
            {
                case Direction.Up:
                    return new GridPosition(position.x, position.y - 1);
                case Direction.Down:
                    return new GridPosition(position.x, position.y + 1);
                case Direction.Left:
                    return new GridPosition(position.x - 1, position.y);
                case Direction.Right:
                    return new GridPosition(position.x + 1, position.y);
                default:
                    return position;
            }
        }
    }
}
