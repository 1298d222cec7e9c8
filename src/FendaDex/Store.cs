/*
 * Identifies an app store platform, with one member for Google and one for Apple.
 */
namespace FendaDex
{
    public enum Store
    {
        google,
        apple
    }
}
