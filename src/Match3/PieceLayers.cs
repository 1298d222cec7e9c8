/*
 * Names two piece layers by reusing the matchable and treasure layer constants.
 */
namespace Match3
{
    public enum PieceLayers
    {
        normalPieces = Match3Constants.MATCHABLE_LAYER,
        fx = Match3Constants.TREASURE_LAYER
    }
}
