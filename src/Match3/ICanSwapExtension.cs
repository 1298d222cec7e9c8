/*
 * Contract that can veto a swap between two pieces or the selection of one piece.
 */
namespace Match3
{
    public interface ICanSwapExtension
    {
        bool CanSwap(Piece p1, Piece p2);

        bool CanSelect(Piece p1);
    }
}
