/*
 * Authentication contract: promise-based login by installation or Facebook token, logouts for the
 * game and cross-app users, and user id queries. ID tokens are requested through callbacks, and
 * events fire on login and logoff.
 */
using System;
using RSG;

namespace FendaDex.Auth
{
    public interface IAuthProvider
    {
        event EventHandler LoggedIntoGameAuth;

        event EventHandler LoggedOffFromGameAuth;

        IPromise LoginWithInstallation();

        IPromise LoginWithFacebook(string facebookToken, string facebookUserId);

        void LogoutGameUser();

        void LogoutCrossUser();

        bool IsAnonymous();

        string GetGameUserId();

        string GetServerUserId();

        void GetGameIdToken(ITPAuthResult callback, Providers providerId);

        void GetCrossAppIdToken(ITPAuthResult callback, Providers providerId);
    }
}
