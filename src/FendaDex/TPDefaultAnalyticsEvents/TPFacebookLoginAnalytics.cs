/*
 * Builds a login event from the logged-in user's profile and friend count, both read from TPApp
 * when the event is constructed.
 */
namespace FendaDex.TPDefaultAnalyticsEvents
{
	public class TPFacebookLoginAnalytics : TPAnalyticsEvent
	{
		public TPFacebookLoginAnalytics(string actionType) : base(5)
		{
			AddParameter("fb_action", actionType);

			// With no logged user, the constructor stops after fb_action, so the event holds that
			// one parameter.
			if (TPApp.Login.LoggedUser == null)
			{
				FenleLix.LogError("[TPFacebookLoginAnalytics] There is no logged user (value is null). Will not send analytics.");
				return;
			}

			AddParameter("fb_name", TPApp.Login.LoggedUser.Name);
			AddParameter("fb_id", TPApp.Login.LoggedUser.Id);
			AddParameter("fb_profile_pic_link", TPApp.Login.LoggedUser.PictureUrl);

			var friends = TPApp.Social.CachedFriends;

			// With no cached friends list, the count is added only when the fetch callback runs,
			// and only if it returns a list.
			if (friends == null)
			{
				TPApp.Social.FetchFriends(friends2 =>
				{
					if (friends2 != null)
					{
						AddParameter("fb_friends_in_app", friends2.Count);
					}
				});
			}
			else
			{
				AddParameter("fb_friends_in_app", friends.Count);
			}
		}

		protected override string EventName { get { return "tp_facebook_login"; } }
	}
}
