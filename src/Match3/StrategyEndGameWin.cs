/*
 * Base steps for a won stage. Goal and level statistics are logged before the statistics are
 * reset, so the logged data is not lost. The player is marked as having won, attempts on the level
 * are reset and a life is given back. Last, the stage index moves forward by one.
 */
using Valroren.Analytics;
using FendaDex;

namespace Match3
{
  /// <summary>
  /// Default strategy implementation for IMatch3EndGameWin.
  /// </summary>
  public class StrategyEndGameWin : IMatch3EndGameWin
  {
    #region IMatch3EndGameWin implementation

    public virtual void CommitStageClear()
    {
      GoalsManager.instance.LogGoalsAnalytics();

      Match3Statistics.Instance.SetLevelFinishedStatus(true);
      Match3Statistics.Instance.LogGameLevelFinishEvents();
      Match3Statistics.Instance.Reset();

      TPSingleton<PlayerStatus>.Instance.wonMatch3Stage = true;
      PlayerStatus.ResetNumberOfTimesOnActualLevel();
      PlayerStatus.LiberateLifeByGameWin();

      ProgressionController.UpdateCurrentStageIndex(1);
    }
    #endregion
  }
}
