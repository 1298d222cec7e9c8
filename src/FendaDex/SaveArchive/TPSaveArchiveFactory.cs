/*
 * Builds a TPSaveArchive from its dependencies; the library paths it receives end up in every save
 * that archive creates.
 */
using FendaDex.Fixture;

namespace FendaDex.SaveArchive
{
    internal static class TPSaveArchiveFactory
    {
        public static TPSaveArchive Create(IGameSaveManager gameSaveManager, IFixtureVersionsProvider fixtureVersionsProvider, params string[] libraryFilePaths)
        {
            return new TPSaveArchive(gameSaveManager, fixtureVersionsProvider, libraryFilePaths);
        }
    }
}
