// Stand-in for Facebook.Unity's FB (sign-in: plain, a local test user): Init and login succeed at once with the test user (kept in $GAME_DATA_DIR/Facebook), Graph "me" answers that user, "me/friends" and "me/apprequests" answer its local friends and pending requests (FacebookGraphData), DELETE of a pending request removes it; a request dialog to local friends is sent at once, a dialog without recipients and the invite dialog come back cancelled; every call is logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        static long sentRequests;

        static FB()
        {
            Engine.OnReset += () => sentRequests = 0;
        }

        public static bool IsInitialized
        {
            get { return FacebookSession.Initialized; }
        }

        /// <summary>
        /// The stub's tokens expire at DateTime.MaxValue, so this stays true until LogOut. Real
        /// Facebook access tokens reach their expiration time and then make this false.
        /// </summary>
        public static bool IsLoggedIn
        {
            get
            {
                var token = AccessToken.CurrentAccessToken;
                return token != null && token.ExpirationTime > DateTime.UtcNow;
            }
        }

        /// <summary>
        /// onHideUnity and authResponse are ignored here. In the Facebook SDK, onHideUnity is
        /// called when the game is hidden or shown on web.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Debug.Log("[Facebook] Init");
            FacebookSession.Initialize();
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            RequireInit();
            // This only logs. The Facebook SDK sends an app activation event to Facebook.
            Debug.Log("[Facebook] ActivateApp");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            RequireInit();
            var granted = permissions == null ? new List<string> { "public_profile" } : permissions.ToList();
            Debug.Log("[Facebook] LogInWithReadPermissions(" + string.Join(", ", granted) + ")");
            var token = FacebookSession.LogIn(granted);
            var raw = new JObject
            {
                { "access_token", token.TokenString },
                { "user_id", token.UserId },
                { "granted_permissions", new JArray(granted) },
                { "declined_permissions", new JArray() }
            };
            var result = new FacebookResult(raw.ToString(), null, false) { AccessToken = token };
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void LogOut()
        {
            RequireInit();
            Debug.Log("[Facebook] LogOut");
            FacebookSession.LogOut();
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            RequireInit();
            // formData is only written to the log and is never handed to Graph. The Facebook SDK
            // sends it with the Graph request.
            Debug.Log("[Facebook] API " + method + " " + query + (formData != null ? " " + string.Join("&", formData.Select(p => p.Key + "=" + p.Value)) : ""));
            var result = Graph(query, method);
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Request(message, actionType.ToString(), objectId, to, data, title, callback);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // filters, excludeIds and maxRecipients are dropped and no recipients are passed on,
            // so this overload always comes back cancelled. In the SDK these arguments shape the
            // friend selector that the dialog shows.
            Request(message, actionType.ToString(), objectId, null, data, title, callback);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Request(message, null, null, to, data, title, callback);
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                RequireInit();
                Debug.Log("[Facebook] AppInvite " + appLinkUrl + " " + previewImageUrl + ": the dialog is cancelled");
                var result = new FacebookResult("{\"cancelled\":true}", null, true);
                if (callback != null)
                {
                    callback(result);
                }
            }
        }

        static void Request(string message, string actionType, string objectId, IEnumerable<string> to, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            RequireInit();
            var recipients = to == null ? new List<string>() : to.ToList();
            var log = "[Facebook] AppRequest '" + title + "' '" + message + "' action=" + actionType + " object=" + objectId
                + " to=" + string.Join(",", recipients) + " data=" + data;
            FacebookResult result;
            if (recipients.Count == 0)
            {
                Debug.Log(log + ": the dialog is cancelled");
                result = new FacebookResult("{\"cancelled\":true}", null, true);
            }
            else if (AccessToken.CurrentAccessToken == null)
            {
                Debug.Log(log + ": not logged in");
                result = Failure("An active access token must be used to send requests.");
            }
            else if (recipients.Any(id => FacebookGraphData.Friend(id) == null))
            {
                Debug.Log(log + ": a recipient is not a friend");
                result = Failure("(#100) Invalid recipient: every recipient must be a friend of the user.");
            }
            else
            {
                var requestId = (++sentRequests + 3000000000000000L).ToString();
                Debug.Log(log + ": sent as request " + requestId);
                var raw = new JObject { { "request", requestId }, { "to", new JArray(recipients) } };
                result = new FacebookResult(raw.ToString(), null, false) { RequestID = requestId, To = recipients };
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        static FacebookResult Graph(string query, HttpMethod method)
        {
            var path = (query ?? "").Split('?')[0].Trim('/');
            var fields = "";
            int q = (query ?? "").IndexOf('?');
            if (q >= 0)
            {
                foreach (var part in query.Substring(q + 1).Split('&'))
                {
                    if (part.StartsWith("fields=", StringComparison.Ordinal))
                    {
                        fields = Uri.UnescapeDataString(part.Substring(7));
                    }
                }
            }
            var segments = path.Split('/');
            var token = AccessToken.CurrentAccessToken;
            if (token == null)
            {
                return Failure("An active access token must be used to query information about the current user.");
            }
            if (method == HttpMethod.DELETE)
            {
                if (segments.Length == 1 && FacebookGraphData.DeleteRequest(segments[0]))
                {
                    return new FacebookResult("{\"success\":true}", null, false);
                }
                return Failure("Unsupported delete request.");
            }
            bool self = segments[0] == "me" || segments[0] == token.UserId;
            if (self && segments.Length == 1)
            {
                return new FacebookResult(User(FacebookSession.TestUserId, FacebookSession.TestUserName, "", fields).ToString(), null, false);
            }
            if (self && segments.Length == 2)
            {
                var items = new JArray();
                switch (segments[1])
                {
                    case "friends":
                        foreach (var friend in FacebookGraphData.Friends())
                        {
                            items.Add(User((string)friend["id"], (string)friend["name"], (string)friend["picture"], fields));
                        }
                        break;
                    case "apprequests":
                        foreach (var request in FacebookGraphData.PendingRequests())
                        {
                            var from = FacebookGraphData.Friend((string)request["from"]);
                            items.Add(new JObject
                            {
                                { "id", request["id"] },
                                { "from", new JObject { { "id", request["from"] }, { "name", from == null ? "" : from["name"] } } },
                                { "to", new JObject { { "id", FacebookSession.TestUserId }, { "name", FacebookSession.TestUserName } } },
                                { "action_type", request["action_type"] },
                                { "object", new JObject { { "id", request["object"] } } },
                                { "data", request["data"] },
                                { "message", request["message"] }
                            });
                        }
                        break;
                    case "permissions":
                        foreach (var permission in token.Permissions)
                        {
                            items.Add(new JObject { { "permission", permission }, { "status", "granted" } });
                        }
                        break;
                }
                var list = new JObject { { "data", items }, { "summary", new JObject { { "total_count", items.Count } } } };
                return new FacebookResult(list.ToString(), null, false);
            }
            var known = segments.Length == 1 ? FacebookGraphData.Friend(segments[0]) : null;
            if (known != null && method == HttpMethod.GET)
            {
                return new FacebookResult(User((string)known["id"], (string)known["name"], (string)known["picture"], fields).ToString(), null, false);
            }
            return Failure("Unsupported " + method.ToString().ToLowerInvariant() + " request.");
        }

        static JObject User(string id, string name, string pictureUrl, string fields)
        {
            var user = new JObject { { "id", id }, { "name", name } };
            if (fields.Contains("picture"))
            {
                user["picture"] = new JObject { { "data", new JObject { { "is_silhouette", string.IsNullOrEmpty(pictureUrl) }, { "url", pictureUrl ?? "" } } } };
            }
            return user;
        }

        static FacebookResult Failure(string message)
        {
            var raw = new JObject { { "error", new JObject { { "message", message }, { "type", "GraphMethodException" }, { "code", 100 } } } };
            return new FacebookResult(raw.ToString(), message, false);
        }

        static void RequireInit()
        {
            if (!FacebookSession.Initialized)
            {
                throw new InvalidOperationException("Facebook object is not yet loaded.  Did you call FB.Init()?");
            }
        }
    }

    // The session of the local test user, kept per $GAME_DATA_DIR (a fresh folder is a fresh install; Engine.Reset is a new launch).
    internal static class FacebookSession
    {
        internal const string TestUserId = "1000000000000001";
        internal const string TestUserName = "Local Test User";
        const string TestUserToken = "local-test-user-access-token";

        static string dataPath;
        static bool initialized;
        static AccessToken token;

        static FacebookSession()
        {
            Engine.OnReset += () => dataPath = null;
        }

        internal static bool Initialized
        {
            get
            {
                Sync();
                return initialized;
            }
        }

        internal static AccessToken Token
        {
            get
            {
                Sync();
                return token;
            }
        }

        static string TokenFile
        {
            get { return Path.Combine(Application.persistentDataPath, "Facebook", "access_token.json"); }
        }

        static void Sync()
        {
            var path = Application.persistentDataPath;
            if (path == dataPath)
            {
                return;
            }
            dataPath = path;
            initialized = false;
            token = null;
        }

        internal static void Initialize()
        {
            Sync();
            initialized = true;
            token = null;
            if (File.Exists(TokenFile))
            {
                var saved = JObject.Parse(File.ReadAllText(TokenFile));
                token = new AccessToken((string)saved["token"], (string)saved["user_id"], DateTime.MaxValue,
                    saved["permissions"].Select(p => (string)p).ToList(), null);
            }
        }

        // What Facebook's server says of an access token: the user it was given to, or null.
        internal static string UserIdOfToken(string accessToken)
        {
            return accessToken == TestUserToken ? TestUserId : null;
        }

        internal static AccessToken LogIn(List<string> permissions)
        {
            Sync();
            token = new AccessToken(TestUserToken, TestUserId, DateTime.MaxValue, permissions, null);
            Directory.CreateDirectory(Path.GetDirectoryName(TokenFile));
            File.WriteAllText(TokenFile, new JObject { { "token", TestUserToken }, { "user_id", TestUserId }, { "permissions", new JArray(permissions) } }.ToString());
            return token;
        }

        internal static void LogOut()
        {
            Sync();
            token = null;
            if (File.Exists(TokenFile))
            {
                File.Delete(TokenFile);
            }
        }
    }
}
