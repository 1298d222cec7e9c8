/*
 * Base for pooled objects: Recycle activates the GameObject, Store deactivates it, and subclasses
 * may override both.
 */
using UnityEngine;

namespace FendaDex
{
    public class PoolableObject : MonoBehaviour
    {
        public int hash;

        public virtual void Recycle()
        {
            gameObject.SetActive(true);
        }

        public virtual void Store()
        {
            gameObject.SetActive(false);
        }
    }
}
