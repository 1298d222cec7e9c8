// Stand-in for UnityEngine.Networking's download and upload handlers (headless: byte buffers; an asset bundle download yields an AssetBundle, kept in the engine's cache under $GAME_DATA_DIR when asked for by version hash).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        byte[] received;

        public bool isDone { get; private set; }

        public byte[] data
        {
            get { return GetData(); }
        }

        public string text
        {
            get { return GetText(); }
        }

        protected virtual byte[] GetData()
        {
            return received;
        }

        protected virtual string GetText()
        {
            var bytes = GetData();
            return bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        }

        internal void Receive(byte[] bytes, UnityWebRequest request)
        {
            received = bytes;
            Received(bytes, request);
            isDone = true;
        }

        internal virtual void Received(byte[] bytes, UnityWebRequest request)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www)
        {
            return www == null || www.downloadHandler == null ? null : www.downloadHandler.text;
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string url;
        Hash128 hash;

        public DownloadHandlerAssetBundle(string url, uint crc)
        {
            this.url = url;
        }

        /// <summary>
        /// The version and crc are ignored, so nothing is cached or checked, while Unity caches by
        /// a nonzero version and checks a nonzero CRC. Only the Hash128 constructor sets up the
        /// cache file.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint version, uint crc) : this(url, crc)
        {
        }

        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) : this(url, crc)
        {
            this.hash = hash;
        }

        internal string CachedFile
        {
            get { return hash.isValid ? System.IO.Path.Combine(Application.persistentDataPath, "UnityCache", BundleName(url), hash.ToString(), "__data") : null; }
        }

        public AssetBundle assetBundle { get; private set; }

        internal override void Received(byte[] bytes, UnityWebRequest request)
        {
            if (request.isNetworkError || request.isHttpError || bytes == null) return;
            assetBundle = AssetBundle.FromBytes(bytes, BundleName(url));
            var cached = CachedFile;
            if (assetBundle != null && cached != null && !System.IO.File.Exists(cached))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(cached));
                System.IO.File.WriteAllBytes(cached, bytes);
            }
        }

        /// <summary>
        /// Only text throws here; data still returns the downloaded bytes, where Unity throws
        /// NotSupportedException for data as well.
        /// </summary>
        protected override string GetText()
        {
            throw new NotSupportedException("Raw text access is not supported for asset bundles");
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            var handler = www == null ? null : www.downloadHandler as DownloadHandlerAssetBundle;
            return handler == null ? null : handler.assetBundle;
        }

        static string BundleName(string url)
        {
            if (string.IsNullOrEmpty(url)) return "";
            var path = url;
            var q = path.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) path = path.Substring(0, q);
            var slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;

        public byte[] data
        {
            get { return payload; }
        }

        public string contentType { get; set; }

        public float progress { get; internal set; }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            payload = data == null || data.Length == 0 ? null : (byte[])data.Clone();
            contentType = "application/octet-stream";
        }
    }
}
