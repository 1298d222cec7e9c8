/*
 * Defines the mission_unlocked_event analytics event; its constructor records the mission number,
 * how many steps the mission has and its shells cost.
 */
using FendaDex;

namespace Valroren.Analytics {
    public class MissionUnlockedEvent : TPAnalyticsEvent {
        public MissionUnlockedEvent(int missionNumber, int missionStepsAmount, int missionShellsCost) : base(10) {
            AddParameter("mission_number", missionNumber);
            AddParameter("mission_steps_amount", missionStepsAmount);
            AddParameter("mission_shells_cost", missionShellsCost);
        }
        
        protected override string EventName {
            get { return "mission_unlocked_event"; }
        }
    }
}
