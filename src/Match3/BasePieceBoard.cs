/*
 * Exposes the board width and height constants as X and Y sizes.
 */
namespace Match3
{
    public static class BasePieceBoard
    {
        public const int X_SIZE = Match3Constants.BOARD_WIDTH;
        public const int Y_SIZE = Match3Constants.BOARD_HEIGHT;
    }
}
