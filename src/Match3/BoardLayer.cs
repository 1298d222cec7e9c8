/*
 * Chain and Piece equal the chain and matchable layer indices from Match3Constants.
 */
namespace Match3
{
    public enum BoardLayer
    {
        Chain = Match3Constants.CHAIN_LAYER,
        Piece = Match3Constants.MATCHABLE_LAYER
    }
}
