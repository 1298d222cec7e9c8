/*
 * Declares one factory method, Create, which supplies an IQueueGenerator.
 */
namespace FendaDex.Ads.Networks.Mediation
{
    internal interface IQueueGeneratorFactory
    {
        IQueueGenerator Create();
    }
}
