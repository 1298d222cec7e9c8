/*
 * Keeps one merged MapElementConfig per ObjId, built from the config lists of the loaded story
 * DLCs. The first config for an id is copied into a new instance, and later configs with the same
 * id merge their states into it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Valroren.ScreenFlow;
using Valroren.CityBuilding.ScreenFlow;

using FendaDex;

using Valroren.Analytics;


namespace Valroren.CityBuilding
{
    // this class has all the information about the map elements configs
    public class MapElementsPool : IMapElementsPool
    {
        /// <summary>
        /// This state is appended to any element that lacks a state named "none" in any letter
        /// case.
        /// </summary>
        public static readonly string NoneStateId = "None";

        private Dictionary<string, MapElementConfig> configs;

        public MapElementsPool()
        {
            configs = new Dictionary<string, MapElementConfig>();
        }

        public MapElementConfig GetMapElement(string uniqueId)
        {
            // Returns null for an id that has not been added.
            return configs.ContainsKey(uniqueId) ? configs[uniqueId] : null;
        }

        public List<MapElementConfig> GetAllMapElementConfigs()
        {
            // Returns a new list each call, so callers can change it without touching the pool.
            return configs.Values.ToList<MapElementConfig>();
        }

        public static MapElementsPool CreateFromAssetDatabase()
        {
            // The pool starts empty; configs only arrive through the Add methods.
            MapElementsPool pool = new MapElementsPool();
            return pool;
        }

        public void AddMapElementsFromLoadedDLCs()
        {
            // Clearing first means each call rebuilds the pool from the DLCs loaded now, in their
            // list order.
            configs.Clear();

            List<IStoryPackage> loadedDLCs = StoryDLCManager.Instance.LoadedDLCs;
            foreach (IStoryPackage storyPackage in loadedDLCs)
            {
                MapElementConfigsList mapElementConfigsList = storyPackage.GetChangleableObjectDlcConfig();
                AddMapElements(mapElementConfigsList);
            }
        }

        public void AddMapElements(MapElementConfigsList mapElementConfigsList)
        {
            if (mapElementConfigsList == null)
            {
                FenleLix.LogError("MapElementPool: MapElementConfigsList is null!");
                return;
            }

            foreach (MapElementConfig mapElementConfig in mapElementConfigsList.Configs)
            {
                AddMapElementConfig(mapElementConfig);
            }
        }

        public void AddMapElementConfig(MapElementConfig mapElementConfig)
        {
            if (mapElementConfig == null)
            {
                FenleLix.LogError("MapElementPool: MapElementConfig is null!");
                return;
            }

            // First sighting: a fresh instance copies the fields, and the states list gets a
            // "None" entry if needed. Later sightings merge: states are replaced or appended by
            // StateId, and the customizable state is replaced only when the new one has a
            // non-empty StateId. Position and InitialState keep the first config's values.
            if (!configs.ContainsKey(mapElementConfig.ObjId))
            {
                MapElementConfig instantiatedConfig = ScriptableObject.CreateInstance<MapElementConfig>();
                instantiatedConfig.ObjId = mapElementConfig.ObjId;
                instantiatedConfig.Position = mapElementConfig.Position;
                instantiatedConfig.States = CreateStatesList(mapElementConfig);
                instantiatedConfig.InitialState = mapElementConfig.InitialState;
                instantiatedConfig.CustomizableState = mapElementConfig.CustomizableState;
                configs.Add(instantiatedConfig.ObjId, instantiatedConfig);
            }
            else
            {
                foreach (StaticMapElementState staticState in mapElementConfig.States)
                {
                    AddMapElementState(configs[mapElementConfig.ObjId], staticState);
                }

                if (!string.IsNullOrEmpty(mapElementConfig.CustomizableState.StateId))
                {
                    configs[mapElementConfig.ObjId].CustomizableState = mapElementConfig.CustomizableState;
                }
            }
        }

        private List<StaticMapElementState> CreateStatesList(MapElementConfig config)
        {
            // The list is new, so adding the None state or merging later does not change the
            // source asset's list. The state objects themselves are shared.
            List<StaticMapElementState> states = new List<StaticMapElementState>(config.States);
            if (states.Find(x => x.StateId.ToLower().Equals("none")) == null)
            {
                StaticMapElementState noneState = new StaticMapElementState();
                noneState.StateId = NoneStateId;
                states.Add(noneState);
            }

            return states;
        }

        private void AddMapElementState(MapElementConfig config, StaticMapElementState state)
        {
            // StateId matching here is exact and case-sensitive. For example, states A, B and None
            // merged with B2 and C become A, B2, None, C, where B2 has StateId B.
            int staticStateIndex = config.States.FindIndex(staticState => staticState.StateId.Equals(state.StateId));

            if (staticStateIndex == -1)
            {
                config.States.Add(state);
            }
            else
            {
                config.States[staticStateIndex] = state;
            }
        }
    }
}
