/*
 * Persisted row per map element, keyed by object id, with the current state and option ids.
 */
using SQLite4Unity3d;

namespace Valroren.CityBuilding.Persistence
{
    public class MapElementState
    {
        [PrimaryKey]
        public string ObjectId { get; set; }

        public string CurrentStateId { get; set; }

        public string CurrentOptionId { get; set; }
    }
}
