/*
 * On a loss, consumes a life and sets LostAllLives when none remain. It then marks the game over,
 * checks whether event progression must reset, and always returns to the map without offering a
 * retry popup.
 */
using Match3;
using Valroren.SpecialEvents;

namespace Match3
{
	public class ParallelProgressionRetryFlow : StrategyRetryFlow
	{
		public ParallelProgressionRetryFlow(Match3ScreenFlowController match3ScreenFlow) : base(match3ScreenFlow)
		{
		}

		public override void TriggerRetryFlow()
		{
			PlayerStatus.ConsumeLifeByGameLose();
			PlayerStatus.Instance.LostAllLives = PlayerStatus.GetCurrentLives() <= 0;

			Match3Controller.instance.SetGameOver(true);
			ParallelProgressionPersistence.CheckResetParallelProgression();
			_match3ScreenFlow.LoadMapScene();
		}
	}
}
