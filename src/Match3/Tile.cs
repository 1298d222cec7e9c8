/*
 * Logical board cell with grid coordinates, one piece id per layer and behaviour flags; a new tile
 * starts with every layer set to EMPTY_TILE.
 */
namespace Match3
{
    public class Tile
    {
        public int x;
        public int y;
        public int[] layers;

        public bool isSpawner;
        public bool isBubbleSpawner;
        public bool isVanishTile;
        public bool isBubbleVanishTile;
        public bool hasDefaultPiece;

        public Tile()
        {
            layers = new int[Match3Constants.NUMBER_OF_LAYERS];
            for (int i = 0; i < layers.Length; i++)
            {
                layers[i] = Match3Constants.EMPTY_TILE;
            }
        }
    }
}
