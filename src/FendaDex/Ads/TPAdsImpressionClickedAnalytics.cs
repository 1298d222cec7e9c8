/*
 * Builds tp_ads_impression_clicked, whose only parameter is the impression id that
 * tp_ads_impression also sends.
 */
namespace FendaDex.Ads
{
	public class TPAdsImpressionClickedAnalytics : TPAnalyticsEvent
	{
		protected override string EventName { get { return "tp_ads_impression_clicked"; } }

		public TPAdsImpressionClickedAnalytics(string impressionId)
		: base(1)
		{
			AddParameter("timpression_id", impressionId);
		}
	}
}
