/*
 * Object pool that stands in for Unity's Instantiate and Destroy. Pools exist only for prefabs
 * that were prewarmed, either from a TPInstanceManagerConfig found in Resources at construction or
 * through PrewarmPool. prefabOfInstance links each tracked instance back to its prefab. Every
 * Instantiate overload goes through Take, which reuses an inactive pooled instance when one is
 * available. Destroy returns tracked instances to their pool unless it is full, and destroys
 * anything else.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex
{
    public class TPInstanceManager
    {
        private const string CONFIG_PATH = "TPInstanceManagerConfig";
        /// <summary>
        /// Inactive instances waiting for reuse, per prefab. A prefab has an entry only once
        /// PrewarmPool has run for it.
        /// </summary>
        private readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
        /// <summary>
        /// Only instances of pooled prefabs appear here, and Destroy uses this map to decide
        /// whether an object can go back to a pool.
        /// </summary>
        private readonly Dictionary<GameObject, GameObject> prefabOfInstance = new Dictionary<GameObject, GameObject>();
        /// <summary>
        /// Cap per prefab from the config. A missing entry or a value of 0 or less means no cap.
        /// </summary>
        private readonly Dictionary<GameObject, int> maxPoolSize = new Dictionary<GameObject, int>();
        private Transform poolRoot;

        public TPInstanceManager()
        {
            TPInstanceManagerConfig config = Resources.Load<TPInstanceManagerConfig>(CONFIG_PATH);
            if (config == null || config.entries == null)
            {
                return;
            }
            foreach (TPInstanceManagerConfigEntry entry in config.entries)
            {
                if (entry.prefab == null)
                {
                    continue;
                }
                maxPoolSize[entry.prefab] = entry.max;
                // Config entries create the pool and its first instances right away, so the first
                // Take for these prefabs can reuse an instance instead of creating one.
                PrewarmPool(entry.prefab, entry.init);
            }
        }

        #region Instantiate
        public GameObject Instantiate(GameObject original)
        {
            return Take(original, null, true, null, null);
        }

        public GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays = true)
        {
            return Take(original, parent, worldPositionStays, null, null);
        }

        public GameObject Instantiate(GameObject original, Vector3 position)
        {
            return Take(original, null, true, position, null);
        }

        public GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Take(original, null, true, position, rotation);
        }

        public GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Take(original, parent, true, position, rotation);
        }

        /// <summary>
        /// The pool lookup uses original.gameObject, so the pool must have been prewarmed with that
        /// GameObject.
        /// </summary>
        public T InstantiateAs<T>(T original, Transform parent = null, bool worldPositionStays = true) where T : Component
        {
            GameObject instance = Take(original.gameObject, parent, worldPositionStays, null, null);
            return instance.GetComponent<T>();
        }

        public T InstantiateAs<T>(GameObject original, Transform parent = null, bool worldPositionStays = true) where T : Component
        {
            GameObject instance = Take(original, parent, worldPositionStays, null, null);
            return instance.GetComponent<T>();
        }

        private GameObject Take(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            Stack<GameObject> pool;
            GameObject instance = null;
            if (pools.TryGetValue(original, out pool))
            {
                // A pooled entry may have been destroyed outside the manager, for example through
                // DestroyImmediate. Unity's null check skips such entries until a live one is
                // found or the pool is empty.
                while (pool.Count > 0 && instance == null)
                {
                    instance = pool.Pop();
                }
            }
            if (instance == null)
            {
                instance = parent == null ? Object.Instantiate(original) : Object.Instantiate(original, parent, worldPositionStays);
                // A fresh instance is tracked only when its prefab has a pool, so instances of
                // unpooled prefabs are later destroyed normally.
                if (pools.ContainsKey(original))
                {
                    prefabOfInstance[instance] = original;
                }
            }
            else
            {
                // Reused instances are re-parented and reactivated, and Recycle is then called on
                // their PoolableObject if they have one.
                instance.transform.SetParent(parent, worldPositionStays);
                instance.SetActive(true);
                PoolableObject poolable = instance.GetComponent<PoolableObject>();
                if (poolable != null)
                {
                    poolable.Recycle();
                }
            }
            // Position and rotation are applied after parenting, as world values. They override
            // whatever the prefab or the reused instance carried.
            if (position.HasValue)
            {
                instance.transform.position = position.Value;
            }
            if (rotation.HasValue)
            {
                instance.transform.rotation = rotation.Value;
            }
            return instance;
        }
        #endregion

        #region Destroy
        public void Destroy(Object obj)
        {
            GameObject instance = obj as GameObject;
            GameObject prefab;
            // Only a GameObject known to prefabOfInstance is offered to its pool. Components,
            // other objects and instances the pool rejects fall through to a normal Destroy.
            if (instance != null && prefabOfInstance.TryGetValue(instance, out prefab) && Store(prefab, instance))
            {
                return;
            }
            Object.Destroy(obj);
        }

        public void DestroyImmediate(Object obj)
        {
            GameObject instance = obj as GameObject;
            if (instance != null)
            {
                // Untracking first means a later Destroy of this object is never routed to a pool.
                // If the object was still in a pool, Take skips the destroyed entry later.
                prefabOfInstance.Remove(instance);
            }
            Object.DestroyImmediate(obj);
        }

        public void DontDestroyOnLoad(Object obj)
        {
            Object.DontDestroyOnLoad(obj);
        }

        private bool Store(GameObject prefab, GameObject instance)
        {
            Stack<GameObject> pool = pools[prefab];
            int max;
            // For example, with a max of 3 and 3 instances already pooled, this returns false,
            // untracks the instance and lets Destroy remove it. With no cap, the pool grows
            // without limit.
            if (maxPoolSize.TryGetValue(prefab, out max) && max > 0 && pool.Count >= max)
            {
                prefabOfInstance.Remove(instance);
                return false;
            }
            PoolableObject poolable = instance.GetComponent<PoolableObject>();
            if (poolable != null)
            {
                poolable.Store();
            }
            instance.SetActive(false);
            // Moving the instance under the inactive PoolRoot keeps it out of the active hierarchy
            // and alive across scene loads.
            instance.transform.SetParent(PoolRoot, false);
            pool.Push(instance);
            return true;
        }
        #endregion

        #region Pools
        /// <summary>
        /// A count of 0 or less still creates the empty pool, which is enough to make later
        /// instances of the prefab tracked and poolable. Prewarmed instances are created under
        /// PoolRoot with their local transforms kept.
        /// </summary>
        public void PrewarmPool(GameObject prefab, int count = 1)
        {
            if (prefab == null)
            {
                return;
            }
            Stack<GameObject> pool;
            if (!pools.TryGetValue(prefab, out pool))
            {
                pool = new Stack<GameObject>();
                pools[prefab] = pool;
            }
            for (int i = 0; i < count; i++)
            {
                GameObject instance = Object.Instantiate(prefab, PoolRoot, false);
                instance.SetActive(false);
                prefabOfInstance[instance] = prefab;
                pool.Push(instance);
            }
        }

        private Transform PoolRoot
        {
            get
            {
                // Created on first use, inactive and marked DontDestroyOnLoad. Unity's null check
                // also recreates it if the root has been destroyed.
                if (poolRoot == null)
                {
                    GameObject root = new GameObject("TPInstanceManagerPool");
                    root.SetActive(false);
                    Object.DontDestroyOnLoad(root);
                    poolRoot = root.transform;
                }
                return poolRoot;
            }
        }
        #endregion
    }
}
