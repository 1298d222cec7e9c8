/*
 * Names the board layers after the chain, matchable and grass layer constants.
 */
namespace Match3
{
    public static class BOARD_LAYER
    {
        public const int OBSTACLES = Match3Constants.CHAIN_LAYER;
        public const int MAIN = Match3Constants.MATCHABLE_LAYER;
        public const int BASE = Match3Constants.GRASS_LAYER;
    }
}
