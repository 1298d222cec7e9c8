/*
 * Distinguishes touch input from click input.
 */
namespace FendaDex
{
    public enum InteractionType
    {
        touch,
        click
    }
}
