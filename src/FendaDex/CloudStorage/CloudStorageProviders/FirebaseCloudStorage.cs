using System;
using System.Linq;
using Firebase.Storage;
using RSG;
using FendaDex.Auth;
using UnityEngine;
using UnityEngine.Networking;

namespace FendaDex.CloudStorage.CloudStorageProviders
{
    /// <summary>
    /// Stores and fetches byte files by path under the default Firebase Storage root. Every
    /// operation needs a non-empty game user id and reports its outcome through the returned
    /// promise.
    /// </summary>
    internal class FirebaseCloudStorage : ICloudStorage
    {
        private readonly IAuthProvider authProvider;
        private readonly StorageReference cloudSaveBaseReference;

        private const string NO_USER_LOGGED = "There is no user logged in.";
        private const string UPLOAD_SUCCESSFUL = "Upload of the file {0} was successful.";
        private const string DOWNLOAD_SUCCESSFUL = "Download of the file {0} was successful.";

        public FirebaseCloudStorage(IAuthProvider authProvider)
        {
            this.authProvider = authProvider;
            // The storage instance and root reference are taken once, at construction; every file
            // path is resolved as a child of this root.
            var firebaseStorage = FirebaseStorage.DefaultInstance;
            this.cloudSaveBaseReference = firebaseStorage.RootReference;
        }

        /// <summary>
        /// Updates the file.
        /// </summary>
        /// <param name="filePath">The filePath to the file in FirebasBucket that will receive the uploaded file [Required].</param>
        /// <param name="uploadData">Upload data that contains the raw bytes to update a file [Required].</param>
        /// <param name="customFileMetadata">Custom file metadata that represents all maintained Firebase storage file properties [Optional].</param>
        /// <returns></returns>
        public IPromise<TPCloudStorageMetadata> UploadFile(string filePath, byte[] uploadData, TPCloudStorageMetadataChange customFileMetadata = null)
        {
			filePath.ThrowIfNull("filePath");
			uploadData.ThrowIfNull("uploadData");

            var unresolvedPromise = new Promise<TPCloudStorageMetadata>();

            // With no game user, the promise is rejected before any network call and is returned
            // already rejected.
            if (!IsGameUserAvailable())
            {
                CloudStorageOperationFailed(unresolvedPromise, NO_USER_LOGGED);
            }
            else
            {
                var userFileReference = cloudSaveBaseReference.Child(filePath);
                // With no custom metadata, null is passed, so no metadata change goes with the
                // upload.
                var metadataChangeToUpload = customFileMetadata != null ? customFileMetadata.ToStorageMetadataChange() : null;
                // Done() closes the chain. The result reaches callers only through
                // unresolvedPromise, which is resolved or rejected inside the handlers.
                userFileReference.PutBytesAsync(uploadData, metadataChangeToUpload).ToPromise()
                    .Then(metadataChange =>
                    {
                        var tpMetadataChange = ToTPCloudStorageMetadata(metadataChange);
                        CloudStorageOperationSuccess(string.Format(UPLOAD_SUCCESSFUL, filePath), tpMetadataChange, unresolvedPromise);
                    })
                    .Catch(exception =>
                    {
                        // Upload failures are rejected with a plain message string. No
                        // TPStatusCode is attached, unlike downloads, which go through
                        // ConvertException.
                        var errorMessage = string.Format("Failed to update the file {0} through bytes. Error: {1}",
                            filePath, exception.Message);
                        CloudStorageOperationFailed(unresolvedPromise, errorMessage);
                    })
                .Done();
            }

			return unresolvedPromise;
        }

		/// <summary>
		/// Downloads the file.
		/// </summary>
		/// <param name="filePath">The filePath to download the file from in FirebasBucket [Required].</param>
		/// <param name="maxAllowedFileSize">Maximum allowed file size to download in bytes. Default is 100MB [Optional].</param>
		/// <returns></returns>
        public IPromise<byte[]> DownloadFile(string filePath, long maxAllowedFileSize = 100 * 1024 * 1024)
        {
			filePath.ThrowIfNull("filePath");

            var unresolvedPromise = new Promise<byte[]>();

            if (!IsGameUserAvailable())
            {
                CloudStorageOperationFailed(unresolvedPromise, NO_USER_LOGGED);
            }
            else
            {
                var fileRef =  cloudSaveBaseReference.Child(filePath);
                // GetBytesAsync fails when the file is larger than maxAllowedFileSize. The default
                // is 100 * 1024 * 1024 = 104,857,600 bytes.
                fileRef.GetBytesAsync(maxAllowedFileSize).ToPromise()
                    .Then(result =>
                    {
                        CloudStorageOperationSuccess(string.Format(DOWNLOAD_SUCCESSFUL, filePath), result, unresolvedPromise);
                    })
                    .Catch(exception =>
                    {
                        // Converting keeps the storage error code as a TPStatusCode, so callers
                        // can tell a cancelled or missing file from other failures.
                        exception = ConvertException(exception);
                        CloudStorageOperationFailed(unresolvedPromise, exception);
                    })
                .Done();
            }

            return unresolvedPromise;
        }
        
