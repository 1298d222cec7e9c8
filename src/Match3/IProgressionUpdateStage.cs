/*
 * Contract for setting the current stage from a new stage index.
 */
namespace Match3
{
    public interface IProgressionUpdateStage
    {
        void UpdateCurrentStage(int newStageIndex);
    }
}
