/*
 * Base state carrying only its id. The attribute keeps data serialized under "stateId".
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Valroren.CityBuilding
{
    public class MapElementState
    {
        [FormerlySerializedAs("stateId")]
        public string StateId;
    }
}
