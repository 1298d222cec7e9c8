/*
 * Builds tp_ads_lost_impression with a single parameter, the ad location string.
 */
namespace FendaDex.Ads
{
	public class TPAdsLostImpressionAnalytics : TPAnalyticsEvent
	{
		protected override string EventName { get { return "tp_ads_lost_impression"; } }

		public TPAdsLostImpressionAnalytics(string adLocation)
		: base(1)
		{
			AddParameter("tadlocation", adLocation);
		}
	}
}
