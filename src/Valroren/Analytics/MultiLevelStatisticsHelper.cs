/*
 * Per-level holder for the grass analytics helper and the twig and pearl goal counters, which
 * start at zero.
 */
namespace Valroren.Analytics
{
    public class MultiLevelStatisticsHelper
    {
        public GrassAnalyticsHelper GrassAnalyticsHelper;
        public int TwigGoals;
        public int PearlGoals;

        public MultiLevelStatisticsHelper()
        {
            GrassAnalyticsHelper = new GrassAnalyticsHelper();
            TwigGoals = 0;
            PearlGoals = 0;
        }
    }
}
