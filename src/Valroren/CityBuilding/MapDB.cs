/*
 * Database-backed store of map element states, created on first access as a persistent GameObject
 * singleton. Writes first go to an in-memory pending map keyed by object id. CommitMapElements
 * then inserts or replaces all of them in one transaction and empties the map. Reads check pending
 * entries first, so uncommitted changes are visible before they are saved.
 */
using System.Collections.Generic;
using FendaDex;
using FendaDex.Persistence;
using UnityEngine;

namespace Valroren.CityBuilding
{
    public class MapDB : TPDatabase
    {
        private const string DB_NAME = "mapDB";
        private static MapDB instance;
        private readonly Dictionary<string, Persistence.MapElementState> pendingElements = new Dictionary<string, Persistence.MapElementState>();

        public static MapDB Instance
        {
            get { return GetDB(); }
        }

        public static MapDB GetDB()
        {
            if (instance == null)
            {
                GameObject go = new GameObject(DB_NAME);
                // Kept across scene loads so pending writes survive until committed.
                DontDestroyOnLoad(go);
                instance = go.AddComponent<MapDB>();
            }
            return instance;
        }

        protected override string DatabaseName
        {
            get { return DB_NAME; }
        }

        protected override void CreateDB()
        {
            connection.CreateTable<Persistence.MapElementState>();
        }

        public Persistence.MapElementState GetMapElement(string objectId)
        {
            Persistence.MapElementState element;
            if (pendingElements.TryGetValue(objectId, out element))
            {
                return element;
            }
            // Otherwise the saved row, or null when none exists.
            return connection.Table<Persistence.MapElementState>().Where(e => e.ObjectId == objectId).FirstOrDefault();
        }

        public List<Persistence.MapElementState> GetAllMapElements()
        {
            return connection.Table<Persistence.MapElementState>().ToList();
        }

        public void UpdateOrCreateMapElement(string objectId, string stateId, string optionId, bool commit = true)
        {
            // A later write for the same id replaces the earlier pending one, so only the last
            // state is saved.
            pendingElements[objectId] = new Persistence.MapElementState { ObjectId = objectId, CurrentStateId = stateId, CurrentOptionId = optionId };
            if (commit)
            {
                CommitMapElements();
            }
        }

        public void CommitMapElements()
        {
            connection.BeginTransaction();
            foreach (Persistence.MapElementState element in pendingElements.Values)
            {
                connection.InsertOrReplace(element);
            }
            connection.Commit();
            // Cleared only after Commit, so later reads fall through to the saved rows.
            pendingElements.Clear();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Only the registered instance clears the static, so destroying a duplicate leaves the
            // singleton intact.
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
