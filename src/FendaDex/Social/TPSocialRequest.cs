/*
 * Plain data record for a social request between two users about an object, either asking for it
 * or sending it.
 */
namespace FendaDex.Social
{
    public class TPSocialRequest
    {
        public string requestId;
        public TPSocialUser from;
        public TPSocialUser to;
        public string objectId;
        public RequestType requestType;

        public enum RequestType
        {
            ASKFOR,
            SEND
        }
    }
}
