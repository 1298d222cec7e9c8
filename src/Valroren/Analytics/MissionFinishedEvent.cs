/*
 * Defines the mission_finished_event analytics event, recording the mission number, the step's
 * description and its cost; all three parameters are added in the constructor.
 */
using FendaDex;

namespace Valroren.Analytics {
    public class MissionFinishedEvent : TPAnalyticsEvent {
        public MissionFinishedEvent(int missionNumber, string missionStepDescription, int missionStepCost) : base(10) {
            AddParameter("mission_number", missionNumber);
            AddParameter("mission_step_description", missionStepDescription);
            AddParameter("mission_step_cost", missionStepCost);
        }
        
        protected override string EventName {
            get { return "mission_finished_event"; }
        }
    }
}
