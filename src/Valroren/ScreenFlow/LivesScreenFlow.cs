/*
 * Shows the lives refill popup and the iOS local notification popup through ScreenManager. It uses
 * the same lazily created singleton component as the Facebook flow: Awake registers the component,
 * and the setter ignores a second one.
 */
using System;
using Valroren.RemoteConfig;
using FendaDex;
using UnityEngine;

namespace Valroren.ScreenFlow
{
    public class LivesScreenFlow : MonoBehaviour
    {
        private static LivesScreenFlow _instance;

        public const string REFILL_LIVES_POPUP_ID = "refillLivesPopup";
        public const string IOS_LOCALNOTICIATION_POPUP_ID = "IOSLocalNotificationPopUp";

        public static LivesScreenFlow instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject obj = new GameObject("LivesScreenFlow");
                    _instance = obj.AddComponent<LivesScreenFlow>();
                    FenleLix.Assert(_instance != null, "LivesScreenFlow: is null!");
                }
                return _instance;
            }
            set
            {
                if (_instance != null)
                {
                    FenleLix.LogError("LivesScreenFlow: Should not create another instance");
                    return;
                }
                _instance = value;
            }
        }

        /// <summary>
        /// With force, any queued copy is removed before the popup is shown at once, so it does not
        /// appear twice. Without force, the popup is only queued, and only when no copy is already
        /// scheduled or showing. Example: two calls without force while the popup is queued leave a
        /// single queued entry.
        /// </summary>
        public void ShowRefillLivesPopup(bool force = false)
        {
            if(force)
            {
                ScreenManager.instance.UnscheduleScreen(REFILL_LIVES_POPUP_ID);
                ScreenManager.instance.ShowPopup(REFILL_LIVES_POPUP_ID);
            }
            else if (!ScreenManager.instance.IsScheduledOrActive(REFILL_LIVES_POPUP_ID))
            {
                ScreenManager.instance.SchedulePopup(REFILL_LIVES_POPUP_ID);
            }
        }

        /// <summary>
        /// Forwards to ShowRefillLivesPopup with the same force flag; PreGameScreenFlow calls this
        /// when the player has no lives.
        /// </summary>
        public void ShowLivesPopup(bool force = false)
        {
            ShowRefillLivesPopup(force);
        }

        /// <summary>
        /// Schedules the popup on every call, with no duplicate check, and hands OnShow to
        /// ScreenManager.
        /// </summary>
        public void ShowIOSLocalNotificationPopUp(Action OnShow = null)
        {
            ScreenManager.instance.SchedulePopup(IOS_LOCALNOTICIATION_POPUP_ID, OnShow);
        }

        private void Init()
        {
            instance = this;
        }

        void Awake()
        {
            Init();
        }
    }
}
