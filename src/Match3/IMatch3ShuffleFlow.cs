/*
 * Contract with a single method that triggers the shuffle flow.
 */
namespace Match3
{
    public interface IMatch3ShuffleFlow
    {
        void TriggerShuffleFlow();
    }
}
