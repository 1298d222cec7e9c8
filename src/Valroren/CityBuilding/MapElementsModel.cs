/*
 * Connects map element configs, saved state and remote config. ChangeMapElementState and
 * RevertMapElementChanges only raise OnChangeMapElements so listeners redraw, and save nothing.
 * ApplyMapElementChanges records the purchase and the new state and commits them. The queries join
 * each config with its saved state, or an option list with the available and bought sets, and take
 * prices from remote config.
 */
using System.Collections.Generic;
using Valroren.CityBuilding.Persistence;
using Valroren.RemoteConfig;
using FendaDex;
using UnityEngine;

namespace Valroren.CityBuilding
{
    public class MapElementsModel
    {
        /// <summary>
        /// Raised for previews and reverts; listeners update the display and nothing is saved.
        /// </summary>
        public System.Action<ChangeElementsParameters> OnChangeMapElements;

        private IMapPersistence persistence;
        private IMapElementsPool mapElementsPool;

        private List<ElementState> elementStatesList;

        private CustomizationRemoteConfig remoteConfig;

        /// <summary>
        /// Builds its own persistence and reads remote config; the second constructor accepts both
        /// from the caller.
        /// </summary>
        public MapElementsModel(IMapElementsPool pool)
        {
            this.mapElementsPool = pool;
            persistence = new MapPersistence(pool);
            remoteConfig = GenericRemoteConfig<CustomizationRemoteConfig>.GetConfig();
        }

        public MapElementsModel(IMapElementsPool pool, IMapPersistence persistence, CustomizationRemoteConfig remoteConfig)
        {
            this.mapElementsPool = pool;
            this.persistence = persistence;
            this.remoteConfig = remoteConfig;
        }

        /// <summary>
        /// Preview only: the change is shown, and RevertMapElementChanges can restore the saved
        /// look.
        /// </summary>
        public void ChangeMapElementState(ChangeElementsParameters changeElementsParameters)
        {
            TriggerMapElementChange(changeElementsParameters);
        }

        public void ApplyMapElementChanges(ChangeElementsParameters changeElementsParameters)
        {
            string objId = changeElementsParameters.ObjectId;
            string optionId = changeElementsParameters.CustomizableOptionId;

            // Marks the option as bought, then sets it as current, and commits both writes in one
            // step.
            persistence.SetBoughtCustomizationOption(objId, optionId, true);

            persistence.UpdateMapElementState(changeElementsParameters.ObjectId, changeElementsParameters.StateId,
                changeElementsParameters.CustomizableOptionId);

            persistence.CommitChanges();
        }

        public void RevertMapElementChanges(string objId)
        {
            Persistence.MapElementState serializedMapElementState = persistence.GetMapElementStateByObjectId(objId);
            // An object that was never saved logs an error and raises no event.
            if (serializedMapElementState == null)
            {
                FenleLix.LogError(string.Format("MapElementsController: There is no serialized {0}", objId));
                return;
            }

            string serializedState = serializedMapElementState.CurrentStateId;
            string serializedOption = serializedMapElementState.CurrentOptionId;
            // Rebuilt from the saved state and option ids, so listeners redraw what was last
            // applied.
            ChangeElementsParameters revertedChangeElementsParameters =
                new ChangeElementsParameters(objId, serializedState, serializedOption, false, null);
            TriggerMapElementChange(revertedChangeElementsParameters);
        }

        public void CommitChanges()
        {
            persistence.CommitChanges();
        }

        public MapElementConfig GetMapElementConfig(string objId)
        {
            return mapElementsPool.GetMapElement(objId);
        }

        /// <summary>
        /// Returns one entry per config in the pool. SerializedState is null for objects that have
        /// nothing saved.
        /// </summary>
        public List<ElementState> GetElementStatesConfigs()
        {
            List<ElementState> elementStates = new List<ElementState>();

            List<MapElementConfig> mapElementConfigs = mapElementsPool.GetAllMapElementConfigs();
            foreach (MapElementConfig mapElementConfig in mapElementConfigs)
            {
                ElementState elementState = new ElementState();
                Persistence.MapElementState mapElementState = persistence.GetMapElementStateByObjectId(mapElementConfig.ObjId);

                elementState.Config = mapElementConfig;
                elementState.SerializedState = mapElementState;

                elementStates.Add(elementState);
            }

            return elementStates;
        }

        /// <summary>
        /// Keeps the config's option order, filtered to ids that persistence lists as available,
        /// and all options share one price. For example, options A, B, C with available {C, A} and
        /// bought {A} give [A bought, C not bought].
        /// </summary>
        public List<CustomizableOptionState> GetAvailableCustomizationOptions(string objId)
        {
            HashSet<string> availableOptionIds = new HashSet<string>(persistence.GetAvailableCustomizationOptions(objId));
            HashSet<string> boughtOptionIds = new HashSet<string>(persistence.GetBoughtCustomizationOptions(objId));
            MapElementConfig mapElementConfig = GetMapElementConfig(objId);

            // The capacity is only a size hint.
            var availableOptionsStates = new List<CustomizableOptionState>(availableOptionIds.Count);
            foreach (CustomizableOption option in mapElementConfig.CustomizableState.Options)
            {
                if (!availableOptionIds.Contains(option.OptionId))
                {
                    continue;
                }

                var optionState = new CustomizableOptionState
                {
                    IsBought = boughtOptionIds.Contains(option.OptionId),
                    Config = option,
                    Price = GetCustomizationPrice()
                };

                availableOptionsStates.Add(optionState);
            }

            return availableOptionsStates;
        }

        /// <summary>
        /// A flat price from remote config for every option.
        /// </summary>
        public int GetCustomizationPrice()
        {
            return remoteConfig.CustomizationPrice;
        }

        void TriggerMapElementChange(ChangeElementsParameters changeElementsParameters)
        {
            // With no subscribers the change is dropped silently.
            if (OnChangeMapElements != null)
            {
                OnChangeMapElements(changeElementsParameters);
            }
        }
    }
}
