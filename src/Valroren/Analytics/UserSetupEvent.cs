/*
 * Defines the user_setup event, recording the title and name passed to the constructor as its two
 * parameters.
 */
using FendaDex;

namespace Valroren.Analytics {
    public class UserSetupEvent : TPAnalyticsEvent {
        public UserSetupEvent(string title, string name) : base(10) {
            AddParameter("title", title);
            AddParameter("name", name);
        }
        
        protected override string EventName {
            get { return "user_setup"; }
        }
    }
}
