/*
 * Defines the narrative_step_clicked event, recording the step number and the milliseconds
 * displayed as floats together with the current narrative's name, all added in the constructor.
 */
using FendaDex;

namespace Valroren.Analytics {
    public class NarrativeStepClickedEvent : TPAnalyticsEvent {
        public NarrativeStepClickedEvent(float stepNumber, float milisecondsDisplayed, string currentNarrativeName) : base(10) {
            AddParameter("step_number", stepNumber);
            AddParameter("miliseconds_displayed", milisecondsDisplayed);
            AddParameter("current_narrative_name", currentNarrativeName);
        }
        
        protected override string EventName {
            get { return "narrative_step_clicked"; }
        }
    }
}
