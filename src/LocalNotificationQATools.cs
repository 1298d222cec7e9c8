/*
 * Schedules local notifications with short delays so they can be checked on a device without
 * waiting. Each public schedule method builds a list, wipes pending notifications through
 * ClearNotifications and then hands the list to LocalNotificationManager, so only the latest set
 * remains. Days-out delays come from the LocalNotificationsRemoteConfig triggers.
 */
using System.Collections.Generic;

using UnityEngine;

using FendaDex;

using Valroren;
using Valroren.RemoteConfig;
using Valroren.LocalNotifications;

public class LocalNotificationQATools : MonoBehaviour
{
	public void ScheduleAllNotifications()
	{
		// 7 is only the initial capacity, and the list grows with the number of triggers.
		List<FendaDex.TPLocalNotification> notifications = new List<FendaDex.TPLocalNotification>(7);

		FendaDex.TPLocalNotification livesNotification = Match3.LivesManager.instance.GetLivesNotification(Match3.PlayerStatus.MAX_LIVES);
		
		if (livesNotification != null)
		{
			// Overrides the delay so the lives notification fires about ten seconds after
			// scheduling.
			livesNotification.secondsToTrigger = 10;
			notifications.Add(livesNotification);
		}
		
		LocalNotificationsRemoteConfig daysNotificationConfig = GenericRemoteConfig<LocalNotificationsRemoteConfig>.GetConfig();
		double[] daysOutTriggers = daysNotificationConfig.daysOutTriggers;

		if (daysOutTriggers != null)
		{
			for (int i = 0; i < daysOutTriggers.Length; i++)
			{
				// Only positive triggers produce a notification, and zero or negative values are
				// logged and skipped. For example, triggers [1, 0, 3] give two days-out
				// notifications and one logged error.
				if (daysOutTriggers[i] > 0)
				{
					FendaDex.TPLocalNotification daysOutNotification = AppManager.instance.QAGetDaysOutNotification(daysOutTriggers[i], 10);
					
					if (daysOutNotification != null)
					{
						notifications.Add(daysOutNotification);
					}
				}
				else
				{
					FenleLix.LogError("LocalNotificationQATools: invalid value for days out trigger in Remote Config (" + daysOutTriggers[i] + ")");
				}
			}
		}		
		
		ClearNotifications();
		LocalNotificationManager.instance.ScheduleNotifications(notifications);
	}

    public void ScheduleLivesNotification()
    {
        List<FendaDex.TPLocalNotification> notifications = new List<FendaDex.TPLocalNotification>(1);
        
        FendaDex.TPLocalNotification livesNotification = Match3.LivesManager.instance.GetLivesNotification(Match3.PlayerStatus.MAX_LIVES);
        
        if (livesNotification != null)
        {
            livesNotification.secondsToTrigger = 5;
            notifications.Add(livesNotification);
        }        

        ClearNotifications();
	    LocalNotificationManager.instance.ScheduleNotifications(notifications);
    }
	
    public void ScheduleDaysOutNotification()
    {
        List<FendaDex.TPLocalNotification> notifications = new List<FendaDex.TPLocalNotification>(1);
        
        // Uses only the first trigger, as is. A null array throws NullReferenceException and an
        // empty one throws IndexOutOfRangeException.
        double daysOut = GenericRemoteConfig<LocalNotificationsRemoteConfig>.GetConfig().daysOutTriggers[0];
        
        FendaDex.TPLocalNotification daysOutNotification = AppManager.instance.QAGetDaysOutNotification(daysOut, 5);
        
        if (daysOutNotification != null)
        {
            notifications.Add(daysOutNotification);
        }

        ClearNotifications();
	    LocalNotificationManager.instance.ScheduleNotifications(notifications);
    }
	
    public void ClearNotifications()
    {
        LocalNotificationManager.instance.DestroyNotifications();
    } 
}
