/*
 * The parallel event strategy for a new stage index. Going past the last stage wins the event,
 * claims its reward and clamps the index to the last stage.
 */
using Match3;
using Valroren.SpecialEvents;
using FendaDex;
using UnityEngine;

namespace Valroren
{
  public class ParallelProgressionUpdateStage : StrategyUpdateStage
  {
    #region Lifecycle

    public ParallelProgressionUpdateStage(ProgressionController progressionController)
      : base(progressionController) { }

    #endregion

    #region IProgressionUpdateStage implementation

    /// <summary>
    /// Example: with 8 stages, a target of 9 marks the player as winner, claims the reward and
    /// stores 8. If the furthest stage was 6, it becomes 8.
    /// </summary>
    public override void UpdateCurrentStage(int newStageIndex)
    {
      if (newStageIndex < 1)
      {
        newStageIndex = 1;
      }
      else if (newStageIndex > _progressionController.progressionConfig.stages.Count)
      {
        ParallelProgressionPersistence.SetPlayerWon(true);
        TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager.ClaimReward(null);
        newStageIndex = _progressionController.progressionConfig.stages.Count;
      }
      ParallelProgressionEventData data = ParallelProgressionPersistence.GetCurrentParallelProgressionData();
      int furthestStage = data.FurthestStage;
      if (newStageIndex > furthestStage)
      {
        ParallelProgressionPersistence.SetFurthestStage(newStageIndex);
      }

      PlayerStatus.UpdateCurrentStage(newStageIndex);
    }

    #endregion
  }
}
