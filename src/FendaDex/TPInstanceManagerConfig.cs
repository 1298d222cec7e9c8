/*
 * Editor-created asset listing prefabs, each with two integer settings, max and init, made through
 * the TPConfigs create menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex
{
    [System.Serializable]
    public class TPInstanceManagerConfigEntry
    {
        public GameObject prefab;
        public int max;
        public int init;
    }

    [CreateAssetMenu(fileName = "InstanceManagerConfig", menuName = "TPConfigs/TPInstanceManagerConfig")]
    public class TPInstanceManagerConfig : ScriptableObject
    {
        public List<TPInstanceManagerConfigEntry> entries;
    }
}
