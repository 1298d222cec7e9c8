/*
 * Promise-based file upload and download. Downloads are capped by default at 100 * 1024 * 1024 =
 * 104,857,600 bytes.
 */
using RSG;

namespace FendaDex.CloudStorage
{
    internal interface ICloudStorage
    {
        IPromise<TPCloudStorageMetadata> UploadFile(string filePath, byte[] uploadData, TPCloudStorageMetadataChange customFileMetadata = null);

        IPromise<byte[]> DownloadFile(string filePath, long maxAllowedFileSize = 100 * 1024 * 1024);
    }
}
