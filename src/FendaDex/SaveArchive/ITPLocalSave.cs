/*
 * Lists local save files, writes a new save returning its info, and loads one.
 */
using System.Collections.Generic;

namespace FendaDex.SaveArchive
{
    public interface ITPLocalSave
    {
        IEnumerable<SaveFileInfo> GetSaveFiles();

        SaveFileInfo Save();

        void Load(SaveFileInfo fileInfo);
    }
}
