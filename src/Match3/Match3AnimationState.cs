/*
 * States of the board animation machine; Idle and Hint count as waiting for player input.
 */
namespace Match3
{
    public enum Match3AnimationState
    {
        Idle,
        Hint,
        Swap,
        DoubleSwap,
        Destroy,
        Instantiate,
        Gravity,
        Shuffle,
        PreIdle,
        Bonus,
        EndGame
    }
}
