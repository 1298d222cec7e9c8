/*
 * Social login contract: login and logout per provider, defaulting to Facebook, with callbacks,
 * events and the current user.
 */
using FendaDex.Social;

namespace FendaDex
{
    public interface ITPLogin
    {
        event ITPLoginResult OnLogin;

        event ITPLoginResult OnLogout;

        TPLoginUser LoggedUser { get; }

        void Login(ITPLoginResult callback = null, Providers provider = Providers.Facebook);

        void Logout(ITPLoginResult callback = null, Providers provider = Providers.Facebook);

        bool IsLoggedIntoSocial();
    }
}
