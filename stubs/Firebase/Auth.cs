// Stand-in for Firebase.Auth (sign-in: plain, a local test user): anonymous sign-in gives a new uid "local-test-user-<8 hex digits>" (kept until sign-out, as a new installation's anonymous user); a custom token signs in the uid in its "uid" claim (or the token text itself when it is not a JWT); ID tokens are unsigned JWTs whose "sub"/"user_id" is the uid. The signed-in user is kept per app in $GAME_DATA_DIR/Firebase; tasks come back already completed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Auth
{
    public sealed class FirebaseUser
    {
        internal FirebaseUser(string userId, bool isAnonymous, string appName)
        {
            UserId = userId;
            IsAnonymous = isAnonymous;
            AppName = appName;
        }

        public string UserId { get; private set; }

        public bool IsAnonymous { get; private set; }

        internal string AppName { get; private set; }

        /// <summary>
        /// Builds the token locally as an unsigned JWT with an empty signature and ignores
        /// forceRefresh, whereas Firebase returns an ID token signed by its servers.
        /// </summary>
        public Task<string> TokenAsync(bool forceRefresh)
        {
            var header = new JObject { { "alg", "none" }, { "typ", "JWT" } };
            var payload = new JObject
            {
                { "iss", "local-firebase-auth/" + AppName },
                { "sub", UserId },
                { "user_id", UserId },
                { "firebase", new JObject { { "sign_in_provider", IsAnonymous ? "anonymous" : "custom" } } }
            };
            return Task.FromResult(Jwt.Encode(header) + "." + Jwt.Encode(payload) + ".");
        }
    }

    public sealed class FirebaseAuth
    {
        const string LocalTestUserId = "local-test-user";
        const int InvalidCustomToken = 2;

        static readonly Dictionary<string, FirebaseAuth> auths = new Dictionary<string, FirebaseAuth>();

        readonly FirebaseApp app;
        string loadedFrom;
        FirebaseUser user;

        static FirebaseAuth()
        {
            Engine.OnReset += () =>
            {
                lock (auths)
                {
                    foreach (var auth in auths.Values)
                    {
                        auth.loadedFrom = null;
                    }
                }
            };
        }

        FirebaseAuth(FirebaseApp app)
        {
            this.app = app;
        }

        public static FirebaseAuth DefaultInstance
        {
            get { return GetAuth(FirebaseApp.DefaultInstance); }
        }

        public static FirebaseAuth GetAuth(FirebaseApp app)
        {
            lock (auths)
            {
                FirebaseAuth auth;
                if (!auths.TryGetValue(app.Name, out auth))
                {
                    auth = new FirebaseAuth(app);
                    auths[app.Name] = auth;
                }
                return auth;
            }
        }

        public FirebaseApp App
        {
            get { return app; }
        }

        public FirebaseUser CurrentUser
        {
            get
            {
                lock (auths)
                {
                    Load();
                    return user;
                }
            }
        }

        public void SignOut()
        {
            lock (auths)
            {
                Load();
                Debug.Log("[Firebase Auth] " + app.Name + ": sign out" + (user != null ? " " + user.UserId : ""));
                user = null;
                Save();
            }
        }

        public Task<FirebaseUser> SignInAnonymouslyAsync()
        {
            lock (auths)
            {
                Load();
                if (user == null || !user.IsAnonymous)
                {
                    user = new FirebaseUser(LocalTestUserId + "-" + Guid.NewGuid().ToString("N").Substring(0, 8), true, app.Name);
                    Save();
                }
                Debug.Log("[Firebase Auth] " + app.Name + ": signed in anonymously as " + user.UserId);
                return Task.FromResult(user);
            }
        }

        public Task<FirebaseUser> SignInWithCustomTokenAsync(string token)
        {
            lock (auths)
            {
                Load();
                // Nothing about the token is verified here, not its signature and not its expiry,
                // whereas Firebase sends the custom token to its servers to be checked.
                var uid = Jwt.Claim(token, "uid") ?? token;
                if (string.IsNullOrEmpty(uid))
                {
                    Debug.Log("[Firebase Auth] " + app.Name + ": custom token refused (empty)");
                    return Task.FromException<FirebaseUser>(new FirebaseException(InvalidCustomToken, "The custom token format is incorrect. Please check the documentation."));
                }
                user = new FirebaseUser(uid, false, app.Name);
                Save();
                Debug.Log("[Firebase Auth] " + app.Name + ": signed in with a custom token as " + uid);
                return Task.FromResult(user);
            }
        }

        string StatePath()
        {
            var safe = new StringBuilder();
            foreach (var c in app.Name)
            {
                safe.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_');
            }
            return Path.Combine(Application.persistentDataPath, "Firebase", "auth-" + safe + ".json");
        }

        void Load()
        {
            var path = StatePath();
            if (path == loadedFrom)
            {
                return;
            }
            loadedFrom = path;
            user = null;
            if (!File.Exists(path))
            {
                return;
            }
            var state = JObject.Parse(File.ReadAllText(path));
            var uid = (string)state["uid"];
            if (!string.IsNullOrEmpty(uid))
            {
                user = new FirebaseUser(uid, (bool?)state["anonymous"] ?? false, app.Name);
            }
        }

        void Save()
        {
            var path = StatePath();
            if (user == null)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, new JObject { { "uid", user.UserId }, { "anonymous", user.IsAnonymous } }.ToString());
        }
    }

    internal static class Jwt
    {
        internal static string Encode(JObject part)
        {
            var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(part.ToString(Newtonsoft.Json.Formatting.None)));
            return text.TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        internal static string Claim(string token, string name)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            var parts = token.Split('.');
            if (parts.Length != 3)
            {
                return null;
            }
            try
            {
                var text = parts[1].Replace('-', '+').Replace('_', '/');
                text = text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=');
                var payload = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                return (string)payload[name];
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
