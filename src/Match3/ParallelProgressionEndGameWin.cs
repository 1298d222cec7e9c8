using Valroren.SpecialEvents;

namespace Match3
{
  /// <summary>
  /// Implementation for IMatch3EndGameWin.
  /// To be used with the parallel progression context.
  /// </summary>
  public class ParallelProgressionEndGameWin : StrategyEndGameWin
  {
    #region IMatch3EndGameWin implementation

    /// <summary>
    /// The shared bookkeeping, including the stage advance, runs before the parallel-progression
    /// reset is dropped and the win is recorded.
    /// </summary>
    public override void CommitStageClear()
    {
      base.CommitStageClear();
      ParallelProgressionPersistence.UnregisterParallelProgressionReset();
      ParallelProgressionPersistence.SetWonLastStage(true);
    }

    #endregion
  }
}
