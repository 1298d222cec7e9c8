/*
 * Cloud save hooks. No game information and no files are provided. On a conflict, the conflict
 * view prefab is loaded from Resources and created, and its manual solver returns a promise that
 * resolves with the player's choice between local and remote.
 */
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
    private const string CONFLICT_VIEW_PATH = "CloudSaveAssets/DefaultCloudSaveConflictView";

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
      var view = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<UnityEngine.GameObject>(CONFLICT_VIEW_PATH));
      return view.GetComponent<CloudSaveConflictManualSolver>().RequestSolution(local, remote);
    }
  }
}
