/*
 * Notification settings that GenericRemoteConfig loads under their type name.
 * LocalNotificationQATools schedules notifications from daysOutTriggers.
 */
using System;

namespace Valroren.RemoteConfig
{
	[Serializable]
	public class LocalNotificationsRemoteConfig : GenericRemoteConfig<LocalNotificationsRemoteConfig>
	{
		public int dayScheduleHour;

		public double[] daysOutTriggers;
	}    
}
