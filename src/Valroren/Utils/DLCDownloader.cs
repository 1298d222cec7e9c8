/*
 * Tracks a batch of DLC fetches made through TPDLC and reports one overall outcome. Requests wait
 * as Pending until StartRequests starts them, or start at once if enqueued while downloading. Each
 * finished fetch runs its callback and then CheckRequestsFinished. Once nothing is Pending or
 * Downloading, the status becomes Failed if a mandatory request failed and Done otherwise, and the
 * matching event fires. RetryMandatoryDownloads resets only failed mandatory requests and starts
 * again.
 */
using System;
using System.Collections.Generic;
using FendaDex;
using FendaDex.DLC;
using UnityEngine;

namespace Valroren.Utils
{
    public class DLCDownloader
    {
        #region Types

        public enum CallbackStatus
        {
            Done,
            DownloadError
        }

        public enum DLCDownloaderStatus
        {
            Idle,
            Downloading,
            Failed,
            Done
        }

        public class DLCRequestInfo
        {
            public string Name { get; private set; }
            public string Variant { get; private set; }
            public bool Mandatory { get; private set; }

            public DLCRequestInfo(string name, string variant, bool mandatory)
            {
                Name = name;
                Variant = variant;
                Mandatory = mandatory;
            }
        }

        private enum RequestState
        {
            Pending,
            Downloading,
            Done,
            Failed
        }

        /// <summary>
        /// Request is stored only while the entry is Downloading and is read by GetProgress.
        /// </summary>
        private class DLCRequestEntry
        {
            public DLCRequestInfo Info;
            public Action<AssetBundle, CallbackStatus, DLCRequestInfo> Callback;
            public TPDLCRequest Request;
            public RequestState State;
        }

        #endregion

        #region Constants

        private const string LOG_TAG = "DLCDownloader: ";

        private const string STATUS_IDLE_LOCALE = "dlc_downloader_status_idle";
        private const string STATUS_DOWNLOADING_LOCALE = "dlc_downloader_status_downloading";
        private const string STATUS_FAILED_LOCALE = "dlc_downloader_status_failed";
        private const string STATUS_DONE_LOCALE = "dlc_downloader_status_done";

        #endregion

        #region Events

        public Action OnFailedDownload;
        public Action OnCompleteDownload;

        #endregion

        private readonly List<DLCRequestEntry> requests;

        public DLCDownloaderStatus CurrentStatus { get; private set; }

        /// <summary>
        /// Averages each request's share: Done and Failed count as 1, Downloading uses the
        /// request's progress, and Pending counts as 0. With one Done, one at 0.5 and one Pending,
        /// the result is (1 + 0.5 + 0) / 3 = 0.5. With no requests it is 1 once Done, else 0.
        /// </summary>
        public float Progress
        {
            get
            {
                if (requests.Count == 0)
                {
                    return CurrentStatus == DLCDownloaderStatus.Done ? 1f : 0f;
                }

                float progress = 0f;
                foreach (DLCRequestEntry entry in requests)
                {
                    progress += GetProgress(entry);
                }

                return progress / requests.Count;
            }
        }

        /// <summary>
        /// Maps the status to a locale key; Idle and any other value fall back to the idle key.
        /// </summary>
        public string DLCDownloaderStatusLocale
        {
            get
            {
                switch (CurrentStatus)
                {
                    case DLCDownloaderStatus.Downloading:
                        return STATUS_DOWNLOADING_LOCALE;
                    case DLCDownloaderStatus.Failed:
                        return STATUS_FAILED_LOCALE;
                    case DLCDownloaderStatus.Done:
                        return STATUS_DONE_LOCALE;
                    default:
                        return STATUS_IDLE_LOCALE;
                }
            }
        }

        public DLCDownloader()
        {
            requests = new List<DLCRequestEntry>();
            CurrentStatus = DLCDownloaderStatus.Idle;
        }

        #region Public Methods

        public void EnqueueRequest(string name, string variant, bool mandatory, Action<AssetBundle, CallbackStatus, DLCRequestInfo> callback)
        {
            // A request without a name is logged and dropped, and its callback is never called.
            if (string.IsNullOrEmpty(name))
            {
                FenleLix.LogError(LOG_TAG + "cannot enqueue a dlc without a name");
                return;
            }

            DLCRequestEntry entry = new DLCRequestEntry();
            // A null variant becomes empty, so the name and variant joined in logs and passed to
            // Fetch stay plain strings.
            entry.Info = new DLCRequestInfo(name, variant ?? string.Empty, mandatory);
            entry.Callback = callback;
            entry.State = RequestState.Pending;
            requests.Add(entry);

            // While downloading, a new request starts at once; in any other status it waits for
            // StartRequests.
            if (CurrentStatus == DLCDownloaderStatus.Downloading)
            {
                StartRequest(entry);
            }
        }

