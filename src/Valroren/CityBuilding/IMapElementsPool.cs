/*
 * Looks up map element configs by unique id or lists all of them.
 */
using System.Collections.Generic;

namespace Valroren.CityBuilding
{
    public interface IMapElementsPool
    {
        MapElementConfig GetMapElement(string uniqueId);

        List<MapElementConfig> GetAllMapElementConfigs();
    }
}
