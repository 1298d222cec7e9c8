/*
 * Previews a map element in the editor, since it also runs in edit mode. Init looks up the full
 * config by id in a pool built from the asset database, then takes its initial state and position.
 * UpdateState clears every child and instantiates the prefab for CurrentState. That prefab is a
 * static state's object or the customizable option at CurrentOptionIndex.
 */
using UnityEngine;

namespace Valroren.CityBuilding
{
	[ExecuteInEditMode]
    public class MapElementSetupTool : MonoBehaviour
    {
        public MapElementConfig Config;

        /// <summary>
        /// Every state lookup uses FullConfig from the pool; Config is used only for its id in Init
        /// and in the error message.
        /// </summary>
        [HideInInspector]
        public MapElementConfig FullConfig;

        public string CurrentState;
        public int CurrentOptionIndex;        

        public void UpdateState()
        {
            MapElementState currentStateToInstantiate = null;
            if(FullConfig.IsStaticState(CurrentState))
            {
                // "NONE" passes IsStaticState but matches no entry here. Find then returns null,
                // so the children are cleared and the invalid-state error is logged.
                currentStateToInstantiate = FullConfig.States.Find( (StaticMapElementState state) => { return state.StateId.Equals(CurrentState);} );

                // A matching state with no prefab returns early and leaves the current preview in
                // place.
                if(currentStateToInstantiate != null && ((StaticMapElementState)currentStateToInstantiate).StateObj == null)
                {
                    return;
                }
            }

            else if(CurrentState.Equals(FullConfig.CustomizableState.StateId))
            {
                currentStateToInstantiate = FullConfig.CustomizableState;
                // With no options there is nothing to show, so the current preview stays.
                if(FullConfig.CustomizableState.Options.Length == 0)
                {
                    return;
                }
            }

            int childCount = transform.GetChildCount();
            // Counts down so each index stays valid while DestroyImmediate removes children.
            for (int i = childCount - 1; i >= 0; --i)
            {
                Transform childTransform = transform.GetChild(i);
                DestroyImmediate(childTransform.gameObject);
            }

            if(currentStateToInstantiate == null)
            {
                Debug.LogError(string.Format("Invalid state! {0}:{1}", Config.ObjId, CurrentState));
                return;
            }

            GameObject instantiatedState = null;

            instantiatedState = InstantiatePrefabInstance(currentStateToInstantiate);

            // Assigning transform.parent keeps the world position, so the preview ends up at
            // FullConfig.Position.
            instantiatedState.transform.position = FullConfig.Position;
            instantiatedState.transform.parent = transform;
        }

        private GameObject InstantiatePrefabInstance(MapElementState changeState)
        {
            if(changeState is StaticMapElementState)
            {
                return Instantiate(((StaticMapElementState)changeState).StateObj);
            }

            // CurrentOptionIndex indexes the options array directly, so a value outside its length
            // throws IndexOutOfRangeException.
            return Instantiate(((CustomizableMapElementState)changeState).Options[CurrentOptionIndex].Prefab);
        }

        public void Init(MapElementConfig config)
        {
            Config = config;
            // Each Init builds a new pool from the asset database.
            MapElementsPool pool = MapElementsPool.CreateFromAssetDatabase();
            FullConfig = pool.GetMapElement(config.ObjId);
            CurrentState = Config.InitialState;
            transform.position = config.Position;
            UpdateState();
        }
    }
}
