/*
 * Contract a game implements for cloud saving: a game information string, the file paths to save,
 * and conflict resolution.
 */
using System.Collections.Generic;
using FendaDex.CloudSave;
using RSG;

namespace FendaDex.SaveArchive
{
    public interface IGameSaveManager
    {
        string GetGameInformation();

        IEnumerable<string> GetFilesPathsToSave();

        Promise<CloudSaveConflictResult> ResolveSaveConflict(ISaveFileHeader local, ISaveFileHeader remote);
    }
}
