// Stand-in for the network under UnityEngine.Networking (headless: requests reach in-process stand-in servers registered by host name, nothing else).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Unlike Unity, which sends requests over the network, this stub answers only hosts registered
    /// here. A missing or unregistered host gives the resolve error. A handler that throws gives a
    /// 500 response carrying the exception message. A null response gives the connect error.
    /// </summary>
    public sealed class WebRequestData
    {
        public string method;
        public string url;
        public string host;
        public string path;
        public string query;
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] body = new byte[0];
        public int timeout;

        public string bodyText
        {
            get { return body == null ? "" : Encoding.UTF8.GetString(body); }
        }

        public string Header(string name)
        {
            string value;
            return name != null && headers.TryGetValue(name, out value) ? value : null;
        }

        public Dictionary<string, string> QueryParameters()
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(query)) return result;
            foreach (var pair in query.TrimStart('?').Split('&'))
            {
                if (pair.Length == 0) continue;
                var eq = pair.IndexOf('=');
                var key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                var value = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                result[key] = value;
            }
            return result;
        }
    }

    public sealed class WebResponseData
    {
        public long status = 200;
        public byte[] body = new byte[0];
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WebResponseData()
        {
        }

        public WebResponseData(long status, string text)
        {
            this.status = status;
            body = Encoding.UTF8.GetBytes(text ?? "");
        }

        public WebResponseData(long status, byte[] body)
        {
            this.status = status;
            this.body = body ?? new byte[0];
        }

        public static WebResponseData Json(long status, string json)
        {
            var response = new WebResponseData(status, json);
            response.headers["Content-Type"] = "application/json";
            return response;
        }
    }

    public static class WebServers
    {
        public const string CannotResolve = "Cannot resolve destination host";
        public const string CannotConnect = "Cannot connect to destination host";

        static readonly Dictionary<string, Func<WebRequestData, WebResponseData>> servers = new Dictionary<string, Func<WebRequestData, WebResponseData>>(StringComparer.OrdinalIgnoreCase);

        static WebServers()
        {
            TPServer.AuthServer.Register();
            FendaDex.Server.DLCServer.Register();
        }

        // Where the stand-in servers keep what they store: $GAME_SERVER_DIR, shared by the installs that name it, else the install's own $GAME_DATA_DIR.
        public static string StateFolder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("GAME_SERVER_DIR");
                if (string.IsNullOrEmpty(dir)) return Application.persistentDataPath;
                System.IO.Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void Register(string host, Func<WebRequestData, WebResponseData> handler)
        {
            if (string.IsNullOrEmpty(host)) throw new ArgumentException("host");
            if (handler == null) throw new ArgumentNullException("handler");
            Func<WebRequestData, WebResponseData> other;
            if (servers.TryGetValue(host, out other))
            {
                // Another service on the same host answers the paths this one does not know.
                var own = handler;
                handler = request =>
                {
                    var response = own(request);
                    return response != null && (response.status == 404 || response.status == 405) ? other(request) : response;
                };
            }
            servers[host] = handler;
        }

        public static void Unregister(string host)
        {
            if (host != null) servers.Remove(host);
        }

        public static bool IsRegistered(string host)
        {
            return host != null && servers.ContainsKey(host);
        }

        internal static WebResponseData Answer(WebRequestData request, out string error)
        {
            error = null;
            Func<WebRequestData, WebResponseData> handler;
            if (string.IsNullOrEmpty(request.host) || !servers.TryGetValue(request.host, out handler))
            {
                error = CannotResolve;
                return null;
            }
            WebResponseData response;
            try
            {
                response = handler(request);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return new WebResponseData(500, e.Message);
            }
            if (response == null) error = CannotConnect;
            return response;
        }

        internal static WebRequestData Describe(string method, string url, Dictionary<string, string> headers, byte[] body, int timeout)
        {
            var data = new WebRequestData { method = method, url = url, body = body ?? new byte[0], timeout = timeout };
            if (headers != null)
            {
                foreach (var pair in headers) data.headers[pair.Key] = pair.Value;
            }
            Uri uri;
            if (url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
            {
                data.host = uri.Host;
                data.path = uri.AbsolutePath;
                data.query = uri.Query;
            }
            return data;
        }

        /// <summary>
        /// A jar:file URL containing !/assets/ is mapped to a path under streamingAssetsPath. On
        /// Android, Unity instead reads such a URL from inside the archive.
        /// </summary>
        internal static string LocalFile(string url)
        {
            if (url == null) return null;
            if (url.StartsWith("jar:file://"))
            {
                var bang = url.IndexOf("!/assets/", StringComparison.Ordinal);
                if (bang >= 0) return System.IO.Path.Combine(Application.streamingAssetsPath, url.Substring(bang + "!/assets/".Length));
                return url.Substring("jar:file://".Length);
            }
            if (url.StartsWith("file://")) return Uri.UnescapeDataString(url.Substring("file://".Length));
            return null;
        }

        internal static string Reason(long status)
        {
            switch (status)
            {
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 408: return "Request Timeout";
                case 409: return "Conflict";
                case 429: return "Too Many Requests";
                case 500: return "Internal Server Error";
                case 502: return "Bad Gateway";
                case 503: return "Service Unavailable";
                case 504: return "Gateway Timeout";
                default: return "Unknown Error";
            }
        }
    }
}
