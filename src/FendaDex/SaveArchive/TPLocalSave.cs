/*
 * Writes encoded save archives into one folder and keeps an in-memory set of the archives it
 * knows. Save asks the archive for a fresh SaveFile, encodes it, names the file after the cloud
 * save id, writes it and registers it. Load decodes and restores only archives already in that
 * set. Initialize fills the set by decoding every matching file in the folder, logging and
 * skipping any that fail to decode. Archives that were on disk before start-up are therefore
 * loadable only once Initialize has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FendaDex.Persistence;
using UnityEngine;

using AssertionException = UnityEngine.Assertions.AssertionException;

namespace FendaDex.SaveArchive
{
    internal class TPLocalSave : ITPAppComponent, ITPLocalSave
    {
        private const string SAVE_FILE_EXTENSION = ".tpsavearchive";
        private const string SAVE_FILE_NAME_PATTERN = "*.tpsavearchive";
        private readonly ISaveArchive saveArchive;
        private readonly ISaveFileEncoder fileEncoder;
        private readonly string saveFilesPath;
        /// <summary>
        /// Despite its name this is a set of infos; membership is decided by archive path alone.
        /// </summary>
        private readonly HashSet<SaveFileInfo> saveFilePathsByFileInfo = new HashSet<SaveFileInfo>();

        public TPLocalSave(ISaveArchive saveArchive, ISaveFileEncoder fileEncoder, string saveFilesPath)
        {
            saveArchive.ThrowIfNull("saveArchive");
            saveFilesPath.ThrowIfNull("saveFilesPath");
            fileEncoder.ThrowIfNull("fileEncoder");

            this.saveArchive = saveArchive;
            this.saveFilesPath = saveFilesPath;
            this.fileEncoder = fileEncoder;
        }

        public IEnumerable<SaveFileInfo> GetSaveFiles()
        {
            return saveFilePathsByFileInfo;
        }
        
        public SaveFileInfo Save()
        {
            SaveFile saveFile = saveArchive.CreateSave();
            byte[] fileData = fileEncoder.Encode(saveFile);
            // The file name comes from the save id. A later Save with the same id writes to the
            // same path, replacing the earlier archive.
            string fileName = saveFile.Header.CloudSaveID.RemoveInvalidFileNameCharacters();
            string fullPath = Path.Combine(saveFilesPath, fileName + SAVE_FILE_EXTENSION);
            SaveFileToDisk(fileData, fullPath);

            // Encode has already turned the header's paths relative, but only the game text is
            // read from the header here.
            return RegisterSaveFile(saveFile, fullPath);
        }

        public void Load(SaveFileInfo fileInfo)
        {
            // Contains uses path equality, so a freshly built info with a registered path also
            // passes.
            if (saveFilePathsByFileInfo.Contains(fileInfo))
            {
                SaveFile saveFile = DecodeFileFromDisk(fileInfo.ArchivePath);
                saveArchive.RestoreSave(saveFile);
            }
            else
            {
                throw new ArgumentException("FileInfo corresponding file do not exist.");
            }
        }

        private void SaveFileToDisk(byte[] fileData, string path)
        {
            // Creating an existing folder is a no-op, so this only matters before the first write.
            Directory.CreateDirectory(saveFilesPath);
            File.WriteAllBytes(path, fileData);
        }

        private SaveFile DecodeFileFromDisk(string path)
        {
            byte[] fileContent = File.ReadAllBytes(path);
            return fileEncoder.Decode(fileContent);
        }

        private SaveFileInfo RegisterSaveFile(SaveFile saveFile, string fileName)
        {
            string gameInformation = saveFile.Header.GameInformationText;
            SaveFileInfo info = new SaveFileInfo(gameInformation, fileName);
            // HashSet.Add keeps an existing equal element. Removing first lets the new info, with
            // the latest game text, replace the one already stored for that path.
            saveFilePathsByFileInfo.Remove(info);
            saveFilePathsByFileInfo.Add(info);
            return info;
        }

        #region ITPAppComponent
        void ITPAppComponent.Initialize()
        {
            // A missing folder means no saves have been written yet, so nothing is registered.
            if (!Directory.Exists(saveFilesPath))
            {
                return;
            }
            
            string[] saveFileNames = Directory.GetFiles(saveFilesPath, SAVE_FILE_NAME_PATTERN);
            for (int i = 0; i < saveFileNames.Length; i++)
            {
                try
                {
                    SaveFile file = DecodeFileFromDisk(saveFileNames[i]);
                    RegisterSaveFile(file, saveFileNames[i]);
                }
                catch (Exception e)
                {
                    // A single unreadable archive is logged and skipped, so the rest still get
                    // registered.
                    Debug.LogException(e);
                }
            }
        }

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
