/*
 * Coordinates player sign-in across a social network and an auth provider, and keeps cloud save
 * pointed at the current game user id. A Facebook login first signs into the social network, then
 * hands its token to the auth provider, syncs cloud save when enabled and submits analytics. A
 * Firebase login signs in by installation. Login and logout paths end in FinishLogin or
 * FinishLogout, which log, refresh the cloud-save user id, call the caller's callback and then
 * raise OnLogin or OnLogout. When the app resumes or regains focus, the social connection is
 * rechecked, and a lost connection triggers a Facebook logout.
 */
using Facebook.Unity;
using RSG;
using FendaDex;
using FendaDex.Auth;
using FendaDex.CloudSave;
using FendaDex.Social;

namespace FendaDex
{
    using System;

    internal class TPLogin : ITPLogin, ITPAppComponent
    {
        readonly IAuthProvider authProvider;
		readonly ISocialNetwork socialNetwork;
        readonly ICloudSaveServices cloudSaveServices;

        /// <summary>
        /// Set while a connection check is in flight so resume and focus events arriving together
        /// don't start a second check.
        /// </summary>
        bool isRefreshingLoginStatus;

        public TPLogin(IAuthProvider authProvider,
            ISocialNetwork socialNetwork,
            ICloudSaveServices cloudSaveServices)
        {
            authProvider.ThrowIfNull("authProvider");
            socialNetwork.ThrowIfNull("socialNetwork");
            cloudSaveServices.ThrowIfNull("cloudSaveServices");

            this.authProvider = authProvider;
            this.socialNetwork = socialNetwork;
            this.cloudSaveServices = cloudSaveServices;
        }

        public event ITPLoginResult OnLogin;
        public event ITPLoginResult OnLogout;

        /// <summary>
        /// Set from the social login result before the auth provider is asked to sign in, rebuilt
        /// on Initialize from the current access token, and cleared only when a social logout
        /// succeeds.
        /// </summary>
        public TPLoginUser LoggedUser { get; private set; }

        public void Login(ITPLoginResult callback = null, Providers provider = Providers.Facebook)
        {
            switch (provider)
            {
                case Providers.Facebook:
                    LoginCrossApp(callback);
                    break;
                case Providers.Firebase:
                    LoginAnonimously(callback);
                    break;
                // Unsupported providers reach the callback directly; OnLogin is not raised and
                // cloud save is not updated here.
                default:
                    this.LogError("The identity provider is not supported");
                    if (callback != null)
                    {
                        callback(false, "The identity provider is not supported", Providers.Facebook);
                    }
                    break;
            }
        }

        public void Logout(ITPLoginResult callback = null, Providers provider = Providers.Facebook)
        {
            switch (provider)
            {
                case Providers.Firebase:
                    LogoutGameUser(callback);
                    break;
                case Providers.Facebook:
                    LogoutCrossApp(callback);
                    break;
                default:
                    // Unlike the login case, this goes through FinishLogout, so OnLogout is raised
                    // too.
                    FinishLogout(callback, false, "Error on logout, the identity provider is not supported.", provider);
                    break;
            }
        }

        public bool IsLoggedIntoSocial()
        {
            return socialNetwork != null && socialNetwork.IsLoggedIn();
        }

        #region Login

        void LoginCrossApp(ITPLoginResult callback)
        {
            if (socialNetwork == null)
            {
                FinishLoginWithError(callback, "Social network not ready yet", Providers.Facebook);
                return;
            }

            socialNetwork.Login((success, loggedUser, loginMessage) =>
            {
                if (!success)
                {
                    FinishLoginWithError(callback, loginMessage, Providers.Facebook);
                    return;
                }

                // The user is stored before the auth step so SubmitCrossAppLoginAnalytics can read
                // it later in the chain.
                LoggedUser = loggedUser;
                // Steps run in order: auth login, cloud-save user id update, optional sync, then
                // analytics and success; a rejection at any step skips to Catch.
                authProvider.LoginWithFacebook(loggedUser.AccessTokenString, loggedUser.UserId).Then(() =>
                {
                    UpdateCloudSaveGameUserId();
                    return TrySyncCloudSave();
                }).Then(() =>
                {
                    this.Log("Finished syncing with cloud save");
                    SubmitCrossAppLoginAnalytics();
                    FinishLoginWithSuccess(callback, Providers.Facebook);
                }).Catch(exception =>
                {
                    // On failure the social session is signed out too, and the error is reported
                    // whatever the logout result.
                    LogoutFromIdentityProvider((logoutSuccess, message) =>
                    {
                        FinishLoginWithError(callback, exception, Providers.Facebook);
                    });
                }).Done();
            });
        }

