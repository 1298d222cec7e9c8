/*
 * Defines the tutorial_step_finished event, whose single tutorial_step parameter is set from the
 * constructor argument.
 */
using FendaDex;

namespace Valroren.Analytics {
    public class TutorialStepFinishedEvent : TPAnalyticsEvent {
        public TutorialStepFinishedEvent(string tutorialStep) : base(10) {
            AddParameter("tutorial_step", tutorialStep);
        }
        
        protected override string EventName {
            get { return "tutorial_step_finished"; }
        }
    }
}
