/*
 * The default strategy for a new stage index.
 */
using Match3;
using FendaDex;
using UnityEngine;

namespace Valroren
{
  public class DefaultUpdateStage : StrategyUpdateStage
  {
    #region Lifecycle

    public DefaultUpdateStage(ProgressionController progressionController)
      : base(progressionController) { }

    #endregion

    #region IProgressionUpdateStage implementation

    public override void UpdateCurrentStage(int newStageIndex)
    {
      // Defining the stage
      if (newStageIndex < 1)
      {
        newStageIndex = 1;
      }
      else if (newStageIndex > _progressionController.progressionConfig.stages.Count
               || newStageIndex > TPSingleton<PlayerStatus>.Instance.lastStageOfMatch3Progression)
      {
        PlayerStatus.SetPlayerFinishedMatch3(true);
      }
      PlayerStatus.UpdateCurrentStage(newStageIndex);
      PlayerStatus.UnlockBoosters();
    }

    #endregion
  }
}
