/*
 * Base shuffle-end strategy. It keeps the controller and the callback handed to the game-over
 * banner.
 */
using Valroren;
using Match3;
using System;
using Valroren.Analytics;

namespace Match3
{
	public class StrategyShuffleFlow : IMatch3ShuffleFlow
	{
		protected Match3ScreenFlowController _match3ScreenFlow;
		protected Action _shuffleFlowAction;

		public StrategyShuffleFlow(Match3ScreenFlowController match3ScreenFlow, Action shuffleFlowAction)
		{
			_match3ScreenFlow = match3ScreenFlow;
			_shuffleFlowAction = shuffleFlowAction;
		}

		/// <summary>
		/// Subclasses call this first so the level-finished statistics record an auto-reshuffle
		/// ending before any banner appears.
		/// </summary>
		public virtual void TriggerShuffleFlow()
		{
			Match3Statistics.Instance.GameLevelFinishedEvent.autoReshuffleEndGame = true;
		}

	}
}
