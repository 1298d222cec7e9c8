// Stand-in for Firebase.Storage (server: a bucket kept in FirebaseStorage/default-bucket under the servers' state folder, $GAME_SERVER_DIR or else $GAME_DATA_DIR, objects under objects/, their metadata under metadata/); tasks come back already completed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Storage
{
    /// <summary>
    /// PutBytesAsync writes an object's bytes and its JSON metadata record, then answers with that
    /// record read back. GetBytesAsync fails with a StorageException when the object is missing or
    /// larger than the limit.
    /// </summary>
    public sealed class FirebaseStorage
    {
        const string BucketName = "default-bucket";
        static FirebaseStorage defaultInstance;

        FirebaseStorage()
        {
        }

        public static FirebaseStorage DefaultInstance
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new FirebaseStorage();
                }
                return defaultInstance;
            }
        }

        public StorageReference RootReference
        {
            get { return new StorageReference(""); }
        }

        internal static string BucketFolder
        {
            get { return Path.Combine(UnityEngine.Networking.WebServers.StateFolder, "FirebaseStorage", BucketName); }
        }

        internal static string Bucket
        {
            // The bucket name is always default-bucket here, while Firebase reports the storage
            // bucket configured for the app.
            get { return BucketName; }
        }
    }

    public sealed class StorageReference
    {
        readonly string path;

        internal StorageReference(string path)
        {
            this.path = path;
        }

        public string Path
        {
            get { return "/" + path; }
        }

        public string Name
        {
            get
            {
                int slash = path.LastIndexOf('/');
                return slash < 0 ? path : path.Substring(slash + 1);
            }
        }

        public StorageReference Child(string pathString)
        {
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Concat((pathString ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                .ToList();
            if (segments.Any(s => s == "." || s == ".."))
            {
                throw new ArgumentException("Invalid storage path: " + pathString);
            }
            return new StorageReference(string.Join("/", segments));
        }

        /// <summary>
        /// The Firebase SDK also takes a progress listener, a cancellation token and a resumable
        /// session address here, and this stub has none of them.
        /// </summary>
        public Task<StorageMetadata> PutBytesAsync(byte[] bytes, MetadataChange customMetadata = null)
        {
            var dataFile = DataFile();
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(dataFile));
            File.WriteAllBytes(dataFile, bytes);
            var meta = new JObject
            {
                { "contentType", customMetadata != null && customMetadata.ContentType != null ? customMetadata.ContentType : "application/octet-stream" },
                { "cacheControl", customMetadata != null ? customMetadata.CacheControl : null },
                { "contentEncoding", customMetadata != null ? customMetadata.ContentEncoding : null },
                { "contentLanguage", customMetadata != null ? customMetadata.ContentLanguage : null },
                { "size", bytes.LongLength }
            };
            var custom = new JObject();
            if (customMetadata != null && customMetadata.CustomMetadata != null)
            {
                foreach (var pair in customMetadata.CustomMetadata)
                {
                    custom[pair.Key] = pair.Value;
                }
            }
            meta["customMetadata"] = custom;
            var metaFile = MetadataFile();
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(metaFile));
            File.WriteAllText(metaFile, meta.ToString());
            Debug.Log("[Firebase Storage] put " + Path + " (" + bytes.Length + " bytes)");
            return Task.FromResult(ReadMetadata());
        }

        /// <summary>
        /// Only the size-limited overload exists here, while the SDK also has overloads with a
        /// progress listener and a cancellation token.
        /// </summary>
        public Task<byte[]> GetBytesAsync(long maxDownloadSizeBytes)
        {
            var dataFile = DataFile();
            if (!File.Exists(dataFile))
            {
                Debug.Log("[Firebase Storage] get " + Path + ": object not found");
                return Task.FromException<byte[]>(new StorageException(StorageException.ErrorObjectNotFound, 404, "Object does not exist at location."));
            }
            var bytes = File.ReadAllBytes(dataFile);
            if (bytes.LongLength > maxDownloadSizeBytes)
            {
                Debug.Log("[Firebase Storage] get " + Path + ": larger than " + maxDownloadSizeBytes + " bytes");
                return Task.FromException<byte[]>(new StorageException(StorageException.ErrorUnknown, 0, "The maximum allowed size was exceeded for this download."));
            }
            Debug.Log("[Firebase Storage] get " + Path + " (" + bytes.Length + " bytes)");
            return Task.FromResult(bytes);
        }

        string DataFile()
        {
            return System.IO.Path.Combine(FirebaseStorage.BucketFolder, "objects", path.Replace('/', System.IO.Path.DirectorySeparatorChar));
        }

        string MetadataFile()
        {
            return System.IO.Path.Combine(FirebaseStorage.BucketFolder, "metadata", path.Replace('/', System.IO.Path.DirectorySeparatorChar) + ".json");
        }

        StorageMetadata ReadMetadata()
        {
            var meta = JObject.Parse(File.ReadAllText(MetadataFile()));
            var custom = new Dictionary<string, string>();
            var customObject = meta["customMetadata"] as JObject;
            if (customObject != null)
            {
                foreach (var pair in customObject)
                {
                    custom[pair.Key] = (string)pair.Value;
                }
            }
            // DownloadUrl is built from the local object's file path, while Firebase gives a web
            // download address.
            return new StorageMetadata
            {
                Name = Name,
                Path = path,
                Bucket = FirebaseStorage.Bucket,
                ContentType = (string)meta["contentType"],
                CacheControl = (string)meta["cacheControl"],
                ContentEncoding = (string)meta["contentEncoding"],
                ContentLanguage = (string)meta["contentLanguage"],
                SizeBytes = (long)meta["size"],
                DownloadUrl = new Uri(DataFile()),
                Custom = custom
            };
        }
    }

    public sealed class MetadataChange
    {
        public string ContentType { get; set; }
        public string CacheControl { get; set; }
        public string ContentEncoding { get; set; }
        public string ContentLanguage { get; set; }
        public IDictionary<string, string> CustomMetadata { get; set; }
    }

    public sealed class StorageMetadata
    {
        internal StorageMetadata()
        {
        }

        public string Name { get; internal set; }
        public string Path { get; internal set; }
        public string Bucket { get; internal set; }
        public string ContentType { get; internal set; }
        public string CacheControl { get; internal set; }
        public string ContentEncoding { get; internal set; }
        public string ContentLanguage { get; internal set; }
        public long SizeBytes { get; internal set; }
        public Uri DownloadUrl { get; internal set; }

        internal Dictionary<string, string> Custom { get; set; }

        public IEnumerable<string> CustomMetadataKeys
        {
            get { return Custom.Keys.ToList(); }
        }

        public string GetCustomMetadata(string key)
        {
            string value;
            return Custom.TryGetValue(key, out value) ? value : null;
        }
    }

    public sealed class StorageException : Exception
    {
        public const int ErrorUnknown = -13000;
        public const int ErrorObjectNotFound = -13010;
        public const int ErrorCanceled = -13040;

        internal StorageException(int errorCode, int httpResultCode, string message) : base(message)
        {
            ErrorCode = errorCode;
            HttpResultCode = httpResultCode;
        }

        public int ErrorCode { get; private set; }

        public int HttpResultCode { get; private set; }
    }
}
