/*
 * Describes one DLC's download metadata and finds it from several sources. Fetch asks
 * TPDLC.IsDLCOnDisk where to look. Metadata on disk is read from streaming assets or from
 * TPDLC.localPath; otherwise it is requested from the server. Server errors and unusable replies
 * fall back to FetchFromCache under the persistent data path. Every source goes through
 * DeserializeFromJson, which turns parse failures and records failing IsInvalid into null, so
 * callers receive a complete record or null. PersistInDataPath and DeleteFromDataPath write and
 * remove a copy keyed by DlcName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using FendaDex;
using Object = UnityEngine.Object;
using FendaDex.Persistence;

namespace FendaDex.DLC
{
    public class TPDLCMetadata
    {
        [TPSerializeName("dlc_name")]
        public string DlcName;

        [TPSerializeName("url")]
        public string Url;

        [TPSerializeName("content_type")]
        public string ContentType;

        [TPSerializeName("content_id")]
        public string ContentId;

        [TPSerializeName("dlc_size")]
        public long DlcSize;

        [TPSerializeName("raw_size")]
        public long RawSize;

        [TPSerializeName("integrity")]
        public string Integrity;

        [TPSerializeName("integrity_algorithm")]
        public string IntegrityAlgorithm;

        /// <summary>
        /// SUCCESS_LOG takes the source and the record's ToString text; ERROR_LOG takes the file
        /// name and the source.
        /// </summary>
        private static string SUCCESS_LOG = "[" + typeof(TPDLCMetadata).Name + "] fetched metadata from ({0}) with success: {1}";
        private static string ERROR_LOG = "[" + typeof(TPDLCMetadata).Name + "] no valid metadata found for {0} in ({1}).";
        private static string METADATA_EXTENSION = ".json";

        public TPDLCMetadata()
        {
        }

        public TPDLCMetadata(string dlcName, string url, string contentType, string contentId, long dlcSize, long rawSize, string integrity, string integrityAlgorithm)
        {
            DlcName = dlcName;
            Url = url;
            ContentType = contentType;
            ContentId = contentId;
            DlcSize = dlcSize;
            RawSize = rawSize;
            Integrity = integrity;
            IntegrityAlgorithm = integrityAlgorithm;
        }

        public static void Fetch(string dlcName, string dlcVariant, Action<TPDLCMetadata> callback)
        {
            // Each branch ends by handing one record, or null, to callback.
            TPDLC.IsDLCOnDisk(dlcName, dlcVariant, (bool isOnDisk) => {
                if (isOnDisk)
                {
                    // Repeats the localPath test from IsDLCOnDisk so the reader matches where the
                    // file was looked for.
                    if (TPDLC.localPath.Equals(Application.streamingAssetsPath))
                    {
                        FetchFromStreamingAssets(dlcName, dlcVariant, callback);
                    }
                    else
                    {
                        TPDLCMetadata metadata = FetchLocal(dlcName, dlcVariant);
                        callback(metadata);
                    }
                }
                else
                {
                    FetchFromServer(dlcName, dlcVariant, callback);
                }
            });
        }

        public static void Fetch(string dlcName, Action<TPDLCMetadata> callback)
        {
            Fetch(dlcName, string.Empty, callback);
        }

        public static TPDLCMetadata FetchFromCache(string dlcName, string dlcVariant)
        {
            return FetchFromPath(dlcName, dlcVariant, Application.persistentDataPath);
        }

        private static void FetchFromServer(string dlcName, string dlcVariant, Action<TPDLCMetadata> callback)
        {
            int TIMEOUT_LIMIT = 20;

            // The variant is appended directly, e.g. "forest" with "_hd" gives "forest_hd". That
            // name goes into the URL path, and the store name goes into the query.
            string dlcFilename = string.Format("{0}{1}", dlcName, dlcVariant);
            string url = "";
            url = string.Format("/dlc/v1/dlcs/{0}/download?store={1}&scale-suffix={2}", dlcFilename, TPBuildInfo.GetCurrentStore().ToString(), "default");
            Dictionary<string, string> customHeaders = new Dictionary<string, string>();
            customHeaders["X-Fenbetor-Bundle-Id"] = Application.identifier;

            // The duration reported to analytics is the UTC time of day at the response minus this
            // start value.
            TimeSpan startRequestTime = DateTime.UtcNow.TimeOfDay;
            WebUtils.GetRequestTPServer(url, customHeaders, (response) => {
                bool hasError = WebUtils.HasError(response);
                if (hasError)
                {
                    // The error text, or the body when error is null, is logged. The cached copy
                    // is returned instead, and it may be null.
                    FenleLix.LogError(string.Format("[{0}] failed fetching metadata of dlc [{1}] with error: {2}", typeof(TPDLCMetadata).Name, dlcFilename, response.error ?? response.downloadHandler.text));

                    var cachedMetadata = FetchFromCache(dlcName, dlcVariant);
                    callback(cachedMetadata);
                }
                else
                {
                    TPDLCMetadata dlcMetadata = DeserializeFromJson(response.downloadHandler.text);
                    if (dlcMetadata != null)
                    {
                        FenleLix.Log(string.Format(SUCCESS_LOG, "server", dlcMetadata));
                    }
                    else
                    {
                        // A 200 response with an unusable body is logged as an error; for other
                        // codes only the cache fallback is logged.
                        if (response.responseCode == 200)
                        {
                            string logMessage = string.Format("[{0}] server returned success (200 OK) but no valid metadata of dlc [{1}] was found: {2}", typeof(TPDLCMetadata).Name, dlcFilename, response.downloadHandler.text);
                            FenleLix.LogError(logMessage);
                        }

                        FenleLix.Log("[TPDLCMetadata]: Getting metadata from cache.");
                        dlcMetadata = FetchFromCache(dlcName, dlcVariant);
                    }

                    callback(dlcMetadata);
                }

                // Analytics are sent for each response after the callback, with the error text or
                // the body in the error slot.
                SendMetadataAnalytics(dlcFilename, DateTime.UtcNow.TimeOfDay - startRequestTime, response.error ?? response.downloadHandler.text, response.responseCode.ToString());
            }, TPBuildInfo.GetBuildInfo().debug, TIMEOUT_LIMIT);
        }

        private static TPDLCMetadata FetchLocal(string dlcName, string dlcVariant)
        {
            return FetchFromPath(dlcName, dlcVariant, TPDLC.localPath);
        }

        private static void FetchFromStreamingAssets(string dlcName, string dlcVariant, Action<TPDLCMetadata> callback)
        {
            string dlcFilename = dlcName + dlcVariant;
            string path = Utils.CombinePath(new string[]{
                TPBuildInfo.GetCurrentStore().ToString(),
                dlcFilename + METADATA_EXTENSION
            });

            Utils.ReadFileInStreamingAssets(path, (string metadataString) => {
                TPDLCMetadata dlcMetadata = DeserializeFromJson(metadataString);

                if (dlcMetadata != null)
                {
                    FenleLix.Log(string.Format(SUCCESS_LOG, "Streaming Assets", dlcMetadata));
                }
                else
                {
                    FenleLix.LogError(string.Format(ERROR_LOG, dlcFilename, "Streaming Assets"));
                }

                callback(dlcMetadata);
            });
        }

        /// <summary>
        /// Reads path/store/name+variant.json. A missing file returns null without logging, while
        /// an existing invalid file logs ERROR_LOG and also returns null.
        /// </summary>
        private static TPDLCMetadata FetchFromPath(string dlcName, string dlcVariant, string path)
        {
            string dlcFilename = dlcName + dlcVariant;

            string filePath = Utils.CombinePath(new string[]{
                path,
                TPBuildInfo.GetCurrentStore().ToString(),
                dlcFilename + METADATA_EXTENSION
            });

            if (!File.Exists(filePath))
            {
                return null;
            }

            string metadataString = File.ReadAllText(filePath);

            TPDLCMetadata dlcMetadata = DeserializeFromJson(metadataString);
            if (dlcMetadata != null)
            {
                FenleLix.Log(string.Format(SUCCESS_LOG, path, dlcMetadata));
            }
            else
            {
                FenleLix.LogError(string.Format(ERROR_LOG, dlcFilename, path));
            }

            return dlcMetadata;
        }

        /// <summary>
        /// If deserialization yields null, the IsInvalid call throws and is caught here, so that
        /// case also ends as null.
        /// </summary>
        private static TPDLCMetadata DeserializeFromJson(string jsonString)
        {
            TPDLCMetadata metadata;
            try
            {
                metadata = TPObjectSerializer.Instance.DeserializeFromJson<TPDLCMetadata>(jsonString);
                if (metadata.IsInvalid())
                {
                    metadata = null;
                }
            }
            catch
            {
                metadata = null;
            }

            return metadata;
        }

        private static void SendMetadataAnalytics(string dlcName, TimeSpan downloadTime, string errorCode, string httpStatus)
        {
            TPDefaultAnalyticsEvents.TPDLCMetadataDownloadAnalytics analytics = new TPDefaultAnalyticsEvents.TPDLCMetadataDownloadAnalytics(dlcName, TPAnalytics.GenerateUniqueString(), (float) downloadTime.TotalSeconds,
            errorCode, httpStatus);
            analytics.Submit();
        }

        public void PersistInDataPath()
        {
            // Creating the directory first lets the write succeed when the store folder does not
            // exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(GetPersistentFilePath()));
            File.WriteAllText(GetPersistentFilePath(), TPObjectSerializer.Instance.SerializeToJson(this));
        }

        public void DeleteFromDataPath()
        {
            File.Delete(GetPersistentFilePath());
        }

        public override string ToString()
        {
            return string.Format("[{0}: dlc_name={1}, url={2}, content_type={3}, content_id={4}, dlc_size={5},raw_size={6}, integrity={7}, integrity_algorithm={8}]", typeof(TPDLCMetadata).Name,
                                 DlcName, Url, ContentType, ContentId, DlcSize, RawSize, Integrity, IntegrityAlgorithm);
        }

        /// <summary>
        /// A record is invalid if any of its six strings is null or empty, or either size is zero
        /// or negative. The three helpers together check all eight fields.
        /// </summary>
        private bool IsInvalid()
        {
            return ContentInfoIsInvalid() || DlcInfoIsInvalid() || IntegrityInfoIsInvalid();
        }

        private bool ContentInfoIsInvalid()
        {
            return string.IsNullOrEmpty(ContentId) || string.IsNullOrEmpty(ContentType) || RawSize <= 0;
        }

        private bool DlcInfoIsInvalid()
        {
            return DlcSize <= 0 || string.IsNullOrEmpty(DlcName);
        }

        private bool IntegrityInfoIsInvalid()
        {
            return string.IsNullOrEmpty(Integrity) || string.IsNullOrEmpty(IntegrityAlgorithm) || string.IsNullOrEmpty(Url);
        }

        private string GetPersistentFilePath()
        {
            // The path is keyed by DlcName alone, without a variant: store/DlcName.json resolved
            // through TPFile.GetPersistentFilePath.
            return TPFile.GetPersistentFilePath(Path.Combine(TPBuildInfo.GetCurrentStore().ToString(), string.Format("{0}{1}", DlcName, METADATA_EXTENSION)));
        }
    }
}
