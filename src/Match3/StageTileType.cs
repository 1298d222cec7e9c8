/*
 * Stage tile kinds, where a border tile carries the wall value.
 */
namespace Match3
{
    public enum StageTileType
    {
        borderTile = Match3Constants.WALL
    }
}
