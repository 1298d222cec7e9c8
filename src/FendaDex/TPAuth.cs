using System;
using System.Collections.Generic;
using System.Text;
using Firebase.Auth;
using Firebase;
using UnityEngine;
using UnityEngine.Networking;
using RSG;
using SimpleJSON;
using FendaDex.Auth;

namespace FendaDex
{
    /// <summary>
    ///     Auth Component that handle all Auth Users.
    /// </summary>
    internal class TPAuth : IAuthProvider, ITPAppComponent
    {
        /// <summary>
        /// Name of the second FirebaseApp created in Initialize, so serverAuth is kept apart from
        /// the default app behind gameAuth.
        /// </summary>
        private const string SERVER_APP_NAME = "authServer";

        //Controls what auth server we will work locally or in production
        private bool useDevAuthServer;

        private string className;

        //Auth responses constants
        private const string SIGN_IN_IN_ANONYMOUSLY_IS_FAULTED = "Anonymous sign in ecountered an error.\n{0}";
        private const string SIGN_IN_ANONYMOUSLY_IS_COMPLETED = "Anonymous sign in successful! Token: {0}";
        private const string USER_AREADY_LOGGED_IN = "User is Already logged in.";
        private const string NO_USER_IS_LOGGED_IN = "There is no user logged here.";
        private const string FACEBOOK_LOGIN_SUCCESS = "UserId: {0} logged with Facebook successful.";

        //Different Firebase projects Auth (Firebase_Game and Firebase_Server)
        private FirebaseAuth gameAuth, serverAuth;

        /// <summary>
        /// Set by GetCurrentGameUserIdTPServer and read by LoginToGameServer to decide whether the
        /// game token header is sent.
        /// </summary>
        private string gameUserIdTPServer = string.Empty;

        //TP Firebase server fields
        AppOptions tpServerOptions;
        FirebaseApp tpServerApp;

        /// <summary>
        /// Occurs when logged into game auth.
        /// </summary>
        public event EventHandler LoggedIntoGameAuth;

        /// <summary>
        /// Occurs when logged off from game auth.
        /// </summary>
        public event EventHandler LoggedOffFromGameAuth;

        /// <summary>
        /// Logs out the game user.
        /// </summary>
        public void LogoutGameUser()
        {
            // gameAuth is only assigned in Initialize, which must run before any public method
            // here.
            if (gameAuth.CurrentUser != null)
            {
                this.Log("User game: {0} signing out...", gameAuth.CurrentUser.UserId);
                gameAuth.SignOut();
            }
            else
            {
                this.Log("There is no game user logged.");
            }

            // Raised even when no game user was signed in.
            if (LoggedOffFromGameAuth != null)
                LoggedOffFromGameAuth(this, EventArgs.Empty);
        }

        /// <summary>
        /// Logs out the cross user.
        /// </summary>
        public void LogoutCrossUser()
        {
            if (serverAuth.CurrentUser != null)
            {
                this.Log("User server: {0} signing out...", serverAuth.CurrentUser.UserId);
                serverAuth.SignOut();
            }
            else
            {
                this.Log("There is no server user logged.");
            }
        }

        /// <summary>
        ///     Callback success to the login.
        /// </summary>
        /// <returns>The in with installation.</returns>
        public IPromise LoginWithInstallation()
        {
            // Settled asynchronously. It is rejected at once if a game user already exists,
            // because an anonymous sign-in needs an empty session.
            var unresolvedPromise = new Promise();

            //Installation ID for now is the Firebase User ID in the Game Project
            FirebaseUser user = gameAuth.CurrentUser;
            //Check if user is valid
            if (user != null)
            {
                string error = string.Format(SIGN_IN_IN_ANONYMOUSLY_IS_FAULTED, USER_AREADY_LOGGED_IN);
                OnLoginError(unresolvedPromise, error);
            }
            //First create a anonymous user in ours Firebase Project login authentication
            else
            {
                //Then get the UserToken
                gameAuth.SignInAnonymouslyAsync().ToPromise()
                    .Then((firebaseUser) =>
                    {
                        //Then Login in the TP Server
                        GetUserToken(firebaseUser, Providers.Firebase,
                            new ITPAuthResult((userTokenResult) =>
                            {
                                // The token is replaced by "***" so it never reaches the log.
                                OnLoginSuccess(unresolvedPromise, SIGN_IN_ANONYMOUSLY_IS_COMPLETED, "***");
                            }));
                    })
                    .Catch(exception =>
                    {
                        OnLoginError(unresolvedPromise, exception);
                    })
                    .Done();
            }

            return unresolvedPromise;
        }

