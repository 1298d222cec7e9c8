/*
 * Distinguishes a pre-game context from a retry, values 0 and 1.
 */
namespace Match3
{
    public enum PreGameContext
    {
        PreGame,
        Retry
    }
}
