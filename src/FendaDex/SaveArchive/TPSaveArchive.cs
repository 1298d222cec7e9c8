/*
 * Gathers the game's save files plus fixed library files into a SaveFile. It also writes a
 * SaveFile's contents back over files on disk after a version check. CreateSave asks the game
 * manager for paths, raises ArchiveStarting, then builds the save through SaveFileBuilder with the
 * current versions and a persistent save id. RestoreSave rejects saves whose game or library
 * version is newer than the running ones. It then raises SaveRestoring, writes every file and
 * raises SaveRestored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FendaDex.Fixture;
using FendaDex.Persistence;

namespace FendaDex.SaveArchive
{
    internal class TPSaveArchive : ITPAppComponent, ISaveArchive
    {
        /// <summary>
        /// Player-preferences key under which the generated save id is stored.
        /// </summary>
        internal static string CURRENT_SAVE_ID = "tp_currentSaveId";

        private readonly IGameSaveManager gameSaveManager;
        private readonly ICollection<string> libraryPaths;
        private readonly string gameInformation;
        private readonly IFixtureVersionsProvider fixtureVersionsProvider;

        public TPSaveArchive(IGameSaveManager gameSaveManager, IFixtureVersionsProvider fixtureVersionsProvider, params string[] libraryFilePaths)
        {
            libraryFilePaths.ThrowIfNull("libraryFilePaths");
            gameSaveManager.ThrowIfNull("gameSaveManager");
            fixtureVersionsProvider.ThrowIfNull("fixtureVersionsProvider");

            this.gameSaveManager = gameSaveManager;
            libraryPaths = libraryFilePaths;
            this.fixtureVersionsProvider = fixtureVersionsProvider;
        }

        /// <summary>
        /// Equal or older versions pass. Example: a save with game version 3 is accepted when the
        /// running game is at 5 and rejected when it is at 2. A null header fails.
        /// </summary>
        public bool CheckCompatibility(SaveFileHeader saveFileHeader)
        {
            return saveFileHeader != null
                && saveFileHeader.GameFixtureVersion <= fixtureVersionsProvider.GameFixtureVersion
                && saveFileHeader.LibraryFixtureVersion <= fixtureVersionsProvider.TPFixtureVersion;
        }
        
        public event Action ArchiveStarting;

        public event Action SaveRestoring;

        public event Action SaveRestored;

        public void RestoreSave(SaveFile saveFile)
        {
            saveFile.ThrowIfNull("saveFile");

            if (!CheckCompatibility(saveFile.Header))
            {
                throw new InvalidOperationException("Save file not compatible.");
            }

            if (SaveRestoring != null)
            {
                SaveRestoring();
            }

            // If a write throws, the files already written stay changed and SaveRestored is not
            // raised.
            ApplySaveFile(saveFile);

            if (SaveRestored != null)
            {
                SaveRestored();
            }
        }

        public string GetCurrentSaveId()
        {
            string currentSaveId;
            // The id is generated once and then stored, so every later call and every save made
            // through CreateSave reuses it.
            if (!TPPlayerPrefs.Instance.TryGet(CURRENT_SAVE_ID, out currentSaveId))
            {
                currentSaveId = TPAnalytics.GenerateUniqueString();
                TPPlayerPrefs.Instance.Set(CURRENT_SAVE_ID, currentSaveId);
            }

            return currentSaveId;
        }

        public SaveFile CreateSave()
        {
            IEnumerable<string> gameFilePaths = gameSaveManager.GetFilesPathsToSave();
            gameFilePaths.ThrowIfNull("gameFilePaths");

            // ArchiveStarting handlers run after the paths are gathered but before any file is
            // read. Content they write to those files is therefore captured.
            if (ArchiveStarting != null)
            {
                ArchiveStarting();
            }

            // Game paths come first and library paths after; this is the order of files in the
            // archive. A path present in both lists makes the builder throw.
            var filesPaths = gameFilePaths.Concat(libraryPaths).ToList();
            string gameInformation = gameSaveManager.GetGameInformation();
            SaveFile saveFile = SaveFileBuilder.CreateSaveFile(filesPaths, fixtureVersionsProvider.GameFixtureVersion, fixtureVersionsProvider.TPFixtureVersion, gameInformation, GetCurrentSaveId());
            return saveFile;
        }

        private static void ApplySaveFile(SaveFile saveFile)
        {
            saveFile.ThrowIfNull("saveFile");

            foreach (var file in saveFile.FilesInSave)
            {
                string filePath = file.Key;
                byte[] fileContent = file.Value;
                // Each file is overwritten whole at the absolute path decoded from the archive.
                File.WriteAllBytes(filePath, fileContent);
            }
        }

        #region ITPAppComponent
        void ITPAppComponent.Initialize() { }

        void ITPAppComponent.Shutdown() { }

        void ITPAppComponent.NotifyAppPause() { }

        void ITPAppComponent.NotifyAppResume() { }

        void ITPAppComponent.NotifyGotFocus() { }

        void ITPAppComponent.NotifyLostFocus() { }

        void ITPAppComponent.ForcePersist() { }

        bool ITPAppComponent.Initialized()
        {
            return true;
        }
        #endregion ITPAppComponent
    }
}
