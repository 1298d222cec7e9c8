// Stand-in for the studio's auth server (a game server: plain, in process), reached by UnityWebRequest at the hosts named in data/Resources/TPServerSettings.json: it checks Facebook access tokens with the Facebook stand-in, signs custom tokens for the Firebase Auth stand-in, and keeps each Facebook user's server and game user ids in TPServer/auth-users.json under the servers' state folder.
using System;
using System.IO;
using System.Linq;
using Firebase.Auth;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace TPServer
{
    public static class AuthServer
    {
        const string UsersPath = "/auth/v3/users";
        const string FacebookLoginPath = UsersPath + "/actions/facebook/login";
        const string GameLoginAction = "/actions/game-login";
        const string CrossAppTokenHeader = "X-Fenbetor-Cross-App-User-Id-Token";
        const string GameTokenHeader = "X-Fenbetor-Game-User-Id-Token";
        const string ServerProjectIssuer = "local-firebase-auth/authServer";
        const string GameProjectIssuer = "local-firebase-auth/__FIRAPP_DEFAULT";

        static readonly object gate = new object();

        public static void Register()
        {
            var settingsFile = Path.Combine(Application.dataPath, "Resources", "TPServerSettings.json");
            if (!File.Exists(settingsFile))
            {
                return;
            }
            var settings = JObject.Parse(File.ReadAllText(settingsFile));
            foreach (var key in new[] { "production_host", "development_host" })
            {
                var host = (string)settings[key];
                if (!string.IsNullOrEmpty(host))
                {
                    WebServers.Register(host, Answer);
                }
            }
        }

        static string UsersFile
        {
            get { return Path.Combine(WebServers.StateFolder, "TPServer", "auth-users.json"); }
        }

        static WebResponseData Answer(WebRequestData request)
        {
            lock (gate)
            {
                if (request.method == "GET" && request.path == UsersPath)
                {
                    return FindUsers(request);
                }
                if (request.method == "POST" && request.path == FacebookLoginPath)
                {
                    return FacebookLogin(request);
                }
                if (request.method == "POST" && request.path.StartsWith(UsersPath + "/", StringComparison.Ordinal) && request.path.EndsWith(GameLoginAction, StringComparison.Ordinal))
                {
                    var serverUserId = request.path.Substring(UsersPath.Length + 1, request.path.Length - UsersPath.Length - 1 - GameLoginAction.Length);
                    return GameLogin(request, serverUserId);
                }
                return Error(404, "No such resource: " + request.method + " " + request.path);
            }
        }

        // GET /auth/v3/users?fb_ids=a,b: the game user of each known Facebook user.
        static WebResponseData FindUsers(WebRequestData request)
        {
            string ids;
            request.QueryParameters().TryGetValue("fb_ids", out ids);
            var users = LoadUsers();
            var answer = new JObject();
            foreach (var id in (ids ?? "").Split(',').Where(id => id.Length > 0))
            {
                var user = users[id] as JObject;
                if (user != null)
                {
                    answer[id] = new JObject { { "gameId", user["gameId"] } };
                }
            }
            return WebResponseData.Json(200, answer.ToString());
        }

        // POST /auth/v3/users/actions/facebook/login {"token": facebook access token}: a custom token of the user's server-project account.
        static WebResponseData FacebookLogin(WebRequestData request)
        {
            var facebookToken = (string)ReadBody(request)["token"];
            var facebookUserId = Facebook.Unity.FacebookSession.UserIdOfToken(facebookToken);
            if (facebookUserId == null)
            {
                Debug.Log("[TPServer] facebook login refused: the access token is not valid");
                return Error(401, "Invalid Facebook access token.");
            }
            var users = LoadUsers();
            var user = users[facebookUserId] as JObject;
            if (user == null)
            {
                user = new JObject { { "serverId", "tp-" + facebookUserId }, { "gameId", null } };
                users[facebookUserId] = user;
                SaveUsers(users);
            }
            Debug.Log("[TPServer] facebook login of " + facebookUserId + " as server user " + user["serverId"]);
            return WebResponseData.Json(200, new JObject { { "token", CustomToken((string)user["serverId"]) } }.ToString());
        }

        // POST /auth/v3/users/{serverUserId}/actions/game-login: a custom token of the game user linked to the server user;
        // the first time, the anonymous game user named by its ID token is linked, or else a new game user is made.
        static WebResponseData GameLogin(WebRequestData request, string serverUserId)
        {
            if (Claim(request.Header(CrossAppTokenHeader), ServerProjectIssuer) != serverUserId)
            {
                Debug.Log("[TPServer] game login refused for " + serverUserId + ": no valid cross-app ID token");
                return Error(401, "Invalid cross-app user ID token.");
            }
            var users = LoadUsers();
            var user = users.Properties().Select(p => p.Value as JObject).FirstOrDefault(u => u != null && (string)u["serverId"] == serverUserId);
            if (user == null)
            {
                return Error(404, "Unknown user " + serverUserId + ".");
            }
            var gameUserId = (string)user["gameId"];
            if (string.IsNullOrEmpty(gameUserId))
            {
                gameUserId = Claim(request.Header(GameTokenHeader), GameProjectIssuer) ?? "game-" + Guid.NewGuid().ToString("N").Substring(0, 12);
                user["gameId"] = gameUserId;
                SaveUsers(users);
                Debug.Log("[TPServer] server user " + serverUserId + " linked to game user " + gameUserId);
            }
            Debug.Log("[TPServer] game login of " + serverUserId + " as game user " + gameUserId);
            return WebResponseData.Json(200, new JObject { { "token", CustomToken(gameUserId) } }.ToString());
        }

        static string CustomToken(string uid)
        {
            var header = new JObject { { "alg", "none" }, { "typ", "JWT" } };
            var payload = new JObject { { "iss", "tp-auth-server" }, { "uid", uid }, { "iat", DateTimeOffset.UtcNow.ToUnixTimeSeconds() } };
            return Jwt.Encode(header) + "." + Jwt.Encode(payload) + ".";
        }

        static string Claim(string idToken, string issuer)
        {
            return Jwt.Claim(idToken, "iss") == issuer ? Jwt.Claim(idToken, "user_id") : null;
        }

        static JObject ReadBody(WebRequestData request)
        {
            try
            {
                return JObject.Parse(request.bodyText);
            }
            catch (Exception)
            {
                return new JObject();
            }
        }

        static JObject LoadUsers()
        {
            return File.Exists(UsersFile) ? JObject.Parse(File.ReadAllText(UsersFile)) : new JObject();
        }

        static void SaveUsers(JObject users)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(UsersFile));
            File.WriteAllText(UsersFile, users.ToString());
        }

        static WebResponseData Error(long status, string message)
        {
            return WebResponseData.Json(status, new JObject { { "error", message } }.ToString());
        }
    }
}