        /// <summary>
        /// Flow: look up the game id for the Facebook id, post the Facebook token, sign serverAuth
        /// in with the returned custom token, fetch its id token, then log into the game server and
        /// sign gameAuth in with the token it returns.
        /// </summary>
        public IPromise LoginWithFacebook(string facebookToken, string facebookUserId)
        {
            var unresolvedPromise = new Promise();

            //To get the current gameUser id, we'll need to get the
            //gameUserId through the facebookUserId 
            //just keep alive the GameUserID across the sections in the game
            //Facebook Authentication

            //Headers
            Dictionary<string, string> headers = new Dictionary<string, string>(WebUtils.baseHeader);

            //Prepare body request for login
            JSONClass jsonBody = new JSONClass
            {
                {"token", new JSONData(facebookToken)}
            };

            //Create path for login in Auth 
            string pathLoginFacebook = string.Format("{0}{1}", "/auth/v3/users", "/actions/facebook/login");

            // Sent as UTF-8 JSON of the form {"token":"<facebookToken>"}.
            byte[] bytesContent = Encoding.UTF8.GetBytes(jsonBody.ToString());
            // The POST is only sent from the lookup's completion callback, so gameUserIdTPServer
            // is already set when LoginToGameServer reads it.
            GetCurrentGameUserIdTPServer(facebookUserId, () => WebUtils.PostRequestTPServer(pathLoginFacebook, bytesContent, headers, (response) =>
            {
                JSONNode jsonResponse = JSON.Parse(response.downloadHandler.text);

                // Success needs no transport error and a 2xx code; for example, 204 passes while
                // 304 is treated as a failure.
                if (!WebUtils.HasError(response) && response.responseCode >= 200 && response.responseCode < 300)
                {
                    if (jsonResponse != null)
                    {
                        JSONNode fbServerCustomToken = jsonResponse["token"];
                        this.Log("Login with Facebook on TP Server successful.");
                        //Sign in with custom token on cross firebase auth project (firebase default project)
                        CallbackLoginWithFacebook(fbServerCustomToken, unresolvedPromise);
                    }
                    else
                    {
                        OnLoginError(unresolvedPromise, "Login with Facebook on TP Server failure. The response body is empty.");
                    }
                }
                else
                {
                    OnLoginError(unresolvedPromise, "Login with Facebook on TP Server failure. Error: {0} Detail: {1}.",
                        response.responseCode, response.error);
                }

            }, useDevAuthServer, 30));

            return unresolvedPromise;
        }

        /// <summary>
        ///     Is current Users Anonymous.
        /// </summary>
        /// <returns><c>true</c>, if anonymous<c>false</c> otherwise.</returns>
        public bool IsAnonymous()
        {
            // False when no game user is signed in.
            bool userAnonymous = false;

            FirebaseUser user = gameAuth.CurrentUser;
            if (user != null)
            {
                userAnonymous = user.IsAnonymous;

            }
            return userAnonymous;
        }

        /// <summary>
        /// Gets the Game user identifier of the current logged user.
        /// </summary>
        /// <returns>The Current Game user.</returns>
        public string GetGameUserId()
        {
            // Empty string when nobody is signed in, unlike GetServerUserId, which returns null.
            string gameUserId = string.Empty;

            FirebaseUser user = gameAuth.CurrentUser;
            if (user != null)
            {
                gameUserId = user.UserId;
            }
            return gameUserId;
        }

        /// <summary>
        /// Gets the Server user identifier of the current logged user.
        /// </summary>
        /// <returns>The Current Server user.</returns>
        public string GetServerUserId()
        {
            // Null when no server user exists. string.Format prints null as empty, so the
            // game-login path becomes "/auth/v3/users//actions/game-login".
            string serverUserId = null;
            FirebaseUser user = serverAuth.CurrentUser;
            if (user != null)
            {
                serverUserId = user.UserId;
            }
            return serverUserId;
        }

        /// <summary>
        /// Get the game user token.
        /// </summary>
        /// <param name="callback">Callback.</param>
        /// <returns>Callback contains firebase game user id token and error message.</returns>
        public void GetGameIdToken(ITPAuthResult callback, Providers providerId)
        {
            // A null user is not an error here: GetUserToken reports it through the callback with
            // a failed result.
            FirebaseUser user = gameAuth.CurrentUser;
            GetUserToken(user, providerId, callback);
        }

