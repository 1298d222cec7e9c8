/*
 * Base retry strategy. It holds the screen flow controller and an empty TriggerRetryFlow.
 */
using Match3;

namespace Match3
{
	public class StrategyRetryFlow : IMatch3RetryFlow
	{
		/// <summary>
		/// Subclasses use this as a modulus on the try count to decide when to suggest a booster.
		/// </summary>
		public const int NUMBER_FAIL_TRIES = 4;
		protected Match3ScreenFlowController _match3ScreenFlow;

		public StrategyRetryFlow(Match3ScreenFlowController match3ScreenFlow)
		{
			_match3ScreenFlow = match3ScreenFlow;
		}

		public virtual void TriggerRetryFlow()
		{
		}

	}
}