        IPromise TrySyncCloudSave()
        {
            // Returning a resolved promise keeps the login chain moving when cloud save is
            // switched off.
            if (!cloudSaveServices.ServicesAreEnabled)
            {
                return Promise.Resolved();
            }

            return cloudSaveServices.Sync(false);
        }

        void LoginAnonimously(ITPLoginResult callback = null)
        {
            if (authProvider == null)
            {
                FinishLoginWithError(callback, "[TPLogin] Cannot login installation because Firebase is not ready yet", Providers.Firebase);
                return;
            }

            // No cloud sync here; only the user id is handed to cloud save before reporting
            // success.
            authProvider.LoginWithInstallation().Then(() =>
            {
                UpdateCloudSaveGameUserId();
                FinishLoginWithSuccess(callback, Providers.Firebase);
            }).Catch(exception =>
            {
                FinishLoginWithError(callback, exception, Providers.Firebase);
            }).Done();
        }

        void FinishLoginWithSuccess(ITPLoginResult callback, Providers provider)
        {
            FinishLogin(callback, true, "Login finished successfully. Provider: " + provider, provider);
        }

        void FinishLoginWithError(ITPLoginResult callback, Exception exception, Providers provider)
        {
            FinishLoginWithError(callback, exception.Message, provider);
        }

        void FinishLoginWithError(ITPLoginResult callback, string errorMessage, Providers provider)
        {
            FinishLogin(callback, false, errorMessage, provider);
        }

        /// <summary>
        /// Shared end of the login paths that go through it: the cloud-save user id is refreshed
        /// again, the caller's callback runs before OnLogin subscribers, and an empty message skips
        /// logging.
        /// </summary>
        void FinishLogin(ITPLoginResult callback, bool success, string message, Providers provider)
        {
            if (!string.IsNullOrEmpty(message))
            {
                if (success)
                    this.Log(message);
                else
                    this.LogError(message);
            }
            
            UpdateCloudSaveGameUserId();

            if (callback != null)
            {
                callback(success, message, provider);
            }

            if (OnLogin != null)
            {
                OnLogin(success, message, provider);
            }
        }

        void RefreshLoginStatus()
        {
            if (!IsLoggedIntoSocial() || isRefreshingLoginStatus)
            {
                return;
            }
            isRefreshingLoginStatus = true;
            socialNetwork.FetchAppConnectionStatus((stillConnected, message) =>
            {
                if (!stillConnected)
                {
                    // Logout with its defaults means a Facebook logout with no callback, reported
                    // only through OnLogout.
                    Logout();
                }
                isRefreshingLoginStatus = false;
            });
        }

        void SubmitCrossAppLoginAnalytics()
        {
            // Reached after a successful auth step, when LoggedUser was just set; the null branch
            // logs instead of submitting.
            if (LoggedUser != null)
            {
                TPDefaultAnalyticsEvents.TPFacebookLoginAnalytics facebookAnalytics = new TPDefaultAnalyticsEvents.TPFacebookLoginAnalytics("login");
                FenleLix.Log(LoggedUser);
                facebookAnalytics.Submit();
            }
            else
            {
                this.LogError("Cant send analytics for a null logged user");
            }
        }

        #endregion

        #region Logout