        /// <summary>
        /// Gets the cross app identifier token, that can be shared across apps and use trough cross connections (FB, Google, etc...)
        /// </summary>
        /// <returns>The cross app identifier token.</returns>
        /// <param name="callback">Callback.</param>
        public void GetCrossAppIdToken(ITPAuthResult callback, Providers providerId)
        {
            FirebaseUser user = serverAuth.CurrentUser;
            GetUserToken(user, providerId, callback);
        }

        /// <summary>
        /// Gets the current game user identifier.
        /// To check if we need to link facebook account to an anonymous FB user, we need to compare
        /// the current GameUser of the user with the facebook GameUser
        /// </summary>
        /// <param name="facebookUserId">Facebook user identifier.</param>
        private void GetCurrentGameUserIdTPServer(string facebookUserId, Action onLookupCompleted)
        {
            //retrieve the Facebook_UserID - Game_UserID
            string request = string.Format("{0}?fb_ids={1}", "/auth/v3/users", facebookUserId);
            // Cleared before each lookup, so a failed lookup leaves it empty instead of holding an
            // earlier user's id.
            gameUserIdTPServer = string.Empty;
            // Queries "/auth/v3/users?fb_ids=<facebookUserId>". The reply is read as an object
            // keyed by that id with a "gameId" field.
            WebUtils.GetRequestTPServer(request, WebUtils.baseHeader, (response) =>
            {
                try
                {
                    if (!WebUtils.HasError(response))
                    {
                        JSONNode responseData = JSON.Parse(response.downloadHandler.text);
                        JSONNode fbUserData = responseData[facebookUserId];
                        gameUserIdTPServer = fbUserData["gameId"];
                        this.Log("Get the current game user id from TP server finished successfully.");
                    }
                    else
                    {
                        this.LogError("Error in get the game user id trough facebook user id. Error {0}", response.error);
                    }
                }
                finally
                {
                    // Runs in finally so the login continues even when the request failed or
                    // parsing threw.
                    onLookupCompleted();
                }
            }, useDevAuthServer, 15);
        }

        /// <summary>
        /// Logins the with crossApp user id.
        /// </summary>
        /// <returns>The with cross app token.</returns>
        private void CallbackLoginWithFacebook(string serverCustomToken, IPendingPromise unresolvedPromise)
        {
            // Task.ContinueWith is used here rather than a promise chain. A canceled task has a
            // null Exception, so the error message may print empty.
            this.serverAuth.SignInWithCustomTokenAsync(serverCustomToken).ContinueWith(authTask =>
            {
                if (authTask.IsCompleted && !authTask.IsFaulted && !authTask.IsCanceled)
                {
                    this.Log("Login with server custom token on (TP-Server ou TP-Server-Firebase-Project) successful. User Id: {0}",
                        authTask.Result.UserId);

                    GetUserToken(authTask.Result, Providers.Facebook, (result) =>
                    {
                        CallbackGetUserToken(result, unresolvedPromise);
                    });
                }
                else
                {
                    OnLoginError(unresolvedPromise, "Login with server custom token on (TP-Server ou TP-Server-Firebase-Project) failed. Error: {0}", authTask.Exception);
                }
            });
        }

        /// <summary>
        /// When a game user is signed in, its token is fetched too so the server can link the
        /// accounts. Otherwise an empty token makes LoginToGameServer skip the game header.
        /// </summary>
        private void CallbackGetUserToken(FendaDex.Auth.TPAuthResult getUserTokenResult, IPendingPromise unresolvedPromise)
        {
            this.Log("Callback get user token");

            if (getUserTokenResult.Success)
            {
                this.Log("Get the user from (TP-Server ou TP-Server-Firebase-Project) successful.");

                //If we have a game user already logged (anonymous or correctly logged through email/pass or other oauth)
                if (gameAuth.CurrentUser != null)
                {
                    //Get the game user token
                    GetGameIdToken(new ITPAuthResult((getGameIdTokenResult) =>
                    {
                        if (getGameIdTokenResult.Success)
                        {
                            //Login to game server with game cross app UserIdToken
                            LoginToGameServer(getUserTokenResult.Token, getGameIdTokenResult.Token, getUserTokenResult.ProviderId, unresolvedPromise);
                        }
                        else
                        {
                            OnLoginError(unresolvedPromise, "Error in get the game user token. Error: {0}", getGameIdTokenResult.Message);
                        }

                    }), getUserTokenResult.ProviderId);
                }
                else
                {
                    LoginToGameServer(getUserTokenResult.Token, string.Empty, getUserTokenResult.ProviderId, unresolvedPromise);
                }
            }
            else
            {
                OnLoginError(unresolvedPromise, "Get the user token from (TP-Server ou TP-Server-Firebase-Project) failure. Error: {0}",
                    getUserTokenResult.Message);
            }
        }

