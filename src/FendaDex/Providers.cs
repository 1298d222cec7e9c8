/*
 * Names two providers, Facebook and Firebase, pinned to 0 and 1.
 */
namespace FendaDex
{
    public enum Providers
    {
        Facebook = 0,
        Firebase = 1
    }
}
