/*
 * Members take implicit values 0 to 13 in order, and Unity serializes enum fields as these
 * numbers, so reordering changes what stored values mean.
 */
namespace Valroren.Utils
{
    public enum RewardType
    {
        COIN_SMALL,
        COIN_MEDIUM,
        COIN_BIG,
        LIFE,
        INFINITE_LIVES_TIME,
        PREGAME_MORE_MOVES,
        PREGAME_RAINBOW,
        PREGAME_STRIPES_AND_BOMB,
        INGAME_POPSICLE,
        INGAME_STRIPED_POPSICLE,
        INGAME_RAINBOW,
        PREGAME_DOUBLE_LINE,
        PREGAME_DOUBLE_AREA,
        PREGAME_RAINBOW_AREA
    }
}
