/*
 * Creates one scene object per map element and keeps its look in line with the element's state.
 * The constructor reads every element's config and saved state from the model, creates a
 * MapElement under the map object for each one, registers it by object id and applies the saved
 * state. It then listens to the model's OnChangeMapElements so that later changes go through
 * ChangeMapElementState. Both paths resolve a config state and hand it to
 * ChangeMapElementVisualState, which picks the static or customizable change on the registered
 * instance.
 */
using System;
using System.Collections.Generic;
using FendaDex;
using UnityEngine;
using Valroren.CityBuilding.Persistence;

namespace Valroren.CityBuilding.ScreenFlow
{
    public class MapElementsStateView
    {
        /// <summary>
        /// Map elements keyed by config ObjId; only elements whose saved state resolved are added.
        /// </summary>
        Dictionary<string, MapElement> activeInstances;
        CustomizationFlow customizationFlow;

        const string NULL_CUSTOMIZABLE_STATE = "MapElementsStateView: customizable state is null";

        public MapElementsStateView(MapElementsModel elementsModel, CustomizationFlow customizationFlow)
        {
            activeInstances = new Dictionary<string, MapElement>();
            this.customizationFlow = customizationFlow;

            // InitMapElements subscribes to model changes only after every initial element has
            // been created.
            InitMapElements(elementsModel);
        }

        void ChangeMapElementState(ChangeElementsParameters parameters)
        {
            // The config comes from the shared Map.ElementsModel, not from the model passed to the
            // constructor.
            MapElementConfig config = Map.ElementsModel.GetMapElementConfig(parameters.ObjectId);
            MapElementState toState = null;

            // A state id is either one of the config's static states, matched by StateId, or the
            // single customizable state; any other id leaves toState null.
            if(config.IsStaticState(parameters.StateId))
            {
                toState = config.States.Find(changeState => changeState.StateId.Equals(parameters.StateId));
            }
            else if(config.IsCustomizableState(parameters.StateId))
            {
                toState = config.CustomizableState;
            }

            // given id might be in config but no object has been added to these states. Hence the possibility for toState to be null
            if(toState == null)
            {
                FenleLix.LogError(String.Format("MapElementsStateView: Invalid customizable state! obj: {0}", config.ObjId));
                return;
            }

            ChangeMapElementVisualState(toState, parameters);
        }

        public Vector3 GetMapElementTransform(string objId)
        {
            // The Dictionary indexer throws KeyNotFoundException for an id that was never
            // registered. The world position is returned, not the Transform.
            MapElement element = activeInstances[objId];

            return element.transform.position;
        }

        void ChangeMapElementVisualState(MapElementState mapElementState, ChangeElementsParameters parameters)
        {
            string objId = parameters.ObjectId;
            bool showFx = parameters.ShowFx;
            Action onStateChangeCallback = parameters.OnStateChangeCallback;

            MapElement instance;
            // Elements skipped during InitMapElement are not in the dictionary, so their state
            // changes stop here with an error.
            if(activeInstances.TryGetValue(objId, out instance) == false)
            {
                FenleLix.LogError(String.Format("MapElementsStateView: MapElement is not instantiated!  {0}", objId));
                return; // Should not happen. can't trigger the state of missing element. Controller may have malfunctioned.
            }

            // Customizable states need an option resolved from the parameters; static states are
            // passed on directly after the cast.
            if(mapElementState is CustomizableMapElementState)
            {
                CustomizableMapElementState customizableState = (mapElementState as CustomizableMapElementState);
                CustomizableOption customizationOption = GetCustomizationOption(parameters.CustomizableOptionId, customizableState);

                instance.ChangeToCustomizableState(mapElementState, customizationOption, showFx, onStateChangeCallback);
            }
            else
            {
                StaticMapElementState staticState = (mapElementState as StaticMapElementState);

                instance.ChangeToStaticState(staticState, showFx, onStateChangeCallback);
            }
        }

        CustomizableOption GetCustomizationOption(string customizableOptionId, CustomizableMapElementState customizableState)
        {
            CustomizableOption[] customizableOptions = customizableState.Options;

            // Example: an empty option id with options [A, B] returns A. A null or empty id with
            // no options, or an id that matches no OptionId, logs an error and returns null, which
            // is passed on to ChangeToCustomizableState.
            if(string.IsNullOrEmpty(customizableOptionId) && customizableOptions.Length > 0)
            {
                return customizableOptions[0]; // if there is no customizable id it means the default option is being used
            }

            foreach(CustomizableOption option in customizableOptions)
            {
                if(option.OptionId.Equals(customizableOptionId))
                {
                    return option;
                }
            }

            FenleLix.LogError("MapElementsStateView: No options found");

            return null;
        }

        void InitMapElements(MapElementsModel elementsModel)
        {
            // Each entry pairs the element's config with its persisted state record;
            // Persistence.MapElementState is a different type from the config's MapElementState.
            List<ElementState> mapElementStates = elementsModel.GetElementStatesConfigs();
            foreach(ElementState mapElementState in mapElementStates)
            {
                MapElementConfig config = mapElementState.Config;
                Persistence.MapElementState serializedState = mapElementState.SerializedState;

                InitMapElement(serializedState, config);
            }

            elementsModel.OnChangeMapElements += ChangeMapElementState;
        }

        void InitMapElement(Persistence.MapElementState serializedState, MapElementConfig config)
        {
            string actualElementState = serializedState.CurrentStateId;

            // The GameObject is created and parented before the state is checked, so an element
            // whose state can't be resolved stays under the map object but is never registered.
            GameObject mapElementObj = new GameObject();
            mapElementObj.name = config.ObjId;
            MapElement element = mapElementObj.AddComponent<MapElement>();
            element.Setup(customizationFlow, config.ObjId);
            // The position is set in world space before parenting, and SetParent keeps the world
            // position by default, so the element stays at config.Position.
            mapElementObj.transform.position = config.Position;
            element.transform.SetParent(Map.MapObject.transform);

            MapElementState stateState = null;

            if(config.IsStaticState(actualElementState))
            {
                stateState = config.States.Find(changeState => changeState.StateId.Equals(actualElementState));
            }
            else if(config.IsCustomizableState(actualElementState))
            {
                stateState = config.CustomizableState;
                FenleLix.Assert(stateState != null, NULL_CUSTOMIZABLE_STATE);
            }

            // given id might be in config but no object has been added to these states. Hence the possibility for toState to be null
            if(stateState == null)
            {
                FenleLix.LogError("MapElementsStateView: MapElementState is null!");

                return;
            }

            // Dictionary.Add throws ArgumentException if two configs share an ObjId.
            activeInstances.Add(config.ObjId, element);

            // The saved state and option ids are applied through the same visual path used for
            // runtime changes.
            ChangeElementsParameters changeParameters = new ChangeElementsParameters(config.ObjId, actualElementState, serializedState.CurrentOptionId, false);

            ChangeMapElementVisualState(stateState, changeParameters);
        }
    }
}
