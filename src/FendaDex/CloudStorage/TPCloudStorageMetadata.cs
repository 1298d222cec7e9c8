using System.Collections.Generic;
using UnityEngine;

namespace FendaDex.CloudStorage
{
    /// <summary>
    /// Firebase Metdada info in a record of a FirebaseStorage File.
    /// </summary>
    public class TPCloudStorageMetadata
    {
        /// <summary>
        /// A snapshot of a stored file's metadata. Only CustomMetadata can be replaced after
        /// construction; the other properties are set here alone.
        /// </summary>
        public TPCloudStorageMetadata(string name, string contentType, string downloadUrl, long sizeBytes, Dictionary<string, string> customMetadata = null)
        {
            Name = name;
            ContentType = contentType;
            DownloadUrl = downloadUrl;
            SizeBytes = sizeBytes;
            // The dictionary is copied, so later edits to the caller's dictionary do not show
            // here. A null argument leaves CustomMetadata null.
            if (customMetadata != null)
                this.CustomMetadata = new Dictionary<string, string>(customMetadata);
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the type of the content.
        /// </summary>
        /// <value>The type of the content.</value>
        public string ContentType { get; private set; }

        /// <summary>
        /// Gets the download URL.
        /// </summary>
        /// <value>The download URL.</value>
        public string DownloadUrl { get; private set; }

        /// <summary>
        /// Gets the size bytes.
        /// </summary>
        /// <value>The size bytes.</value>
        public long SizeBytes { get; private set; }

        /// <summary>
        /// Gets or sets the custom metadata.
        /// </summary>
        /// <value>The custom metadata.</value>
        public Dictionary<string, string> CustomMetadata { get; set; }

        public override string ToString()
        {
            // Dictionary.ToString() prints the type name, not the entries.
            return $"[TPCloudStorageMetadata: name={Name}, contentType={ContentType}, downloadUrl={DownloadUrl}, sizeBytes={SizeBytes}, customMetadata={CustomMetadata?.ToString()}]";
        }
    }
}
