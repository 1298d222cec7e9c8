/*
 * Static event bus that maps each TPEvent type to its listeners. Listeners register per type, and
 * dispatch matches on the event's exact runtime type, so a listener for a base type does not hear
 * derived events. Listeners whose target is a destroyed Unity object are pruned before dispatch
 * and when counting listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex.Events
{
    public static class TPEventManager
    {
        private static readonly Dictionary<Type, List<Action<TPEvent>>> listeners = new Dictionary<Type, List<Action<TPEvent>>>();

        public static void AddEventListener<T>(Action<TPEvent> listener) where T : TPEvent
        {
            listener.ThrowIfNull("listener");

            List<Action<TPEvent>> eventListeners;
            if (!listeners.TryGetValue(typeof(T), out eventListeners))
            {
                eventListeners = new List<Action<TPEvent>>();
                listeners.Add(typeof(T), eventListeners);
            }

            // A delegate already registered for this type is not added twice.
            if (!eventListeners.Contains(listener))
            {
                eventListeners.Add(listener);
            }
        }

        public static void RemoveEventListener<T>(Action<TPEvent> listener) where T : TPEvent
        {
            List<Action<TPEvent>> eventListeners;
            // A null listener or a type with no list is ignored.
            if (listener != null && listeners.TryGetValue(typeof(T), out eventListeners))
            {
                eventListeners.Remove(listener);
            }
        }

        public static bool HasListeners<T>() where T : TPEvent
        {
            List<Action<TPEvent>> eventListeners;
            if (!listeners.TryGetValue(typeof(T), out eventListeners))
            {
                return false;
            }
            eventListeners.RemoveAll(IsDestroyedListener);
            return eventListeners.Count > 0;
        }

        public static void DispatchEvent<T>() where T : TPEvent, new()
        {
            DispatchEvent(new T());
        }

        public static void DispatchEvent(TPEvent tpEvent)
        {
            tpEvent.ThrowIfNull("tpEvent");

            List<Action<TPEvent>> eventListeners;
            if (!listeners.TryGetValue(tpEvent.GetType(), out eventListeners) || eventListeners.Count == 0)
            {
                return;
            }

            eventListeners.RemoveAll(IsDestroyedListener);
            // Iterating a copy lets listeners add or remove listeners during dispatch. Each
            // exception is logged and the remaining listeners still run.
            foreach (Action<TPEvent> listener in eventListeners.ToArray())
            {
                try
                {
                    listener(tpEvent);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>
        /// Unity's overloaded == reports a destroyed object as null while the reference is still
        /// set, so this is true only for such targets. Static methods have no target and are kept.
        /// </summary>
        private static bool IsDestroyedListener(Action<TPEvent> listener)
        {
            UnityEngine.Object target = listener.Target as UnityEngine.Object;
            return !ReferenceEquals(target, null) && target == null;
        }
    }
}
