/*
 * Alias for the stage editor: the main piece layer is the matchable layer index.
 */
namespace Match3.StageEditor
{
    public static class PieceConfigs
    {
        public const int LAYER_MAIN = Match3Constants.MATCHABLE_LAYER;
    }
}