        /// <summary>
        /// Converts the MetadataChange object from Firebase object to our TPMetadataChange
        /// </summary>
        /// <returns>The TPMetadataChange object.</returns>
        /// <param name="uploadFileMetadata">Upload file metadata object from Firebase</param>
        public static TPCloudStorageMetadata ToTPCloudStorageMetadata(StorageMetadata uploadFileMetadata)
        {
            var customMetadata = uploadFileMetadata.CustomMetadataKeys.ToDictionary(key => key, uploadFileMetadata.GetCustomMetadata);
            //Don't allow empty dictionaries, we prefer this to be null but the developer can instantiate an empty dictionary without
            //any problem.
            if (customMetadata.Count == 0)
            {
                customMetadata = null;
            }
            // The returned object keeps its own copy of customMetadata, made by the
            // TPCloudStorageMetadata constructor.
            return new TPCloudStorageMetadata(uploadFileMetadata.Name,
                uploadFileMetadata.ContentType,
                uploadFileMetadata.DownloadUrl.ToString(),
                uploadFileMetadata.SizeBytes,
                customMetadata);
        }

        /// <summary>
        /// Determines whether this instance is game user available.
        /// </summary>
        /// <returns><c>true</c> if this instance is game user available; otherwise, <c>false</c>.</returns>
        private bool IsGameUserAvailable()
        {
            // A null or empty id from the auth provider counts as no user logged in.
            return !string.IsNullOrEmpty(authProvider.GetGameUserId());
        }

        /// <summary>
        /// Raises an operation failed error event.
        /// </summary>
        /// <param name="promise">Unresolved promise.</param>
        /// <param name="exception">Exception.</param>
        private void CloudStorageOperationFailed(IRejectable promise, Exception exception)
        {
            // Both overloads log before rejecting, so every failure reaches the log even if no
            // rejection handler is attached.
            this.LogError(exception.Message);
            promise.Reject(exception);
        }

        /// <summary>
        /// Raises an operation failed error event.
        /// </summary>
        /// <param name="promise">Unresolved promise.</param>
        /// <param name="errorMessage">Error message.</param>
        private void CloudStorageOperationFailed(IRejectable promise, string errorMessage)
        {
            this.LogError(errorMessage);
            promise.Reject(errorMessage);
        }

        /// <summary>
        /// Raises an operation success event.
        /// </summary>
        /// <param name="successMessage">Success message.</param>
        /// <param name="result">Result.</param>
        /// <param name="promise">Unresolved Promise</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        private void CloudStorageOperationSuccess<T>(string successMessage, T result, IPendingPromise<T> promise)
        {
            // The log line is written before resolving, so it comes before any handler attached to
            // the promise runs.
            this.Log(successMessage);
            promise.Resolve(result);
        }

        /// <summary>
        /// Converts Firebase Storage exception to ours Firebase storage exception.
        /// </summary>
        /// <returns>The exception.</returns>
        /// <param name="exception">Exception.</param>
        private Exception ConvertException(Exception exception)
        {
            // Only StorageException is mapped; any other exception is returned unchanged.
            if (exception is StorageException storageException)
            {
                TPStatusCode statusCode;
                switch (storageException.ErrorCode)
                {
                    case StorageException.ErrorCanceled:
                        statusCode = TPStatusCode.OPERATION_CANCELLED;
                        break;
                    case StorageException.ErrorObjectNotFound:
                        statusCode = TPStatusCode.FILE_NOT_FOUND;
                        break;
                    // Any other storage error code becomes the generic ERROR_OPERATION.
                    default:
                        statusCode = TPStatusCode.ERROR_OPERATION;
                        break;
                }
				// The original message is kept, but the original exception is not attached to the
				// new one.
				exception = new TPException(exception.Message, statusCode);
            }
            return exception;
        }

    }
}
