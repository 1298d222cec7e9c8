/*
 * Holds two grid positions; a list of these is passed to AutoShuffle.
 */
namespace Match3
{
    public struct ShuffleInfo
    {
        public GridPosition p1;
        public GridPosition p2;
    }
}
