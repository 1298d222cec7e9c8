/*
 * Builds tp_ads_impression_completed from the impression id and the caller's completed flag, which
 * is sent under the key complete.
 */
namespace FendaDex.Ads
{
	public class TPAdsImpressionCompletedAnalytics : TPAnalyticsEvent
	{
		protected override string EventName { get { return "tp_ads_impression_completed"; } }

		public TPAdsImpressionCompletedAnalytics(bool completed, string impressionId)
		: base(2)
		{
			AddParameter("timpression_id", impressionId);
			AddParameter("complete", completed);
		}
	}
}
