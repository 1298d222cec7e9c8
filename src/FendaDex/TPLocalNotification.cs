/*
 * Holds the data for one local notification: an id, the title and body text, the delay in seconds
 * before it fires, and a tag.
 */
namespace FendaDex
{
    public class TPLocalNotification
    {
        public int id;
        public string title;
        public string message;
        public long secondsToTrigger;
        public string tag;

        public TPLocalNotification(int id, string title, string message, long secondsToTrigger, string tag)
        {
            this.id = id;
            this.title = title;
            this.message = message;
            this.secondsToTrigger = secondsToTrigger;
            this.tag = tag;
        }
    }
}
