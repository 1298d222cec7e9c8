/*
 * Persistence contract that reads completed mission ids and active mission statuses.
 */
using System.Collections.Generic;
using Match3;

namespace Valroren.CityBuilding
{
    public interface IMissionPersistence
    {
        List<int> GetCompletedMissions();

        List<MissionStatus> GetActiveMissions();
    }
}
