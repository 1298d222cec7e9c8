/*
 * Ends the level after too many shuffles. The base call flags the statistics event as ended by
 * auto-reshuffle, then the game-over banner is shown with the stored callback.
 */
using Match3;
using System;

namespace Match3
{
	public class DefaultShuffleFlow : StrategyShuffleFlow
	{
		public DefaultShuffleFlow(Match3ScreenFlowController match3ScreenFlow, Action shuffleFlowAction) : base(match3ScreenFlow, shuffleFlowAction)
		{
		}

		public override void TriggerShuffleFlow()
		{
			base.TriggerShuffleFlow();
			_match3ScreenFlow.ShowGameOverBanner(_shuffleFlowAction, Match3ScreenFlowController.EndGameType.SHUFFLED_ENOUGH);
		}
	}
}
