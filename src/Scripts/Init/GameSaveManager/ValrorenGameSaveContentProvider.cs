using System;
using System.Collections.Generic;
using System.Linq;
using RSG;
using FendaDex.CloudSave;
using FendaDex.SaveArchive;

namespace Valroren
{
  public class ValrorenGameSaveContentProvider : IGameSaveManager
  {
    public string GetGameInformation()
    {
      return string.Empty;
    }

    public IEnumerable<string> GetFilesPathsToSave()
    {
      return Enumerable.Empty<string>();
    }

    public Promise<CloudSaveConflictResult> ResolveSaveConflict(ISaveFileHeader local, ISaveFileHeader remote)
    {
      var promise = new Promise<CloudSaveConflictResult>();
      promise.Reject(new NotSupportedException("Save conflict resolution is not supported."));
      return promise;
    }
  }
}
