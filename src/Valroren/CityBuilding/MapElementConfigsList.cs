/*
 * ScriptableObject asset that wraps a list of map element configs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valroren.CityBuilding
{
    public class MapElementConfigsList : ScriptableObject
    {
        public List<MapElementConfig> Configs;
    }
}
