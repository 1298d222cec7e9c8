/*
 * DEFAULT has value 0, so fields of this type start there.
 */
namespace Valroren
{
    public enum GameContext
    {
        DEFAULT,
        EVENT_PARALLEL_PROGRESSION
    }
}
