/*
 * Serializable name-to-path table kept as a ScriptableObject asset under Resources, looked up by
 * name through a lazily loaded static instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex
{
    [Serializable]
    public class ResourcesDBItem
    {
        public string Name;
        public string Path;
    }

    public class ResourcesDB : ScriptableObject
    {
        private const string RESOURCES_DB_PATH = "ResourcesDB";

        public List<ResourcesDBItem> items;

        private static ResourcesDB instance;

        public static ResourcesDBItem GetAsset(string name)
        {
            // Loaded on first use; a failed load caches nothing, so the next call tries again.
            if (instance == null)
            {
                instance = Resources.Load<ResourcesDB>(RESOURCES_DB_PATH);
                if (instance == null)
                {
                    FenleLix.LogError("ResourcesDB: could not load Resources/" + RESOURCES_DB_PATH);
                    return null;
                }
            }

            if (instance.items != null)
            {
                // Linear search that returns the first item whose Name equals name exactly and
                // skips null entries; a miss logs an error and returns null.
                foreach (ResourcesDBItem item in instance.items)
                {
                    if (item != null && item.Name == name)
                    {
                        return item;
                    }
                }
            }

            FenleLix.LogError("ResourcesDB: no asset named " + name);
            return null;
        }
    }
}
