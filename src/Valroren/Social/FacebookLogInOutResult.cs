/*
 * Carries the outcome of a social login or logout (success flag, message and provider) from
 * login-service callbacks to the manager's login and logout listeners. The provider defaults to
 * Providers.Facebook when omitted.
 */
namespace Valroren.Social
{
    public class FacebookLogInOutResult
    {
        //============================ Variables =============================
        public bool success;
        public string message;
        public FendaDex.Providers provider;

        //============================ Constructor =============================
        public FacebookLogInOutResult(bool success, string message, FendaDex.Providers provider = FendaDex.Providers.Facebook)
        {
            this.success = success;
            this.message = message;
            this.provider = provider;
        }

        //============================ Methods =============================
        public override string ToString()
        {
            return string.Format("FacebookLoginResult: success={0}, message={1}, provider={2}]", success, message, provider);
        }
    }
}
