/*
 * Keeps named clocks, each a start and an end time, in a dictionary. The dictionary is loaded from
 * persistent storage when Create builds the instance and written back after every change. Only
 * Create calls Init, so an instance made by the plain constructor has no dictionary to use.
 * Shutdown and ForcePersist write the dictionary again. Looking up or removing an unknown id logs
 * a message instead of throwing.
 */
using System;
using System.Collections.Generic;
using FendaDex.Persistence;

namespace FendaDex
{
    public class TPRealWorldClocks : ITPAppComponent, ITPRealWorldClocks
    {
        private const string PERSISTENT_KEY_NAME = "_TPRealWorldClocks";
        private const string UNKNOWN_CLOCK_ERROR = "[TPRealWorldClock] Cant get unknown clock: {0}";
        private const string REMOVE_CLOCK_ERROR = "[TPRealWorldClock] Cant remove unknown clock: {0}";
        
        private Dictionary<string, TPClockInfo> clocks;

        public TPClockInfo SetClock(string id, DateTime startTime, DateTime endTime)
        {
            return CreateClockAndAdd(id, startTime, endTime);
        }

        /// <summary>
        /// Times are UTC. Example: an offset of 3600 ends one hour after now, while a negative
        /// offset gives an end before the start.
        /// </summary>
        public TPClockInfo SetClock(string id, double offsetInSeconds)
        {
            DateTime now = DateTime.UtcNow;
            DateTime endTime = now.AddSeconds(offsetInSeconds);
            return CreateClockAndAdd(id, now, endTime);
        }

        public TPClockInfo GetClock(string id)
        {
            TPClockInfo clock = null;
            clocks.TryGetValue(id, out clock);
            // An unknown id returns null after logging, so callers must check the result.
            if (clock == null)
            {
                FenleLix.Log(string.Format(UNKNOWN_CLOCK_ERROR, id));
            }
            return clock;
        }

        public void RemoveClock(string id)
        {
            if (clocks.ContainsKey(id))
            {
                clocks.Remove(id);
                SerializeAndSave();
            }
            else
            {
                FenleLix.Log(string.Format(REMOVE_CLOCK_ERROR, id));
            }
        }

        internal static TPRealWorldClocks Create()
        {
            TPRealWorldClocks component = new TPRealWorldClocks();
            component.Init();
            return component;
        }

        private void Init()
        {
            clocks = TPObjectSerializer.Instance.LoadAndDeserialize<Dictionary<string, TPClockInfo>>(PERSISTENT_KEY_NAME);
        }

        private TPClockInfo CreateClockAndAdd(string id, DateTime startTime, DateTime endTime)
        {
            TPClockInfo clock = new TPClockInfo(id, startTime, endTime);
            // Setting an id that already exists replaces its clock instead of throwing.
            if (clocks.ContainsKey(id))
            {
                clocks[id] = clock;
            }
            else
            {
                clocks.Add(id, clock);
            }
            // Every set writes the whole dictionary to storage.
            SerializeAndSave();
            return clock;
        }

        private void SerializeAndSave()
        {
            TPObjectSerializer.Instance.SerializeAndSave(PERSISTENT_KEY_NAME, clocks);
        }

        #region ITPAppComponent

        void ITPAppComponent.Initialize()
        {
        }

        void ITPAppComponent.Shutdown()
        {
            // Writes the dictionary once more so the latest state is stored on shutdown.
            SerializeAndSave();
        }

        void ITPAppComponent.NotifyAppPause()
        {
            // Do nothing
        }

        void ITPAppComponent.NotifyAppResume()
        {
            // Do nothing
        }

        void ITPAppComponent.NotifyGotFocus()
        {
            // Do nothing
        }

        void ITPAppComponent.NotifyLostFocus()
        {
            // Do nothing
        }

        void ITPAppComponent.ForcePersist()
        {
            SerializeAndSave();
        }

        bool ITPAppComponent.Initialized()
        {
            return true;
        }

        #endregion ITPAppComponent
    }
}
