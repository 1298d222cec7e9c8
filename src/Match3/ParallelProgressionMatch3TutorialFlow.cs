/*
 * Parallel-progression tutorial flow that keeps the empty base methods, so it shows no tutorials.
 */
using Match3;

namespace Match3
{
	public class ParallelProgressionMatch3TutorialFlow : StrategyMatch3TutorialFlow
	{
		public ParallelProgressionMatch3TutorialFlow(Match3ScreenFlowController match3ScreenFlow) : base(match3ScreenFlow)
		{
		}

	}
}
