/*
 * Defines the remote_config_issue event, which carries the one issue string supplied to the
 * constructor.
 */
using FendaDex;

namespace Valroren.Analytics {
    public class RemoteConfigIssueEvent : TPAnalyticsEvent {
        public RemoteConfigIssueEvent(string issue) : base(10) {
            AddParameter("issue", issue);
        }
        
        protected override string EventName {
            get { return "remote_config_issue"; }
        }
    }
}
