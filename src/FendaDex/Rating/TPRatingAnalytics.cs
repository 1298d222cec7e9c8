/*
 * Builds the tp_rating event, whose one parameter is the chosen rating option.
 */
namespace FendaDex.Rating
{
	public class TPRatingAnalytics : TPAnalyticsEvent
	{
		protected override string EventName { get { return "tp_rating"; } }

		public TPRatingAnalytics(string ratingOption)
		: base (1)
		{
			AddParameter("rating", ratingOption);
		}
	}
}
