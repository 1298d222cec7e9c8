/*
 * Keeps one persistent notification manager that checks a PlayerPrefs lock flag before passing
 * notifications to TPNotificationSystem. The instance getter builds a GameObject on first use, and
 * Awake keeps it across scene loads and runs Init. Init stores the flag as 0 when it is absent and
 * enables notifications if they are allowed. Scheduling gives notifications ids from a running
 * counter before sending them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaDex;
using UnityEngine;
using Random = UnityEngine.Random;


namespace Valroren.LocalNotifications
{
	public class LocalNotificationManager : MonoBehaviour
	{
		public static LocalNotificationManager instance
		{
			get
			{
				if (_instance == null)
				{
					var go = new GameObject("LocalNotificationManager");
					
					// AddComponent runs Awake right away, so the new instance is set up before it
					// is returned.
					_instance = go.AddComponent<LocalNotificationManager>();
				}
				
				return _instance;
			}
			
			set
			{
				// A second assignment is logged and ignored, so the first instance stays.
				if (_instance != null)
				{
					FenleLix.LogError("LocalNotificationManager: Should not create another instance");
					
					return;
				}
				
				_instance = value;
			}
		}

		public const string NOTIFICATIONS_LOCK = "LOCAL_NOTIFICATIONS_LOCK";
		public const string IOS_NOTIFICATION_COUNTER	=  "IOS_NOTIFICATION_COUNTER";

		static TPNotificationSystem _notificationSystem;

		static LocalNotificationManager _instance;

		/// <summary>
		/// Next id to hand out; id 0 means a notification has not been given an id yet.
		/// </summary>
		private int _nextNotificationIdAvailable = 1;

		public void ScheduleNotifications(List<TPLocalNotification> notifications)
		{
			if (IsNotificationAllowed())
			{
				for (int i = notifications.Count, j = 0; j < i; j++)
				{
					// With the counter at 3 and ids 0, 2, 3, 7: 0 becomes 3, 2 becomes 4 and 3
					// becomes 5, leaving the counter at 6, while 7 is kept and the counter stays
					// 6.
					if (notifications[j].id == 0 || notifications[j].id < _nextNotificationIdAvailable)
					{
						notifications[j].id = _nextNotificationIdAvailable;
						_nextNotificationIdAvailable++;
					}
					else if (notifications[j].id == _nextNotificationIdAvailable)
					{
						_nextNotificationIdAvailable++;
					}
					
					_notificationSystem.Send(notifications[j]);
				}
			}
		}

		public void DestroyNotifications()
		{
			_notificationSystem.CleanNotifications();
		}

		public void DestroyNotification(TPLocalNotification notification)
		{
			_notificationSystem.CancelNotification(notification);
		}

		public void BlockNotifications()
		{
			if (PlayerPrefs.HasKey(NOTIFICATIONS_LOCK))
			{
				PlayerPrefs.SetInt(NOTIFICATIONS_LOCK, 1);
				
				_notificationSystem.DisableNotifications();
			}
		}

		public bool IsNotificationAllowed()
		{
			// A missing key or a stored 1 blocks; any other stored value allows.
			if (PlayerPrefs.HasKey(NOTIFICATIONS_LOCK) == false || PlayerPrefs.GetInt(NOTIFICATIONS_LOCK) == 1)
			{
				return false;
			}

			return true;
		}

		public void AllowNotifications()
		{
			_notificationSystem.RequestNotificationPermission();
			
			// Storing 0 lifts the lock, so IsNotificationAllowed returns true afterwards.
			PlayerPrefs.SetInt(NOTIFICATIONS_LOCK, 0);
			
			_notificationSystem.EnableNotifications();
		}
		
		private void Init()
		{
		
			// On first run the flag defaults to allowed.
			if(PlayerPrefs.HasKey(NOTIFICATIONS_LOCK) == false)
			{
				PlayerPrefs.SetInt(NOTIFICATIONS_LOCK, 0);
			}
		
			_notificationSystem = TPNotificationSystem.instance;

			if (IsNotificationAllowed())
			{
				_notificationSystem.EnableNotifications();
			}
		}

		private void Awake()
		{
			DontDestroyOnLoad(this.gameObject);
		
			Init();
		}
	}
	
	
}
