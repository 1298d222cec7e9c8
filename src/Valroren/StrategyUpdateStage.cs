/*
 * The base update strategy. It holds the ProgressionController that subclasses read the stage
 * count from.
 */
using Match3;

namespace Valroren
{
  public class StrategyUpdateStage : IProgressionUpdateStage
  {
    #region Attributes

    protected ProgressionController _progressionController;

    #endregion

    #region Lifecycle

    public StrategyUpdateStage(ProgressionController progressionController)
    {
      _progressionController = progressionController;
    }

    #endregion

    #region IProgressionUpdateStage implementation

    /// <summary>
    /// Does nothing here. Each concrete strategy overrides it to clamp and save the index.
    /// </summary>
    public virtual void UpdateCurrentStage(int newStageIndex) { }

    #endregion
  }
}
