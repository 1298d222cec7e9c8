/*
 * Base player-status setup: registers a life for consumption and counts one more attempt on the
 * current level. Subclasses extend Setup.
 */
using Valroren;

namespace Match3
{
	public class StrategyMatch3PlayerStatus : IMatch3PlayerStatusSetup
	{
		public StrategyMatch3PlayerStatus()
		{
		}

		public virtual void Setup()
		{
			PlayerStatus.RegisterLifeToBeConsumed();
			PlayerStatus.IncrementNumberOfTimesOnActualLevel();
		}
	}
}
