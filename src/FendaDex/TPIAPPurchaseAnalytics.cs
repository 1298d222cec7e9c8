/*
 * Reports an in-app purchase with product id, currency code, purchase id and price as strings,
 * plus restore and validity flags and any validation error text.
 */
namespace FendaDex
{
	public class TPIAPPurchaseAnalytics : TPAnalyticsEvent
	{
		public TPIAPPurchaseAnalytics(string productId, string tCurrencyCode, string tIAPId, string tPrice, bool tPurchaseRestore, bool tPurchaseValid, string tPurchaseValidateError) : base(7)
		{
			AddParameter("product_id", productId);
			AddParameter("tcurrency_code", tCurrencyCode);
			AddParameter("tiap_id", tIAPId);
			AddParameter("tprice", tPrice);
			AddParameter("tpurchase_restore", tPurchaseRestore);
			AddParameter("tpurchase_valid", tPurchaseValid);
			AddParameter("tpurchase_validate_error", tPurchaseValidateError);
		}
		protected override string EventName { get { return "tp_iap_purchase"; } }
	}
}
