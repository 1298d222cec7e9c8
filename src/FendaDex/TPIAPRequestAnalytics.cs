/*
 * Reports an in-app purchase request with product id, currency code, purchase id and price, all
 * passed as strings.
 */
namespace FendaDex
{
	public class TPIAPRequestAnalytics : TPAnalyticsEvent
	{
		public TPIAPRequestAnalytics(string productId, string tCurrencyCode, string tIAPId, string tPrice) : base(4)
		{
			AddParameter("product_id", productId);
			AddParameter("tcurrency_code", tCurrencyCode);
			AddParameter("tiap_id", tIAPId);
			AddParameter("tprice", tPrice);
		}
		protected override string EventName { get { return "tp_iap_request"; } }
	}
}
