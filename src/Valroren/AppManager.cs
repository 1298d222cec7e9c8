/*
 * Keeps a persistent application singleton that sets up the game on startup and manages local
 * notifications around pauses. Awake marks the object to survive scene loads and runs Init, which
 * fixes the frame rate, sets the default game context, loads the waiting and lock screen prefabs
 * from Resources and clears leftover notifications. When the app pauses or quits,
 * RegisterLocalNotifications gathers a lives notification, days-out reminders from remote config
 * and daily reward notifications, then schedules them once. On resume they are destroyed and the
 * guard flag is reset so the next pause schedules again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using I2.Loc;
using FendaDex;
using Match3;
using Match3.Notifications;
using Valroren.RemoteConfig;
using Valroren.LocalNotifications;
using Valroren.DailyReward;
using Match3.Challenge;

namespace Valroren {
    public class AppManager : MonoBehaviour {
        #region Variables

        //Singleton for AppManager
        private static AppManager _instance;
        /// <summary>
        /// The getter creates the manager on first use. The setter refuses to replace an existing
        /// instance and logs an error, while Init assigns _instance directly.
        /// </summary>
        public static AppManager instance {
            get {
                if (_instance == null) {
                    //Create new Instance of an App Manager
                    GameObject go = new GameObject("AppManager");
                    _instance = go.AddComponent<AppManager>();
                }
                return _instance;
            }
            set {
                if (_instance != null) {
                    FenleLix.LogError("AppManager: Should not create another instance", null);
                    return;
                }
                _instance = value;
            }
        }

        /// <summary>
        /// Guards against scheduling the same set twice. It is set after scheduling and cleared
        /// only by ClearLocalNotifications.
        /// </summary>
        private bool _registeredNotifications = false;

        //For Waiting Screen
        private const string WAITING_SCREEN_PREFAB_NAME_PATH =
            "Prefabs/Misc/ValrorenWaitingScreen";
        private GameObject _waitingScreenPrefab;
        public GameObject waitingScreenPrefab {
            get {
                return _waitingScreenPrefab;
            }
        }

        //Startup Screens
        private const string LOCK_SCREEN_PREFAB_NAME_PATH =
            "Prefabs/Misc/ValrorenLockScreen";
        private GameObject _lockScreenPrefab;
        public GameObject lockScreenPrefab {
            get {
                return _lockScreenPrefab;
            }
        }

        #endregion
        
        /// <summary>
        /// Builds a days-out notification for testing without scheduling it. A secondsToTrigger of
        /// zero or more overrides the computed delay, the default -1 keeps it, and the result is
        /// logged.
        /// </summary>
        public TPLocalNotification QAGetDaysOutNotification(double daysOut, double secondsToTrigger = -1) {
            TPLocalNotification notification = GetDaysOutNotification(daysOut);
            if(notification != null && secondsToTrigger >= 0) {
                notification.secondsToTrigger = (long)secondsToTrigger;
            }
            if(notification != null) {
                FenleLix.Log(notification.id + " " + notification.message + " " + notification.secondsToTrigger);
            }
            return notification;
        }

        #region Public Methods
        public void RegisterLocalNotifications() {
            if(_registeredNotifications) {
                return;
            }

            List<TPLocalNotification> notifications = new List<TPLocalNotification>(7);

            // A null result is skipped rather than added.
            TPLocalNotification noti = LivesManager.instance.GetLivesNotification(PlayerStatus.MAX_LIVES);
            if(noti != null) {
                notifications.Add(noti);
            }

            // A null array adds no days-out reminders, and entries of zero or less are logged as
            // errors and skipped.
            double[] daysOutConfig = GenericRemoteConfig<LocalNotificationsRemoteConfig>.GetConfig().daysOutTriggers;
            if(daysOutConfig != null) {
                for(int i = 0; i < daysOutConfig.Length; i++) {
                    if(daysOutConfig[i] > 0) {
                        TPLocalNotification daysOutNotification = GetDaysOutNotification(daysOutConfig[i]);
                        if(daysOutNotification != null) {
                            notifications.Add(daysOutNotification);
                        }
                    } else {
                        FenleLix.LogError("AppManager: invalid value for days out trigger in Remote Config (" + daysOutConfig[i] + ")", null);
                    }
                }
            }

            List<TPLocalNotification> dailyRewardNotifications = DailyRewardManager.instance.GetDailyRewardLocalNotifications();
            if(dailyRewardNotifications != null) {
                notifications.AddRange(dailyRewardNotifications);
            }

            LocalNotificationManager.instance.ScheduleNotifications(notifications);
            _registeredNotifications = true;
        }

        /// <summary>
        /// Notifications are scheduled first, unless they were already scheduled since the last
        /// clear.
        /// </summary>
        public void QuitApp() {
            RegisterLocalNotifications();
            Application.Quit();
        }
        #endregion

        #region Private Methods
        private TPLocalNotification GetDaysOutNotification(double daysOut) {
            if(daysOut <= 0) {
                FenleLix.LogError("AppManager: requested invalid days out local notification (value = " + daysOut + ")", null);
                return null;
            }
            // Positive hours wrap into 0–23, so 25 becomes 1, and zero stays midnight. A negative
            // value reaches the DateTime constructor unchanged, which throws
            // ArgumentOutOfRangeException.
            int scheduleHour = GenericRemoteConfig<LocalNotificationsRemoteConfig>.GetConfig().dayScheduleHour;
            if(scheduleHour > 0) {
                scheduleHour = scheduleHour % 24;
            }

            // Only the date of now plus daysOut is kept, and then the hour is set. At 21:30 with
            // daysOut 2 and hour 19, the target is 19:00 two days later, giving 163800 seconds
            // (45.5 hours). A fractional daysOut such as 1.5 from 21:30 also lands two days later,
            // and its text uses (int)1.5 = 1, which falls back to the two-day message.
            DateTime dateTime = DateTime.Now.AddDays(daysOut);
            DateTime scheduleDate = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, scheduleHour, 0, 0);
            double totalSeconds = (scheduleDate - DateTime.Now).TotalSeconds;
            TPLocalNotification noti = new TPLocalNotification((int)totalSeconds, "Valroren", GetDaysOutNotificationText((int)daysOut), (long)totalSeconds, "daysOutNotification_" + daysOut);

            return noti;
        }

        /// <summary>
        /// Only 2, 5, 10, 21, 30 and 60 have their own terms, and any other count logs and uses the
        /// two-day term. The {$PLAYER_NAME} placeholder is then replaced with the stored player
        /// name.
        /// </summary>
        private string GetDaysOutNotificationText(int daysOut) {
            string text;
            switch (daysOut) {
                case 2:
                    text = LocalizationManager.GetTermTranslation("local_notification_away_2days");
                    break;
                case 5:
                    text = LocalizationManager.GetTermTranslation("local_notification_away_5days");
                    break;
                case 10:
                    text = LocalizationManager.GetTermTranslation("local_notification_away_10days");
                    break;
                case 21:
                    text = LocalizationManager.GetTermTranslation("local_notification_away_21days");
                    break;
                case 30:
                    text = LocalizationManager.GetTermTranslation("local_notification_away_30days");
                    break;
                case 60:
                    text = LocalizationManager.GetTermTranslation("local_notification_away_60days");
                    break;
                default:
                    FenleLix.Log("AppManager: invalid value for days out notification - falling back to 2 days");
                    text = LocalizationManager.GetTermTranslation("local_notification_away_2days");
                    break;
            }
            //replace player name
            text = text.Replace("{$PLAYER_NAME}", PlayerStatus.GetPlayerName());
            return text;
        }

        /// <summary>
        /// Resetting the flag lets the next pause or quit schedule a fresh set after the existing
        /// notifications are destroyed.
        /// </summary>
        private void ClearLocalNotifications() {
            _registeredNotifications = false;
            LocalNotificationManager.instance.DestroyNotifications();
        }

        private void Init() {
            _instance = this;
            Application.targetFrameRate = 60;

            GameContextController.instance.SetCurrentContext(GameContext.DEFAULT, true);

            //Load Waiting Screen prefab
            _waitingScreenPrefab = Resources.Load<GameObject>(WAITING_SCREEN_PREFAB_NAME_PATH);

            //Load Lock Screen prefab
            _lockScreenPrefab = Resources.Load<GameObject>(LOCK_SCREEN_PREFAB_NAME_PATH);

            // Both checks run after the two loads, and each assertion names the Resources path
            // that failed.
            FenleLix.Assert(_waitingScreenPrefab != null, "AppManager: waiting screen prefab could not be loaded - path:" + WAITING_SCREEN_PREFAB_NAME_PATH, null);

            FenleLix.Assert(_lockScreenPrefab != null, "AppManager: lock screen prefab could not be loaded - path:" + LOCK_SCREEN_PREFAB_NAME_PATH, null);

            // Clears notifications still scheduled from an earlier pause, now that the game is
            // running.
            ClearLocalNotifications();
        }
        #endregion

        #region MonoBehaviour Implementations
        void Awake() {
            // Runs before Init so the manager survives scene changes. An instance created by the
            // getter also reaches this point through AddComponent.
            DontDestroyOnLoad(gameObject);

            Init();
        }

        void OnApplicationPause(bool pauseStatus) {
            if(pauseStatus) {
                RegisterLocalNotifications();
            } else {
                ClearLocalNotifications();
            }
        }
        
        #endregion
    }
}
