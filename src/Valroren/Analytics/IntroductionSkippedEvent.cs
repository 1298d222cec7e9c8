/*
 * Defines the introduction_skipped event, recording as a double how much of the introduction had
 * been watched; the value is set in the constructor.
 */
using FendaDex;

namespace Valroren.Analytics {
    public class IntroductionSkippedEvent : TPAnalyticsEvent {
        public IntroductionSkippedEvent(double introductionWatched) : base(10) {
            AddParameter("introduction_watched", introductionWatched);
        }
        
        protected override string EventName {
            get { return "introduction_skipped"; }
        }
    }
}
