namespace FendaDex.TPDefaultAnalyticsEvents
{
	public class TPFacebookTransactionAnalytics : TPAnalyticsEvent
	{
		/// <summary>
		/// fbFromID is a must have value
		/// fbToID is optional, just make sure to pass the right value in. Example: for effect, pass "Effect"
		/// productName just pass in whatever you want
		/// </summary>
		public TPFacebookTransactionAnalytics(string fbTransactionType, string fbFromID, string fbToID, string productName) : base(4)
		{
			AddParameter("fb_transaction_type", fbTransactionType);
			AddParameter("fb_from_id", fbFromID);

			// fb_to_id is left out when null or empty, so the event can have only three
			// parameters.
			if (!string.IsNullOrEmpty(fbToID))
			{
				AddParameter("fb_to_id", fbToID);
			}
			AddParameter("product_name", productName);
		}

		protected override string EventName { get { return "tp_facebook_transaction"; } }
	}
}
