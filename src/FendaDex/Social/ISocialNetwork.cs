/*
 * Contract for social network login and lookups; every call except IsLoggedIn reports its result
 * through a callback.
 */
using System;

namespace FendaDex.Social
{
    public interface ISocialNetwork
    {
        bool IsLoggedIn();

        void Login(Action<bool, TPLoginUser, string> callback);

        void Logout(Action<bool, string> callback);

        void FetchAppConnectionStatus(Action<bool, string> callback);

        void FetchUserData(string userId, Action<TPSocialUser> callback);
    }
}
