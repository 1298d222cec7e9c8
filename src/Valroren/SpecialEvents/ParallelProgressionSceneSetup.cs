/*
 * On Awake, fetches the current parallel event manager and instantiates the map layout and map
 * background prefabs supplied by its dlc object, in that order. Both are created with no parent,
 * so they land at the scene root.
 */
namespace Valroren.SpecialEvents
{
    using UnityEngine;
    using FendaDex;
    using static FendaDex.TPApp;

    public class ParallelProgressionSceneSetup : MonoBehaviour
    {
        #region Private variables

        private ParallelProgressionEventManager parallelEventManager;

        #endregion

        private void InstantiateEventObjects()
        {
            GameObject eventMapLayout = parallelEventManager.dlc.GetEventMapLayout();
            InstanceManager.Instantiate(eventMapLayout, null, false);
            
            GameObject eventMapBackground = parallelEventManager.dlc.GetEventMapBackground();
            InstanceManager.Instantiate(eventMapBackground, null, false);
        }

        #region MonoBehaviour

        void Awake()
        {
            parallelEventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;
            InstantiateEventObjects();
        }

        #endregion
    }
}
