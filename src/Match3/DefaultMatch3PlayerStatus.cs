/*
 * Player-status setup that inherits the base Setup unchanged.
 */
namespace Match3
{
	public class DefaultMatch3PlayerStatus : StrategyMatch3PlayerStatus
	{
		public DefaultMatch3PlayerStatus()
		{
		}
	}
}
