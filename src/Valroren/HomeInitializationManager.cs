/*
 * Drives the DLC download stage of startup and ties it to the initialization progress bar. The
 * constructor sets up a ProgressBarStatusHandler whose OnSetProgress callback copies downloader
 * progress to the bar, shows one connection-error popup on failure, and finishes once downloads
 * are done and the bar is full. Downloads start only when the bar first raises OnComplete.
 * InitDLCRequests then unsubscribes itself, enqueues story and event bundles, starts the
 * downloader, and resets the handler. On finish, map persistence is rebuilt from the loaded story
 * DLCs before the caller's callback runs.
 */
using Match3;
using Valroren.ScreenFlow;
using Valroren.CityBuilding;
using Valroren.RemoteConfig;
using Valroren.SpecialEvents;
using Valroren.UIComponents;
using Valroren.Users;
using Valroren.Utils;
using System.Collections.Generic;
using FendaDex;
using FendaDex.Analytics;
using UnityEngine;

namespace Valroren
{
    public class HomeInitializationManager
    {
        DLCDownloader dlcDownloader;
        StoryDLCManager storyDlcManager;
        ProgressBarStatusHandler statusHandler;

        const string CONNECTION_ERROR_POPUP_NAME = "dlcConnectionError";

        public HomeInitializationManager(System.Action onFinishInitialize)
        {
            InitializationProgressBar initProgressBar = TPSingleton<InitializationProgressBar>.Instance;
            dlcDownloader = new DLCDownloader();
            storyDlcManager = StoryDLCManager.Instance;
            statusHandler = new ProgressBarStatusHandler(initProgressBar);
            statusHandler.OnFinishInitialize = onFinishInitialize;

            // Each call either reports a failure, reports a finished download, or just updates the
            // progress value and label text.
            statusHandler.OnSetProgress = () =>
            {
                // Set progress
                initProgressBar.InitializationProgress = dlcDownloader.Progress;

                // Check error for download
                if (dlcDownloader.CurrentStatus == DLCDownloader.DLCDownloaderStatus.Failed)
                {

                    // Check if Popup is already shown
                    if (ScreenManager.instance.GetShownPopup(CONNECTION_ERROR_POPUP_NAME) != null)
                    {
                        // Returning here means a failure reported again while the popup is open
                        // does not stack a second popup.
                        return;
                    }

                    // Show popup connection error
                    TPBackKeyManager.RegisterBackKeyEvent(CloseApp);
                    var dlcConnectionErrorPopup = ScreenManager.instance.ShowPopup<DLCConnectionErrorPopup>(CONNECTION_ERROR_POPUP_NAME);
                    dlcConnectionErrorPopup.OnRetry = RetryRequests;
                    dlcConnectionErrorPopup.OnBeginHide += TPBackKeyManager.DeRegisterBackKeyEvent;

                    // Stop tracking progress
                    statusHandler.Stop();
                }
                else
                {
                    // Set DLCDownloader locale
                    initProgressBar.InitializationTextLocale = dlcDownloader.DLCDownloaderStatusLocale;

                    // If complete, show continue
                    if (dlcDownloader.CurrentStatus == DLCDownloader.DLCDownloaderStatus.Done)
                    {
                        initProgressBar.InitializationTextLocale = dlcDownloader.DLCDownloaderStatusLocale;

                        // If the bar is already full, initialization finishes now. Otherwise, for
                        // example at 0.8, it finishes when the bar later raises OnComplete.
                        if (initProgressBar.InitializationProgress >= 1)
                        {
                            OnFinishInitialization();
                        }
                        else
                        {
                            initProgressBar.OnComplete += OnFinishInitialization;
                        }
                        // Stop tracking progress
                        statusHandler.Stop();
                    }
                }
            };

            // The first full bar triggers the downloads; InitDLCRequests removes itself, so later
            // completions do not request again.
            initProgressBar.OnComplete += InitDLCRequests;
        }

        void InitDLCRequests()
        {
            statusHandler.InitProgressBar.OnComplete -= InitDLCRequests;
            RequestStoryDLCs();
            RequestEventDLC();
            dlcDownloader.StartRequests();
            ResetDownload();
        }

        void ResetDownload()
        {
            statusHandler.Reset();
        }

        void RequestStoryDLCs()
        {
            storyDlcManager.LoadLocalPackages();
            List<string> bundlenamesMandatory = storyDlcManager.GetRequiredDLCs();
            if (bundlenamesMandatory != null && bundlenamesMandatory.Count > 0)
            {
                foreach (var bundle in bundlenamesMandatory)
                {
                    // Story bundles are enqueued with true as the third argument, and only a Done
                    // status loads the bundle into the story manager.
                    dlcDownloader.EnqueueRequest(bundle, string.Empty, true, (AssetBundle assetBundle, DLCDownloader.CallbackStatus status, DLCDownloader.DLCRequestInfo requestInfo) =>
                    {
                        if (status == DLCDownloader.CallbackStatus.Done)
                        {
                            storyDlcManager.LoadStoryDLC(assetBundle);
                        }
                    });
                }
            }
        }
        void RequestEventDLC()
        {
            var dlcRemoteConfig = TPApp.RemoteConfig.GetValue<DLCRemoteConfig>("DLCRemoteConfig");
            if (dlcRemoteConfig != null && dlcRemoteConfig.parallelEvents.Count > 0)
            {
                foreach (var bundle in dlcRemoteConfig.parallelEvents)
                {
                    // Event bundles use false as the third argument. A download error shows a
                    // generic popup, and any other status with a non-null bundle loads the event.
                    dlcDownloader.EnqueueRequest(bundle, string.Empty, false, (AssetBundle assetBundle, DLCDownloader.CallbackStatus status, DLCDownloader.DLCRequestInfo requestInfo) =>
                    {
                        if (status == DLCDownloader.CallbackStatus.DownloadError)
                        {
                            ScreenManager.instance.ShowPopup<Match3.ShopFeedbackPopup>("ConnectionError");
                        }
                        else if (assetBundle != null)
                        {
                            // Load DLC Event
                            TPSingleton<SpecialEventsManager>.Instance.LoadDLCEvent(assetBundle);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Retries the downloads, hides the error popup this callback belongs to, and resets the
        /// handler so progress tracking resumes after Stop.
        /// </summary>
        void RetryRequests()
        {
            dlcDownloader.RetryMandatoryDownloads();
            ScreenManager.instance.GetShownPopup(CONNECTION_ERROR_POPUP_NAME).Hide(null);
            ResetDownload();
        }

        void CloseApp()
        {
            Application.Quit();
        }

        static void RebuildMapPersistence()
        {
            var persistenceRebuilder = new MapPersistenceRebuilder(StoryDLCManager.Instance.LoadedDLCs);
            persistenceRebuilder.RebuildPersistence();
        }

        void OnFinishInitialization()
        {
            // Persistence is rebuilt before the finish callback, so whatever that callback loads
            // sees the rebuilt map data.
            RebuildMapPersistence();

            if (statusHandler.OnFinishInitialize != null)
            {
                statusHandler.OnFinishInitialize();
            }
        }
    }
}