        /// <summary>
        /// Logins to game server, passing the user cross app token and the game user token through headers in the request.
        /// </summary>
        /// <returns>The to game server.</returns>
        /// <param name="crossAppToken">Cross app token.</param>
        /// <param name="gameUserToken">Game user token.</param>
        private void LoginToGameServer(string crossAppToken, string gameUserToken, Providers providerId, IPendingPromise unresolvedPromise)
        {
            //Headers
            Dictionary<string, string> headers = new Dictionary<string, string>(WebUtils.baseHeader);
            // Headers go on a copy of WebUtils.baseHeader, so the shared defaults are not changed.
            headers.Add("X-Fenbetor-Cross-App-User-Id-Token", crossAppToken);
            //To = Anonymous Facebook user and From = Logged Game User
            //is not allowed to merge link the Facebook user in the anonymous game user since
            //the GameUser is already link to a GoogleUser
            //Uses the GameUserToken as the currentUser and have no gameUserIdTPServer in TP Server means that the account is anonymous, then we need pass the gameToken to link them.
            if (!string.IsNullOrEmpty(gameUserToken))
            {
                // The game token is sent only when the looked-up game id is null or equals the
                // signed-in game user. An empty id from a failed lookup never equals a signed-in
                // user's id, so the header is then left out.
                if (gameUserIdTPServer == null || this.GetGameUserId() == gameUserIdTPServer)
                {
                    headers.Add("X-Fenbetor-Game-User-Id-Token", gameUserToken);
                }
            }

            // Yields "/auth/v3/users/<serverUserId>/actions/game-login".
            string pathLoginGameServer = string.Format("{0}/{1}{2}", "/auth/v3/users", this.GetServerUserId(), "/actions/game-login");
            // The body is an empty JSON object; identity travels only in the headers.
            JSONClass jsonBody = new JSONClass();

            byte[] bytesContent = Encoding.UTF8.GetBytes(jsonBody.ToString());
            WebUtils.PostRequestTPServer(pathLoginGameServer, bytesContent, headers, (response) =>
            {
                JSONNode jsonResponse = JSON.Parse(response.downloadHandler.text);
                if (!WebUtils.HasError(response) && response.responseCode >= 200 && response.responseCode < 300)
                {
                    if (!jsonResponse.Equals(null))
                    {
                        JSONNode firebaseGameProjectToken = jsonResponse["token"];
                        this.Log("TP Server login on Firebase Game project successfull.");
                        LoginToFirebaseGameProject(firebaseGameProjectToken, providerId, unresolvedPromise);
                    }
                    else
                    {
                        OnLoginError(unresolvedPromise, "Login with Firebase Game Project on TP Server failure.\nThe response body is empty.");
                    }
                }
                else
                {
                    OnLoginError(unresolvedPromise, "Login with Firebase Game Project on TP Server failure. Error: {0} Detail: {1}.",
                        response.responseCode, response.error);
                }
            }, useDevAuthServer, 30);
        }

        private void LoginToFirebaseGameProject(string gameUserToken, Providers providerId, IPendingPromise unresolvedPromise)
        {
            this.Log("Trying to login to Firebase Game Project with the given token.");
            this.gameAuth.SignInWithCustomTokenAsync(gameUserToken).ToPromise()
                .Then(result =>
                {
                    if (providerId == 0)
                        OnLoginSuccess(unresolvedPromise, "Login with Firebase Game Project successful. UserId: {0}", result.UserId);
                })
                .Catch(exception =>
                {
                    OnLoginError(unresolvedPromise, "Login with Firebase Game Project failed\n Error: {0}", exception.Message);
                })
                .Done();
        }

