/*
 * Base for go-to-map strategies. It holds the screen flow controller and leaves GoToMap empty for
 * subclasses to override.
 */
using Valroren;
using Match3;

namespace Match3
{
	public class StrategyMatch3ToMap : IMatch3GoToMap
	{
		protected Match3ScreenFlowController _match3ScreenFlow;

		public StrategyMatch3ToMap(Match3ScreenFlowController match3ScreenFlowController)
		{
			_match3ScreenFlow = match3ScreenFlowController;
		}

		public virtual void GoToMap()
		{
		}

	}
}
