/*
 * Mutable pair of a current piece count and its maximum.
 */
namespace Match3
{
    public class PieceCounter
    {
        public int actualCount;
        public int maxCount;
    }
}
