/*
 * Builds the authentication, cloud storage, cloud save, login and social objects during TPApp
 * start-up, and exposes login and social through static properties. Each object is built from the
 * ones before it, and the same Facebook network instance is shared by the login and the social
 * object. When auth has no game user id yet, a Firebase login is started and its outcome is only
 * logged.
 */
using FendaDex.Auth;
using FendaDex.CloudSave;
using FendaDex.CloudStorage;
using FendaDex.SaveArchive;
using FendaDex.Social;

namespace FendaDex
{
    public static partial class TPApp
    {
        #region Social Constants
        private const int CLOUD_AUTO_SAVE_SECONDS = 300;
        #endregion

        #region Social Properties
        public static ITPLogin Login { get; private set; }
        public static TPSocial Social { get; private set; }
        #endregion

        #region Social Components
        internal static void CreateSocialComponents(IGameSaveManager saveManager, ISaveArchive saveArchive, ISaveFileEncoder fileEncoder)
        {
            // Auth is registered as a component, and so initialized, before cloud storage is
            // created from it.
            TPAuth auth = TPAuthFactory.Create();
            AddComponent(auth, "Auth");

            ICloudStorage cloudStorage = CloudStorageFactory.Create(auth);
            ICloudSaveServices cloudSave = CloudSaveFactory.Create(saveManager, cloudStorage, saveArchive, fileEncoder);
            // Cloud storage and cloud save are never added to the component list, so they get no
            // pause, focus or quit notifications from TPApp.
            cloudSave.EnableAutoSave(CLOUD_AUTO_SAVE_SECONDS);

            TPFacebookSocialNetwork facebook = new TPFacebookSocialNetwork();
            TPLogin login = new TPLogin(auth, facebook, cloudSave);
            Login = login;
            AddComponent(login, "Login");

            Social = new TPSocial(facebook);
            FenleLix.Log(LOG_TAG + "Social created");

            if (string.IsNullOrEmpty(auth.GetGameUserId()))
            {
                login.Login((success, message, provider) =>
                {
                    FenleLix.Log(LOG_TAG + string.Format("Installation login: {0} ({1})", success, message));
                }, Providers.Firebase);
            }
        }
        #endregion
    }
}