        void LogoutCrossApp(ITPLoginResult callback = null)
        {
            // Refuses when the social network reports no session, reporting failure through
            // FinishLogout.
            if (!IsLoggedIntoSocial())
            {
                FinishLogout(callback, false, "[TPLogin] Cannot logout from Facebook because it is not logged in", Providers.Facebook);
                return;
            }
            LogoutFromIdentityProvider((success, message) =>
            {
                FinishLogout(callback, success, message, Providers.Facebook);
            });
        }

        void LogoutFromIdentityProvider(Action<bool, string> callback = null)
        {
            this.Log("Logging out of Facebook.");
            // On success the social user is dropped, the cross-app auth user is signed out and the
            // game falls back to an installation user; on failure no local state changes before
            // the callback.
            socialNetwork.Logout((success, message) =>
            {
                if (success)
                {
                    LoggedUser = null;
                    authProvider.LogoutCrossUser();
                    ChangeLoggedGameUser();
                }
                if (callback != null)
                {
                    callback(success, message);
                }
            });
        }

        /// <summary>
        /// Replaces the game user with an installation login, then pushes whatever id the auth
        /// provider reports to cloud save.
        /// </summary>
        void ChangeLoggedGameUser()
        {
            authProvider.LogoutGameUser();
            authProvider.LoginWithInstallation();

            UpdateCloudSaveGameUserId();
        }

        /// <summary>
        /// Signs out only the game user, not the social session, and always reports success.
        /// </summary>
        void LogoutGameUser(ITPLoginResult callback)
        {
            authProvider.LogoutGameUser();

            UpdateCloudSaveGameUserId();

            FinishLogout(callback, true, "Logged out successfully", Providers.Firebase);
        }

        void FinishLogout(ITPLoginResult callback, bool success, string message, Providers provider)
        {
            if (!string.IsNullOrEmpty(message))
            {
                if (success)
                    this.Log(message);
                else
                    this.LogError(message);
            }
            
            UpdateCloudSaveGameUserId();

            if (callback != null)
            {
                callback(success, message, provider);
            }

            if (OnLogout != null)
            {
                OnLogout(success, message, provider);
            }
        }

        #endregion

        /// <summary>
        /// Called after sign-in and sign-out changes so cloud save follows the auth provider's
        /// current game user id.
        /// </summary>
        void UpdateCloudSaveGameUserId()
        {
            string userId = authProvider.GetGameUserId();
            cloudSaveServices.SetUserId(userId);
        }

        #region ITPAppComponent implementation

        /// <summary>
        /// Activates the Facebook app, initializing the SDK first when needed; if a social session
        /// already exists, LoggedUser is rebuilt asynchronously from the user's profile and the
        /// current access token.
        /// </summary>
        void ITPAppComponent.Initialize()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(() => { FB.ActivateApp(); });
            }

            if (IsLoggedIntoSocial())
            {
                socialNetwork.FetchUserData("me", socialUser =>
                {
                    AccessToken accessToken = AccessToken.CurrentAccessToken;
                    LoggedUser = new TPLoginUser(socialUser.Id, socialUser.PictureUrl, socialUser.Name, accessToken.TokenString, accessToken.UserId);
                    FenleLix.Log(LoggedUser);
                });
            }

            UpdateCloudSaveGameUserId();
        }

        void ITPAppComponent.Shutdown() { }

        void ITPAppComponent.NotifyAppPause() { }

        /// <summary>
        /// Resume and focus both recheck the social connection; RefreshLoginStatus ignores
        /// overlapping calls.
        /// </summary>
        void ITPAppComponent.NotifyAppResume()
        {
            RefreshLoginStatus();
        }

        void ITPAppComponent.NotifyGotFocus()
        {
            RefreshLoginStatus();
        }

        void ITPAppComponent.NotifyLostFocus() { }

        void ITPAppComponent.ForcePersist() { }

        /// <summary>
        /// Reports ready as soon as it exists; the Facebook init above may still be pending.
        /// </summary>
        bool ITPAppComponent.Initialized()
        {
            return true;
        }
        #endregion
    }
}
