/*
 * Enables local notifications through the manager when the player allows them, then hides itself.
 */
using Valroren.LocalNotifications;
using FendaDex;

namespace Match3
{
    public class IOSLocalNotificationPopUp : PopupBase
    {
        public IOSLocalNotificationPopUp()
        {

        }

        public void AllowNotifications()
        {
            LocalNotificationManager.instance.AllowNotifications();
            HidePopUp();
        }
    }
}
