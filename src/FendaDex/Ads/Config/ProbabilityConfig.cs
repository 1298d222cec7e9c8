/*
 * Holds a network's lottery weight and its backfill priority, both read-only after construction.
 */
namespace FendaDex.Ads.Config
{
	internal class ProbabilityConfig
	{
		public ProbabilityConfig(int weight, int backfill)
		{
			this.Weight = weight;
			this.Backfill = backfill;
		}

		public int Weight { get; private set; }
		public int Backfill { get; private set; }
	}
}
