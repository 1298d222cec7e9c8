/*
 * Runs the inherited life and attempt bookkeeping first, then registers a reset of the
 * parallel-progression persistence.
 */
using Valroren.SpecialEvents;

namespace Match3
{
	public class ParallelProgressionMatch3PlayerStatus : DefaultMatch3PlayerStatus
	{
		public ParallelProgressionMatch3PlayerStatus()
		{
		}

		public override void Setup()
		{
			base.Setup();
			ParallelProgressionPersistence.RegisterParallelProgressionReset();
		}
	}
}
