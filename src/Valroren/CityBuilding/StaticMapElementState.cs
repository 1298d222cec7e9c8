/*
 * Map element state with the object to show for it and an optional change effect. The attributes
 * keep data serialized under the old field names.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valroren.CityBuilding
{
    [Serializable]
    public class StaticMapElementState : MapElementState
    {
        [FormerlySerializedAs("stateObj")]
        public GameObject StateObj;

        [FormerlySerializedAs("changeFx")]
        public GameObject ChangeFx;
    }
}
