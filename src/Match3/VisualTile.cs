/*
 * Holds one visual piece behaviour per board layer, each null until assigned.
 */
namespace Match3
{
    public class VisualTile
    {
        public VisualPieceBehaviour[] layers;

        public VisualTile()
        {
            layers = new VisualPieceBehaviour[Match3Constants.NUMBER_OF_LAYERS];
        }
    }
}
