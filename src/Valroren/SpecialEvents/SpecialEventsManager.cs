/*
 * Keeps one ParallelProgressionEventManager per event loaded from an asset bundle and chooses
 * which one is current. An event counts as available when its config says so or when
 * dummyForceEvents is set, and among available events of a type the highest priority wins. The
 * current manager is the one whose id is persisted as started, otherwise the manager of the active
 * parallel progression event.
 */
using System.Collections.Generic;
using FendaDex;
using UnityEngine;

namespace Valroren.SpecialEvents
{
    public class SpecialEventsManager : TPSingleton<SpecialEventsManager>
    {
        private const string LOG_EVENT_LOADED = "[SpecialEventsManager] Loaded event {0}";

        public bool dummyForceEvents = false;

        private List<ParallelProgressionEventManager> _parallelEventManagers = new List<ParallelProgressionEventManager>();

        public ParallelProgressionEventManager CurrentParallelEventManager
        {
            get
            {
                // The persisted id is matched against all loaded managers, not only available
                // ones, so a started event stays current after it stops being available.
                var startedEventManager = GetParallelEventManager(ParallelProgressionPersistence.GetCurrentEventId());
                if (startedEventManager != null)
                {
                    return startedEventManager;
                }

                var activeEvent = GetActiveEvent<ParallelProgressionEvent>();
                return activeEvent != null ? GetParallelEventManager(activeEvent.id) : null;
            }
        }

        public void LoadDLCEvent(AssetBundle assetBundle)
        {
            var parallelEventManager = new ParallelProgressionEventManager(assetBundle);
            parallelEventManager.LoadConfigs();
            // There is no duplicate check: loading the same event twice adds a second manager, and
            // lookups by id return the first.
            _parallelEventManagers.Add(parallelEventManager);

            FenleLix.Log(string.Format(LOG_EVENT_LOADED, parallelEventManager.eventConfig.id));
        }

        public List<ParallelProgressionEventManager> GetParallelEventManagers()
        {
            // Returns the live list, so a caller's changes alter this manager's state.
            return _parallelEventManagers;
        }

        public IEnumerable<SpecialEventConfigBase> GetAvailableEvents()
        {
            foreach (var parallelEventManager in _parallelEventManagers)
            {
                var eventConfig = parallelEventManager.eventConfig;
                if (dummyForceEvents || eventConfig.IsEventAvailable())
                {
                    yield return eventConfig;
                }
            }
        }

        public T GetActiveEvent<T>() where T : SpecialEventConfigBase
        {
            T activeEvent = null;
            foreach (var availableEvent in GetAvailableEvents())
            {
                var typedEvent = availableEvent as T;
                // Strictly greater keeps the first of equal priorities: priorities 3, 5, 5 select
                // the first 5.
                if (typedEvent != null && (activeEvent == null || typedEvent.priority > activeEvent.priority))
                {
                    activeEvent = typedEvent;
                }
            }

            return activeEvent;
        }

        public bool IsEventActive<T>(string eventId) where T : SpecialEventConfigBase
        {
            var activeEvent = GetActiveEvent<T>();
            // A null or empty id matches any active event of type T.
            return activeEvent != null && (string.IsNullOrEmpty(eventId) || activeEvent.id == eventId);
        }

        private ParallelProgressionEventManager GetParallelEventManager(string eventId)
        {
            if (string.IsNullOrEmpty(eventId))
            {
                return null;
            }

            return _parallelEventManagers.Find(parallelEventManager => parallelEventManager.eventConfig.id == eventId);
        }
    }
}
