/*
 * Holds one mission's id, step progress, step increase and config.
 */
namespace Match3
{
    public struct MissionStatus
    {
        public int id;
        public int completedSteps;
        public int totalSteps;
        public int increaseSteps;
        public MissionConfig missionConfig;
    }
}
