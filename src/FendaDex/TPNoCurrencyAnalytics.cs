/*
 * Reports a failed currency transaction with the same fields as TPVirtualTransactionAnalytics,
 * each key prefixed "fail_"; current credit and delta are sent as doubles.
 */
namespace FendaDex
{
	public class TPNoCurrencyAnalytics : TPAnalyticsEvent
	{
		public TPNoCurrencyAnalytics(
			string transactionId,
			string transactionCredit,
			double creditCurrent,
			double creditDelta,
			string transactionSource
			) : base(5)
		{
			AddParameter("fail_transaction_id", transactionId);
			AddParameter("fail_transaction_credit", transactionCredit);
			AddParameter("fail_credit_current", creditCurrent);
			AddParameter("fail_credit_delta", creditDelta);
			AddParameter("fail_transaction_source", transactionSource);
		}
		protected override string EventName { get { return "tp_no_currency"; } }
	}
}
