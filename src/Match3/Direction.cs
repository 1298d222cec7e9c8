/*
 * The four grid directions; GridPosition's + operator turns each into a one-tile step.
 */
namespace Match3
{
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }
}
