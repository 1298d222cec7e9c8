namespace Match3
{
  /// <summary>
  /// Implementation for IMatch3EndGameWin.
  /// To be used with default context.
  /// </summary>
  public class DefaultEndGameWin : StrategyEndGameWin
  {
    #region IMatch3EndGameWin implementation

    /// <summary>
    /// Runs the shared stage-clear bookkeeping first, then grants one extra shell as the reward for
    /// this context.
    /// </summary>
    public override void CommitStageClear()
    {
      base.CommitStageClear();
      PlayerStatus.SetCurrentShells(PlayerStatus.GetCurrentShells() + 1, "kMatch3Reward");
    }
    #endregion
  }
}
