/*
 * Base for screens that show by activating their game object, hide by handing it to the instance
 * manager's Destroy, and report both to the screen tracker.
 */
namespace FendaDex
{
    using System;
    using UnityEngine;

    public class TPScreenBase : MonoBehaviour
    {
        public string ScreenName;
        [HideInInspector]
        public bool IsShowing;

        // unityScreenEvents
        public Action OnShow;
        public Action OnHide;

        public Action OnBeginShow;
        public Action OnBeginHide;

        /// <summary>
        /// Subclasses that override Awake must call this, or the screen is never added to or
        /// removed from TPScreenTracker.
        /// </summary>
        public virtual void Awake()
        {
            this.OnShow += () => { TPScreenTracker.AddPopup(this.ScreenName); };
            this.OnHide += () => { TPScreenTracker.RemovePopup(this.ScreenName); };
        }

        public virtual void Show(Action callback=null)
        {
            Utils.DispatchEvent(OnBeginShow);
            this.IsShowing = true;

            this.gameObject.SetActive(true);

            // The caller's callback runs before OnShow, and OnBeginShow fires before the object is
            // activated.
            Utils.DispatchEvent(callback);
            Utils.DispatchEvent(OnShow);
        }

        public virtual void Hide(Action callback = null)
        {
            Utils.DispatchEvent(OnBeginHide);
            this.IsShowing = false;

            TPApp.InstanceManager.Destroy(this.gameObject);

            Utils.DispatchEvent(callback);
            Utils.DispatchEvent(OnHide);
        }
    }
}
