/*
 * Builds the tp_ads_impression event for one ad. It adds eight parameters: location, network, the
 * network, session-location, session and user order counters, ad type, and an impression id that
 * the clicked and completed events also send.
 */
namespace FendaDex.Ads
{
	public class TPAdsImpressionAnalytics : TPAnalyticsEvent
	{
		protected override string EventName { get { return "tp_ads_impression"; } }

		public TPAdsImpressionAnalytics(string adLocation, string adNetwork, double networkOrder, double sessionLocationOrder,
			double sessionOrder, string adType, double userOrder, string impressionId)
		: base(8)
		{
			AddParameter("tadlocation", adLocation);
			AddParameter("tadnetwork", adNetwork);
			AddParameter("tadnetwork_order", networkOrder);
			AddParameter("tadsession_lcation_order", sessionLocationOrder);
			AddParameter("tadsession_order", sessionOrder);
			AddParameter("tadtype", adType);
			AddParameter("taduser_order", userOrder);

			AddParameter("timpression_id", impressionId);
		}
	}
}
