/*
 * Internal contract to create, identify, check and restore saves, with events for archive start
 * and around restoring.
 */
using System;

namespace FendaDex.SaveArchive
{
    internal interface ISaveArchive
    {
        event Action ArchiveStarting;

        event Action SaveRestoring;

        event Action SaveRestored;

        SaveFile CreateSave();

        string GetCurrentSaveId();

        bool CheckCompatibility(SaveFileHeader saveFileHeader);

        void RestoreSave(SaveFile saveFile);
    }
}
