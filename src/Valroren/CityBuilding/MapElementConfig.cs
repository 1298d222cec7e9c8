/*
 * Holds one map object's data as an asset: its id, position, static states, initial state id and
 * an optional customizable state. Two checks sort a state id into static or customizable.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valroren.CityBuilding
{
    [CreateAssetMenu(menuName = "Citybuilding/MapElementConfig")]
    public class MapElementConfig : ScriptableObject
    {
        public string ObjId;
        public Vector3 Position;
        public List<StaticMapElementState> States;
        public string InitialState;
        public CustomizableMapElementState CustomizableState;
        /// <summary>
        /// Compared against the upper-cased id, so "none" and "None" also match.
        /// </summary>
        private readonly string EMPTY_STATE = "NONE";

        public bool IsStaticState(string actualElementState)
        {
            // A customizable match is checked first and wins over any static state with the same
            // id.
            if (CustomizableState != null && 
                !string.IsNullOrEmpty(CustomizableState.StateId) && 
                CustomizableState.StateId.Equals(actualElementState))
            {
                return false;
            }

            foreach (StaticMapElementState stateConfig in States)
            {
                // The "NONE" test sits inside the loop, so "none" counts as static only when
                // States has at least one entry. With an empty list it gives false.
                if (stateConfig.StateId.Equals(actualElementState) || actualElementState.ToUpper().Equals(EMPTY_STATE))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsCustomizableState(string stateId)
        {
            // Both checks need a non-empty customizable state id, so an empty id never matches.
            if (CustomizableState != null && !string.IsNullOrEmpty(CustomizableState.StateId) && CustomizableState.StateId.Equals(stateId))
            {
                return true;
            }

            return false;
        }
    }
}