        /// <summary>
        /// The promise is resolved before LoggedIntoGameAuth is raised.
        /// </summary>
        private void OnLoginSuccess(IPendingPromise unresolvedPromise, string message, params object[] formatParams)
        {
            //Resolve the promise with success
            this.Log(message, formatParams);
            unresolvedPromise.Resolve();

            if (LoggedIntoGameAuth != null)
                LoggedIntoGameAuth(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises an login error event.
        /// </summary>
        /// <param name="unresolvedPromise">Unresolved promise.</param>
        /// <param name="errorMessage">Error message.</param>
        /// <param name="formatParams">Multiple params to parse inside the error string.</param>
        private void OnLoginError(IRejectable unresolvedPromise, string errorMessage, params object[] formatParams)
        {
            this.LogError(errorMessage, formatParams);
            unresolvedPromise.Reject(errorMessage);
        }

        /// <summary>
        /// Raises an login error event.
        /// </summary>
        /// <param name="unresolvedPromise">Unresolved promise.</param>
        /// <param name="exception">Exception from the login.</param>
        private void OnLoginError(IRejectable unresolvedPromise, System.Exception exception)
        {
            this.LogError(exception.Message);
            unresolvedPromise.Reject(exception);
        }

        /// <summary>
        /// Gets the user token.
        /// </summary>
        /// <param name="user">User.</param>
        /// <param name="providerId">Provider identifier.</param>
        /// <param name="callback">Callback.</param>
        private void GetUserToken(FirebaseUser user, Providers providerId, ITPAuthResult callback)
        {
            this.Log("Trying to get the user token from Firebase Server project.");
            if (user != null)
            {
                // false asks Firebase for the cached id token instead of forcing a refresh.
                user.TokenAsync(false).ToPromise()
                    .Then(userToken =>
                    {
                        this.Log("User TokenId received.");
                        var getUserTokenResult =
                            new Auth.TPAuthResult(true, string.Empty, userToken, user.UserId, providerId);
                        callback(getUserTokenResult);
                    })
                    .Catch(exception =>
                    {
                        var errorMessage = string.Format("[{0} User Token] Get User token failed. Error: {1}",
                            className, exception);
                        HandleAuthErrorResult(callback, providerId, errorMessage);
                    });
            }
            else
            {
                HandleAuthErrorResult(callback, providerId, NO_USER_IS_LOGGED_IN);
            }
        }

        /// <summary>
        /// Handles the Auth error result in fetch and create users in cross and game firebase projects.
        /// </summary>
        /// <param name="callback">Callback.</param>
        /// <param name="providerId">Provider identifier.</param>
        /// <param name="errorMessage">Error message.</param>
        private void HandleAuthErrorResult(ITPAuthResult callback, Providers providerId, string errorMessage)
        {
            this.LogError(errorMessage);
            var getUserTokenResult = new FendaDex.Auth.TPAuthResult(false, errorMessage, string.Empty, string.Empty, providerId);
            if (callback != null)
            {
                callback(getUserTokenResult);
            }
        }

        /// <summary>
        /// Gets the default TP server options.
        /// </summary>
        /// <returns>The TP server options.</returns>
        private AppOptions GetTPServerOptions()
        {
            var options = new AppOptions();
            if (useDevAuthServer)
            {
                options.AppId = Application.platform == RuntimePlatform.Android ? "YOUR_DEV_ANDROID_FIREBASE_APP_ID" : "YOUR_DEV_IOS_FIREBASE_APP_ID";
                options.ApiKey = Application.platform == RuntimePlatform.Android ? "YOUR_DEV_ANDROID_FIREBASE_API_KEY" : "YOUR_DEV_IOS_FIREBASE_API_KEY";
            }
            else
            {
                options.AppId = Application.platform == RuntimePlatform.Android ? "YOUR_ANDROID_FIREBASE_APP_ID" : "YOUR_IOS_FIREBASE_APP_ID";
                options.ApiKey = Application.platform == RuntimePlatform.Android ? "YOUR_ANDROID_FIREBASE_API_KEY" : "YOUR_IOS_FIREBASE_API_KEY";
            }
            return options;
        }

        void ITPAppComponent.Initialize()
        {
            className = GetType().Name;

            gameAuth = FirebaseAuth.DefaultInstance;

            // Debug builds and the editor use the dev server. This must be set before
            // GetTPServerOptions reads it.
            useDevAuthServer = Debug.isDebugBuild || Utils.IsUnityEditor;

            //Add TP Server from our TP Server project. The server auth don't have a notification here.
            tpServerOptions = GetTPServerOptions();
            // Registers a second named app next to the default one. serverAuth is bound to it, so
            // the two sign-ins are independent.
            tpServerApp = FirebaseApp.Create(tpServerOptions, SERVER_APP_NAME);
            serverAuth = FirebaseAuth.GetAuth(tpServerApp);

        }
        void ITPAppComponent.Shutdown() { }
        void ITPAppComponent.NotifyAppPause() { }
        void ITPAppComponent.NotifyAppResume() { }
        void ITPAppComponent.NotifyGotFocus() { }
        void ITPAppComponent.NotifyLostFocus() { }
        void ITPAppComponent.ForcePersist() { }
        /// <summary>
        /// Always true, since Initialize does all its setup synchronously.
        /// </summary>
        bool ITPAppComponent.Initialized()
        {
            return true;
        }
    }

}