        public void StartRequests()
        {
            CurrentStatus = DLCDownloaderStatus.Downloading;

            // A copy is iterated because a callback run from a fetch can enqueue requests and so
            // change the list during the loop.
            foreach (DLCRequestEntry entry in requests.ToArray())
            {
                if (entry.State == RequestState.Pending)
                {
                    StartRequest(entry);
                }
            }

            // With no pending work, for example an empty list, this sets Done and fires
            // OnCompleteDownload at once; calling it again after completion raises the event
            // again.
            CheckRequestsFinished();
        }

        public void RetryMandatoryDownloads()
        {
            foreach (DLCRequestEntry entry in requests)
            {
                // Optional failures stay Failed and keep counting as finished.
                if (entry.Info.Mandatory && entry.State == RequestState.Failed)
                {
                    entry.Request = null;
                    entry.State = RequestState.Pending;
                }
            }

            StartRequests();
        }

        #endregion

        #region Private Methods

        private void StartRequest(DLCRequestEntry entry)
        {
            entry.State = RequestState.Downloading;
            FenleLix.Log(LOG_TAG + "requesting " + entry.Info.Name + entry.Info.Variant);

            TPDLCRequest request = TPDLC.Instance.Fetch(entry.Info.Name, entry.Info.Variant, (assetBundle) => {
                OnRequestFinished(entry, assetBundle);
            });

            // Fetch may complete and run OnRequestFinished before it returns; this check keeps an
            // already finished entry from holding the request.
            if (entry.State == RequestState.Downloading)
            {
                entry.Request = request;
            }
        }

        private void OnRequestFinished(DLCRequestEntry entry, AssetBundle assetBundle)
        {
            // A completion for an entry that is no longer Downloading is ignored, so a repeated
            // callback is not handled twice.
            if (entry.State != RequestState.Downloading)
            {
                return;
            }

            bool succeeded = assetBundle != null;
            entry.State = succeeded ? RequestState.Done : RequestState.Failed;

            if (!succeeded)
            {
                FenleLix.LogWarning(LOG_TAG + string.Format("failed downloading {0}{1} (mandatory: {2})", entry.Info.Name, entry.Info.Variant, entry.Info.Mandatory));
            }

            if (entry.Callback != null)
            {
                // Callback exceptions are logged and swallowed so CheckRequestsFinished still
                // runs.
                try
                {
                    entry.Callback(assetBundle, succeeded ? CallbackStatus.Done : CallbackStatus.DownloadError, entry.Info);
                }
                catch (Exception exception)
                {
                    FenleLix.LogError(LOG_TAG + string.Format("callback of {0}{1} failed: {2}", entry.Info.Name, entry.Info.Variant, exception));
                }
            }

            CheckRequestsFinished();
        }

        private void CheckRequestsFinished()
        {
            // Once Done or Failed is set, later calls change nothing until StartRequests sets
            // Downloading again.
            if (CurrentStatus != DLCDownloaderStatus.Downloading)
            {
                return;
            }

            bool mandatoryFailed = false;
            foreach (DLCRequestEntry entry in requests)
            {
                if (entry.State == RequestState.Pending || entry.State == RequestState.Downloading)
                {
                    return;
                }

                if (entry.State == RequestState.Failed && entry.Info.Mandatory)
                {
                    mandatoryFailed = true;
                }
            }

            // Optional failures alone still end as Done, so a mandatory Done plus an optional
            // Failed gives Done. The status is set before the event so handlers read the final
            // value.
            if (mandatoryFailed)
            {
                CurrentStatus = DLCDownloaderStatus.Failed;
                if (OnFailedDownload != null)
                {
                    OnFailedDownload();
                }
            }
            else
            {
                CurrentStatus = DLCDownloaderStatus.Done;
                if (OnCompleteDownload != null)
                {
                    OnCompleteDownload();
                }
            }
        }

        private float GetProgress(DLCRequestEntry entry)
        {
            switch (entry.State)
            {
                case RequestState.Done:
                case RequestState.Failed:
                    return 1f;
                case RequestState.Downloading:
                    return entry.Request != null ? entry.Request.Progress : 0f;
                default:
                    return 0f;
            }
        }

        #endregion
    }
}
