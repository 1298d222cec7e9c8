/*
 * Supplies a new AdNetworkQueueGenerator on every Create call.
 */
namespace FendaDex.Ads.Networks.Mediation
{
    class QueueGeneratorFactory : IQueueGeneratorFactory
    {
        public IQueueGenerator Create()
        {
            return new AdNetworkQueueGenerator();
        }
    }
}
