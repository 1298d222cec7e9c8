// Stand-in for UnityEngine.Networking.UnityWebRequest and its async operation (headless: answered by WebServers in process on the next frame; file:// reads a local file; an asset bundle cached under its version hash is read from the cache).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        static readonly List<UnityWebRequest> inFlight = new List<UnityWebRequest>();

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        UnityWebRequestAsyncOperation operation;
        bool sent;
        bool disposed;

        static UnityWebRequest()
        {
            Engine.BeforeFrame += Deliver;
            Engine.OnReset += () => inFlight.Clear();
        }

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(Uri uri) : this(uri == null ? null : uri.AbsoluteUri)
        {
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public Uri uri
        {
            get { return url == null ? null : new Uri(url); }
            set { url = value == null ? null : value.AbsoluteUri; }
        }

        public string method { get; set; }

        public int timeout { get; set; }

        /// <summary>
        /// redirectLimit, chunkedTransfer and useHttpContinue are stored but never passed to
        /// WebServers, so they change nothing here, unlike Unity, which applies them to the
        /// transfer.
        /// </summary>
        public int redirectLimit { get; set; } = 32;

        public bool chunkedTransfer { get; set; }

        public bool useHttpContinue { get; set; } = true;

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public bool isDone { get; private set; }

        public bool isModifiable { get { return !sent; } }

        public bool isNetworkError { get; private set; }

        public bool isHttpError { get { return !isNetworkError && responseCode >= 400; } }

        public string error { get; private set; }

        public long responseCode { get; private set; }

        /// <summary>
        /// This gives only -1 before sending, 0 while queued and 1 once done. Unity also reports
        /// partial progress during a transfer.
        /// </summary>
        public float downloadProgress { get { return isDone ? 1f : sent ? 0f : -1f; } }

        public float uploadProgress { get { return isDone ? 1f : sent ? 0f : -1f; } }

        public ulong downloadedBytes { get; private set; }

        public ulong uploadedBytes { get; private set; }

        #region Factories
        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbHEAD);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        public static UnityWebRequest Post(string uri, string postData)
        {
            var upload = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(FormEncode(postData)));
            upload.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var parts = new List<string>();
            if (formFields != null)
            {
                foreach (var pair in formFields) parts.Add(FormEncode(pair.Key) + "=" + FormEncode(pair.Value));
            }
            var upload = new UploadHandlerRaw(parts.Count == 0 ? null : Encoding.UTF8.GetBytes(string.Join("&", parts)));
            upload.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return GetAssetBundle(uri, 0u);
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        }

        /// <summary>
        /// The version is ignored, so no versioned cache is read or written, unlike Unity, which
        /// caches the bundle under that version.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return GetAssetBundle(uri, crc);
        }

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, hash, crc), null);
        }

        static string FormEncode(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            return Uri.EscapeDataString(text).Replace("%20", "+");
        }
        #endregion

        #region Headers
        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            string value;
            return name != null && requestHeaders.TryGetValue(name, out value) ? value : null;
        }

        public string GetResponseHeader(string name)
        {
            string value;
            return name != null && responseHeaders != null && responseHeaders.TryGetValue(name, out value) ? value : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return responseHeaders == null ? null : new Dictionary<string, string>(responseHeaders);
        }
        #endregion

        #region Sending
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            if (disposed) throw new ObjectDisposedException("UnityWebRequest");
            sent = true;
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            inFlight.Add(this);
            return operation;
        }

        public AsyncOperation Send()
        {
            return SendWebRequest();
        }

        public void Abort()
        {
            if (!sent || isDone) return;
            inFlight.Remove(this);
            Fail("Request aborted");
        }

        /// <summary>
        /// A request still waiting for delivery is only dropped from the queue, so its operation is
        /// never marked done. In Unity, disposing aborts a request that is in progress.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            inFlight.Remove(this);
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }

        static void Deliver()
        {
            var due = inFlight.ToArray();
            inFlight.Clear();
            foreach (var request in due)
            {
                if (request.disposed || request.isDone) continue;
                request.Perform();
            }
        }

        void Perform()
        {
            var bundle = downloadHandler as DownloadHandlerAssetBundle;
            var cached = bundle == null ? null : bundle.CachedFile;
            if (cached != null && File.Exists(cached))
            {
                Succeed(200, File.ReadAllBytes(cached), new Dictionary<string, string>());
                return;
            }
            var local = WebServers.LocalFile(url);
            if (local != null)
            {
                if (!File.Exists(local))
                {
                    Fail(WebServers.CannotConnect);
                    return;
                }
                Succeed(200, File.ReadAllBytes(local), new Dictionary<string, string>());
                return;
            }
            var headers = new Dictionary<string, string>(requestHeaders, StringComparer.OrdinalIgnoreCase);
            byte[] body = uploadHandler == null ? null : uploadHandler.data;
            if (uploadHandler != null && !string.IsNullOrEmpty(uploadHandler.contentType) && !headers.ContainsKey("Content-Type")) headers["Content-Type"] = uploadHandler.contentType;
            var data = WebServers.Describe(method, url, headers, body, timeout);
            uploadedBytes = (ulong)data.body.Length;
            string failure;
            var response = WebServers.Answer(data, out failure);
            if (response == null)
            {
                Fail(failure);
                return;
            }
            Succeed(response.status, response.body ?? new byte[0], response.headers);
        }

        void Succeed(long status, byte[] body, Dictionary<string, string> headers)
        {
            responseCode = status;
            responseHeaders = new Dictionary<string, string>(headers ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            if (status >= 400) error = "HTTP/1.1 " + status + " " + WebServers.Reason(status);
            if (method == kHttpVerbHEAD) body = new byte[0];
            downloadedBytes = (ulong)body.Length;
            if (downloadHandler != null) downloadHandler.Receive(body, this);
            Complete();
        }

        void Fail(string message)
        {
            isNetworkError = true;
            error = message;
            responseCode = 0;
            if (downloadHandler != null) downloadHandler.Receive(new byte[0], this);
            Complete();
        }

        void Complete()
        {
            isDone = true;
            if (operation != null)
            {
                operation.progress = 1f;
                operation.isDone = true;
            }
        }
        #endregion
    }
}
