/*
 * Builds the tp_ads_cache_completed analytics event for one ad cache attempt. It adds six
 * parameters: network, type, backfill index, completed flag, load time and request id, and base(6)
 * matches that count.
 */
namespace FendaDex.Ads
{
	public class TPAdsCacheCompletedAnalytics : TPAnalyticsEvent
	{
		protected override string EventName { get { return "tp_ads_cache_completed"; } }

		public TPAdsCacheCompletedAnalytics(string adNetwork, string adType, double backfillIndex, bool cacheCompleted,
			double cacheLoadTime, string cacheRequestId)
		: base(6)
		{
			AddParameter("tadnetwork", adNetwork);
			AddParameter("tadtype", adType);

			AddParameter("tbackfill_index", backfillIndex);
			AddParameter("tcache_completed", cacheCompleted);
			AddParameter("tcache_load_time", cacheLoadTime);
			AddParameter("tcache_request_id", cacheRequestId);
		}
	}
}
