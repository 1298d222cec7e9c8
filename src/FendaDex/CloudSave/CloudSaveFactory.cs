/*
 * Builds CloudSaveServices from the given collaborators, passing the shared TPObjectSerializer
 * instance as the serializer for header metadata.
 */
namespace FendaDex.CloudSave
{
    using FendaDex.CloudStorage;
    using FendaDex.Persistence;
    using FendaDex.SaveArchive;

    internal static class CloudSaveFactory
    {
        public static CloudSaveServices Create(IGameSaveManager saveManager, ICloudStorage cloudStorage, ISaveArchive saveArchive, ISaveFileEncoder fileEncoder)
        {
            return new CloudSaveServices(saveManager, cloudStorage, saveArchive, fileEncoder, TPObjectSerializer.Instance);
        }
    }
}
