/*
 * Builds a new TPAuth instance on each Create call.
 */
namespace FendaDex.Auth
{
    internal static class TPAuthFactory
    {
        public static TPAuth Create()
        {
            return new TPAuth();
        }
    }
}
