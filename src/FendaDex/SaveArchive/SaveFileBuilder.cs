/*
 * Reads every listed file from disk into memory and wraps the bytes in a SaveFile. The SaveFile
 * also carries a header holding the given versions, game text and save id, plus the current UTC
 * time. The sizes map is filled from the bytes just read, so each recorded size equals its file's
 * length. An empty engine name is filled with a default only after the rest of the header is
 * built.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FendaDex.SaveArchive
{
    internal static class SaveFileBuilder
    {
        private const string DEFAULT_ENGINE_NAME = "unity";

        public static SaveFile CreateSaveFile(ICollection<string> filesPaths, int gameFixture, int tpFixture, string gameInformation, string saveId)
        {
            filesPaths.ThrowIfNull("filePaths");
            // A null list throws through ThrowIfNull, and an empty one throws here, so a save
            // always holds at least one file.
            if (filesPaths.Count == 0)
            {
                throw new ArgumentException("The list of paths is empty.");
            }

            SaveFileHeader header = new SaveFileHeader
            {
                FilesOrder = filesPaths,
                GameFixtureVersion = gameFixture,
                LibraryFixtureVersion = tpFixture,
                GameInformationText = gameInformation,
                CloudSaveID = saveId,
                UtcTimestamp = DateTime.UtcNow
            };
            Dictionary<string, int> fileSizes = new Dictionary<string, int>();
            Dictionary<string, byte[]> filesInSave = new Dictionary<string, byte[]>();
            // A missing file makes ReadAllBytes throw. A path listed twice makes Add throw
            // ArgumentException before the header is finished.
            foreach (string filePath in filesPaths)
            {
                byte[] file = File.ReadAllBytes(filePath);
                filesInSave.Add(filePath, file);
                fileSizes.Add(filePath, file.Length);
            }

            header.FileSizes = fileSizes;

            ComplementHeaderWithDefaultValues(header);

            return new SaveFile
            {
                Header = header,
                FilesInSave = filesInSave
            };
        }

        /// <summary>
        /// CreateSaveFile never sets GameEngine, so every header built here ends up with the
        /// default engine name. The encoder rejects headers whose engine is empty.
        /// </summary>
        private static void ComplementHeaderWithDefaultValues(SaveFileHeader fileHeader)
        {
            if (string.IsNullOrEmpty(fileHeader.GameEngine))
            {
                fileHeader.GameEngine = DEFAULT_ENGINE_NAME;
            }
        }
    }
}
