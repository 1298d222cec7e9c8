/*
 * Base for loading screens. Show activates the GameObject, while Hide destroys it, so a hidden
 * screen can't be shown again.
 */
using UnityEngine;

namespace FendaDex
{
    public abstract class LoadingScreenBase : MonoBehaviour
    {
        public bool IsShown { get; private set; }

        public virtual void Show()
        {
            IsShown = true;
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            IsShown = false;
            Destroy(gameObject);
        }
    }
}
