/*
 * Turns a placeholder image on the main map into the event's access button. On `Awake` it takes
 * the current parallel-event manager and, only when persistence reports the current event active,
 * creates the button from the bundle's prefab under this object. A tap checks again whether the
 * event is still active. If it is, the city HUD is hidden, then the event is entered and its map
 * scene is loaded. If not, the end-of-event flow runs instead.
 */
using Valroren.Analytics;
using Valroren.ScreenFlow;
using Valroren.Skins;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.SpecialEvents
{
    public class ParallelProgressionMapButton : MonoBehaviour
    {
        private ParallelProgressionEventManager _parallelEventManager = null;
        private const string MAP_EVENT_SCENE_NAME = "EventMapScene";

        private Button _eventButton;

        private void LoadEventScene()
        {
            // Listeners are cleared on the first tap, so taps during the HUD transition cannot
            // start a second scene load. The button has no listener after that.
            _eventButton.onClick.RemoveAllListeners();

            string eventId = ParallelProgressionPersistence.GetCurrentEventId();
            var manager = SpecialEventsManager.Instance;
            // Activity is checked again at tap time, because the event can end while the button is
            // on screen.
            if (manager.IsEventActive<ParallelProgressionEvent>(eventId))
            {
                // Entering the event and loading the scene wait for the HUD-disable callback, so
                // they run only after the city HUD is off.
                global::CityBuilding.CityBuildingHUDController.instance.DisableHUD( () =>
                {
                    _parallelEventManager.EnterEvent();

                    ScreenManager.instance.LoadScene(MAP_EVENT_SCENE_NAME, 2f);
                });
            }
            else
            {
                SpecialEventsMainMapScreenFlow.instance.EndOfEventFlow();
            }
        }

        private void Init()
        {
            var placeHoldGfx = GetComponent<Image>();
            _parallelEventManager = SpecialEventsManager.Instance.CurrentParallelEventManager;
            if(_parallelEventManager == null)
            {
                FendaDex.FenleLix.Log("No current parallel event manager!");
                return;
            }

            // When the event is not active the placeholder image stays and no button is created,
            // so `_eventButton` stays null.
            if (!ParallelProgressionPersistence.IsCurrentEventActive())
            {
                return;
            }

            var eventButtonPrefab = _parallelEventManager.dlc.GetEventMapButton();

            if (eventButtonPrefab != null)
            {
                // The placeholder is removed only once a prefab exists to replace it.
                if (placeHoldGfx != null)
                {
                    Destroy(placeHoldGfx);
                }

                _eventButton = FendaDex.TPApp.InstanceManager.InstantiateAs<Button>(eventButtonPrefab, transform);
                _eventButton.onClick.AddListener(LoadEventScene);
            }
            else
            {
                FendaDex.FenleLix.LogError("[ParallelProgressionMapButton] cant find event button!");
                // Without a prefab, this whole object is destroyed rather than leaving a bare
                // placeholder.
                FendaDex.TPApp.InstanceManager.Destroy(gameObject);
            }
        }

        private void Awake()
        {
            Init();
        }
    }
}
