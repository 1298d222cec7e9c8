/*
 * Contract with a single method that triggers the retry flow.
 */
namespace Match3
{
    public interface IMatch3RetryFlow
    {
        void TriggerRetryFlow();
    }
}
