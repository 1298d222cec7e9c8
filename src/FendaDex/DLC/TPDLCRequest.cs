/*
 * Downloads one DLC asset bundle and hands it to a callback. The constructor starts the chain at
 * once: a metadata fetch, an on-disk check, URL resolution, then a UnityWebRequest. On completion
 * the result is checked, metadata is persisted for fresh downloads, analytics are submitted and
 * the callback runs. Every failure goes through Fail, which logs, submits an error event and calls
 * back with null. Finish makes sure the callback runs at most once. Progress reads 0 before the
 * request starts, the download progress during it, and 1 once finished.
 */
using System;
using System.IO;
using FendaDex;
using UnityEngine;
using UnityEngine.Networking;

namespace FendaDex.DLC
{
    public class TPDLCRequest
    {
        private static string LOG_TAG = "[" + typeof(TPDLCRequest).Name + "] ";

        private readonly string dlcName;
        private readonly string variant;
        private readonly string requestId;
        private readonly Action<AssetBundle> callback;

        private UnityWebRequest webRequest;
        private DateTime startTime;
        private bool isDone;

        public float Progress
        {
            get
            {
                if (isDone)
                {
                    return 1f;
                }

                if (webRequest == null)
                {
                    return 0f;
                }

                return Mathf.Clamp01(webRequest.downloadProgress);
            }
        }

        public TPDLCRequest(string dlcName, string variant, Action<AssetBundle> callback)
        {
            this.dlcName = dlcName;
            // A null variant becomes empty, so dlcName + variant names the DLC in logs and
            // analytics.
            this.variant = variant ?? string.Empty;
            this.callback = callback;
            requestId = TPAnalytics.GenerateUniqueString();
            startTime = DateTime.UtcNow;

            FenleLix.Log(LOG_TAG + "fetching dlc " + this.dlcName + this.variant);
            TPDLCMetadata.Fetch(this.dlcName, this.variant, OnMetadataFetched);
        }

        private void OnMetadataFetched(TPDLCMetadata metadata)
        {
            if (metadata == null)
            {
                Fail("no metadata");
                return;
            }

            TPDLC.IsDLCOnDisk(dlcName, variant, (bool isOnDisk) => {
                DownloadAssetBundle(metadata, isOnDisk);
            });
        }

        private void DownloadAssetBundle(TPDLCMetadata metadata, bool isOnDisk)
        {
            string url = GetAssetBundleUrl(metadata, isOnDisk);
            if (string.IsNullOrEmpty(url))
            {
                Fail("no asset bundle url in metadata");
                return;
            }

            // The bundle is requested with the metadata's ContentId as its Hash128 version and a
            // CRC of 0, which skips the CRC check.
            webRequest = UnityWebRequest.GetAssetBundle(url, Hash128.Parse(metadata.ContentId), 0);
            // Dispose runs in finally, so the request is released even when the handler throws.
            webRequest.SendWebRequest().completed += (operation) => {
                try
                {
                    OnAssetBundleDownloaded(metadata, isOnDisk);
                }
                finally
                {
                    webRequest.Dispose();
                }
            };
        }

        private void OnAssetBundleDownloaded(TPDLCMetadata metadata, bool isOnDisk)
        {
            // Captured before Finish sets isDone, after which Progress would report 1.
            float lastProgress = Progress;
            string httpStatus = webRequest.responseCode.ToString();

            if (WebUtils.HasError(webRequest))
            {
                SendDownloadAnalytics(metadata, httpStatus, lastProgress);
                Fail(string.Format("download failed: {0} {1}", webRequest.responseCode, webRequest.error));
                return;
            }

            AssetBundle assetBundle = DownloadHandlerAssetBundle.GetContent(webRequest);
            if (assetBundle == null)
            {
                SendDownloadAnalytics(metadata, httpStatus, lastProgress);
                Fail("downloaded content is not an asset bundle");
                return;
            }

            // Metadata is written to the data path only for bundles that were not already on disk.
            if (!isOnDisk)
            {
                metadata.PersistInDataPath();
            }

            SendDownloadAnalytics(metadata, httpStatus, 1f);
            FenleLix.Log(LOG_TAG + "fetched dlc " + dlcName + variant + " from " + webRequest.url);
            Finish(assetBundle);
        }

        private string GetAssetBundleUrl(TPDLCMetadata metadata, bool isOnDisk)
        {
            string url = metadata.Url;
            if (string.IsNullOrEmpty(url) || url.Contains("://"))
            {
                return url;
            }

            if (!Path.IsPathRooted(url))
            {
                if (!isOnDisk)
                {
                    return url;
                }

                url = Utils.CombinePath(new string[]{
                    TPDLC.localPath,
                    TPBuildInfo.GetCurrentStore().ToString(),
                    url
                });

                if (url.Contains("://"))
                {
                    return url;
                }
            }

            return "file://" + url;
        }

        private void Fail(string reason)
        {
            FenleLix.LogError(LOG_TAG + string.Format("failed fetching dlc {0}{1}: {2}", dlcName, variant, reason));

            TPDefaultAnalyticsEvents.TPDLCContentErrorAnalytics analytics = new TPDefaultAnalyticsEvents.TPDLCContentErrorAnalytics(dlcName + variant, requestId, reason);
            analytics.Submit();

            Finish(null);
        }

        /// <summary>
        /// isDone is set before the callback, so a repeated Fail or Finish, even from inside the
        /// callback, is ignored.
        /// </summary>
        private void Finish(AssetBundle assetBundle)
        {
            if (isDone)
            {
                return;
            }

            isDone = true;

            if (callback != null)
            {
                callback(assetBundle);
            }
        }

        private void SendDownloadAnalytics(TPDLCMetadata metadata, string httpStatus, float lastProgress)
        {
            // Measured from construction, so the time covers the metadata fetch and disk check as
            // well as the download.
            float downloadTime = (float)(DateTime.UtcNow - startTime).TotalSeconds;
            TPDefaultAnalyticsEvents.TPDLCContentDownloadAnalytics analytics = new TPDefaultAnalyticsEvents.TPDLCContentDownloadAnalytics(dlcName + variant, metadata.DlcSize,
                downloadTime, httpStatus, lastProgress);
            analytics.Submit();
        }
    }
}
