/*
 * Tracks pooled objects in two collections: a list of every instance the pool knows and a stack of
 * the instances currently stored for reuse. StoreInstance calls Store on an instance and pushes
 * it. GetInstance pops the most recently stored live instance and calls Recycle on it. Destroyed
 * Unity objects compare equal to null, so reads skip or prune them. Clear destroys the game object
 * of every tracked instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex
{
    public class TPObjectPool
    {
        private const string ALREADY_STORED_WARNING = "[TPObjectPool] {0}: instance already stored";

        private readonly string name;
        private readonly List<PoolableObject> instances;
        private readonly Stack<PoolableObject> storedInstances;

        public TPObjectPool(string name, int size)
        {
            this.name = name;
            // A negative size is clamped to 0, because a negative capacity would make the
            // collection constructors throw.
            instances = new List<PoolableObject>(Mathf.Max(0, size));
            storedInstances = new Stack<PoolableObject>(Mathf.Max(0, size));
        }

        public int Count()
        {
            // Prunes destroyed entries first, so the count covers only live stored instances.
            RemoveDestroyedInstances();
            return storedInstances.Count;
        }

        public void AddInstance(PoolableObject instance, bool store)
        {
            instance.ThrowIfNull("instance");

            if (!instances.Contains(instance))
            {
                instances.Add(instance);
            }

            if (store)
            {
                StoreInstance(instance);
            }
        }

        public PoolableObject GetInstance()
        {
            // Each destroyed entry is popped and dropped until a live one is found. If the stack
            // runs out, the method returns null.
            while (storedInstances.Count > 0)
            {
                PoolableObject instance = storedInstances.Pop();
                if (instance != null)
                {
                    instance.Recycle();
                    return instance;
                }
            }
            return null;
        }

        public void StoreInstance(PoolableObject instance)
        {
            if (instance == null)
            {
                return;
            }

            // A second store of the same instance is refused with a warning, so Store is not
            // called twice and the instance cannot be handed out twice.
            if (storedInstances.Contains(instance))
            {
                FenleLix.LogWarning(string.Format(ALREADY_STORED_WARNING, name));
                return;
            }

            if (!instances.Contains(instance))
            {
                instances.Add(instance);
            }

            instance.Store();
            storedInstances.Push(instance);
        }

        public void Clear()
        {
            foreach (PoolableObject instance in instances)
            {
                if (instance != null)
                {
                    Object.Destroy(instance.gameObject);
                }
            }
            instances.Clear();
            storedInstances.Clear();
        }

        private void RemoveDestroyedInstances()
        {
            instances.RemoveAll(instance => instance == null);
            if (storedInstances.Count == 0)
            {
                return;
            }

            PoolableObject[] alive = storedInstances.ToArray();
            storedInstances.Clear();
            // ToArray lists the stack from top to bottom, so pushing back from the last index
            // restores the order: top A, B, C gives [A, B, C], then C, B and A are pushed, which
            // leaves A on top again.
            for (int i = alive.Length - 1; i >= 0; i--)
            {
                if (alive[i] != null)
                {
                    storedInstances.Push(alive[i]);
                }
            }
        }
    }
}
