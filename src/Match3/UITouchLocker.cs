/*
 * Turns off UI raycasts for the Graphic components under this object, except those under a given
 * object, so only the excepted part can be touched; destroying the locker turns raycasts back on.
 * The Graphic list is taken once in Awake, so graphics added later are not affected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Match3
{
    public class UITouchLocker : MonoBehaviour
    {
        HashSet<Graphic> exceptionsSet;
        Graphic[] graphics;

        public void EnableTouchLock(GameObject except)
        {
            // Exceptions accumulate across calls; the set is never cleared, so earlier exceptions
            // stay excepted.
            Graphic[] exceptions = except.GetComponentsInChildren<Graphic>();
            foreach (Graphic g in exceptions)
            {
                exceptionsSet.Add(g);
            }

            EnableTouchLock();
        }

        public void EnableTouchLock()
        {
            SetTouchEnabled(false);
        }

        private void SetTouchEnabled(bool value)
        {
            foreach (Graphic g in graphics)
            {
                // Excepted graphics keep whatever raycastTarget they had, both when locking and
                // when unlocking.
                if (!exceptionsSet.Contains(g))
                {
                    g.raycastTarget = value;

                }
            }
        }

        void OnDestroy()
        {
            // Sets raycasts to true on destroy, including graphics whose raycasts were off before
            // the lock.
            SetTouchEnabled(true);
        }

        void Awake()
        {
            exceptionsSet = new HashSet<Graphic>();
            graphics = gameObject.GetComponentsInChildren<Graphic>();
        }
    }
}
