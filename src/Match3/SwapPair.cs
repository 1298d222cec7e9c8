/*
 * Holds the two grid positions of a swap: source and target cell.
 */
namespace Match3
{
    public struct SwapPair
    {
        public GridPosition from;
        public GridPosition to;
    }
}
