using Firebase.Storage;
using System.Collections.Generic;

namespace FendaDex.CloudStorage
{
    /// <summary>
    /// The metadata to send with an upload. Every constructor argument defaults to null.
    /// </summary>
    public class TPCloudStorageMetadataChange
    {
		public TPCloudStorageMetadataChange(string contentType = null, string cacheControl = null, string contentEncoding = null, string contentLanguage = null, Dictionary<string, string> customMetadata = null)
		{
			ContentType = contentType;
			CacheControl = cacheControl;
			ContentEncoding = contentEncoding;
			ContentLanguage = contentLanguage;
			// Unlike TPCloudStorageMetadata, the dictionary is stored by reference and not copied,
			// so the caller's later edits remain visible here until the upload.
			CustomMetadata = customMetadata;
		}

        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the cache control.
        /// </summary>
        public string CacheControl { get; set; }

        /// <summary>
        /// Gets or sets the content encoding.
        /// </summary>
        public string ContentEncoding { get; set; }

        /// <summary>
        /// Gets or sets the content language.
        /// </summary>
        public string ContentLanguage { get; set; }

        /// <summary>
        /// Gets or sets the custom metadata.
        /// </summary>
        public Dictionary<string, string> CustomMetadata { get; set; }

        public override string ToString()
        {
            return $"[TPCloudStorageMetadataChange: contentType={ContentType}, cacheControl={CacheControl}, contentEncoding={ContentEncoding}, contentLanguage={ContentLanguage}, customMetadata={CustomMetadata?.ToString()}]";
        }

        /// <summary>
        /// Converts the TPMetadataChange object to Firebase MetadataChange object.
        /// </summary>
        /// <returns>The storage metadata change.</returns>
        public MetadataChange ToStorageMetadataChange()
        {
            // A new MetadataChange is built on each call, with all five properties mapped one to
            // one.
            MetadataChange metadataChange = new MetadataChange
            {
                ContentType = ContentType,
                CacheControl = CacheControl,
                ContentEncoding =  ContentEncoding,
                ContentLanguage = ContentLanguage,
                CustomMetadata = CustomMetadata
            };
            return metadataChange;
        }
    }
}
