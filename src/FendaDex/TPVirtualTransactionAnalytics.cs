/*
 * Reports a currency transaction with its id, credit field, current credit, credit delta and
 * source; current credit and delta are sent as doubles.
 */
namespace FendaDex
{
	public class TPVirtualTransactionAnalytics : TPAnalyticsEvent
	{
		public TPVirtualTransactionAnalytics(
			string transactionId,
			string transactionCredit,
			double creditCurrent,
			double creditDelta,
			string transactionSource
			) : base(5)
		{
			AddParameter("transaction_id", transactionId);
			AddParameter("transaction_credit", transactionCredit);
			AddParameter("credit_current", creditCurrent);
			AddParameter("credit_delta", creditDelta);
			AddParameter("transaction_source", transactionSource);
		}
		protected override string EventName { get { return "tp_virtual_transaction"; } }
	}
}
