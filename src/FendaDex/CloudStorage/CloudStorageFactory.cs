/*
 * Returns a new FirebaseCloudStorage wrapping the given auth provider as the ICloudStorage
 * implementation.
 */
using FendaDex.Auth;
using FendaDex.CloudStorage.CloudStorageProviders;

namespace FendaDex.CloudStorage
{
    internal static class CloudStorageFactory
    {
        public static ICloudStorage Create(IAuthProvider authProvider)
        {
            return new FirebaseCloudStorage(authProvider);
        }
    }
}
