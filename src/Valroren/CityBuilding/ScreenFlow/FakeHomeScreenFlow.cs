/*
 * Runs a holding screen that downloads the next required story DLC before the map scene is loaded.
 * StartFakeHome shows the fake home popup and starts the progress bar; once the popup is shown,
 * InitDLCRequests queues the download and hooks the downloader's failure and completion events.
 * Progress is pulled from the downloader each time the status handler calls back. A failure hides
 * the holding screen and shows a connection error popup whose retry re-shows the holding screen
 * and retries mandatory downloads, while a completed download hides everything and loads MapScene.
 */
using System;
using Valroren.Utils;
using Valroren.ScreenFlow;
using FendaDex;
using FendaDex.Persistence;
using UnityEngine;

namespace Valroren.CityBuilding.ScreenFlow
{
    public class FakeHomeScreenFlow
    {
        public DLCDownloader DlcDownloader;
        public ProgressBarStatusHandler StatusHandler;
        public StoryDLCManager StoryDlcManager;

        /// <summary>
        /// The currently shown fake home popup; it is replaced on each start or retry and used by
        /// HideFakeHome to hide it.
        /// </summary>
        PopupBase fakeHomeScreenPopup;

        const string ERROR_POPUP_NAME = "dlcTabletConnectionError";
        const string FAKE_HOME = "fakeHomeScreen";

        /// <summary>
        /// The status handler wraps the shared InitializationProgressBar instance, and the DLC
        /// manager is the shared StoryDLCManager instance.
        /// </summary>
        public FakeHomeScreenFlow()
        {
            DlcDownloader = new DLCDownloader();
            StatusHandler = new ProgressBarStatusHandler(TPSingleton<InitializationProgressBar>.Instance);
            StoryDlcManager = StoryDLCManager.Instance;
        }

        public void StartFakeHome()
        {
            fakeHomeScreenPopup = ScreenManager.instance.ShowPopup<PopupBase>(FAKE_HOME);
            // The download is queued only after the popup has finished showing.
            fakeHomeScreenPopup.OnShow += InitDLCRequests;
            StartStatusBarFlow();
        }

        void RestartFakeHomeOnRetry()
        {
            fakeHomeScreenPopup = ScreenManager.instance.ShowPopup<PopupBase>(FAKE_HOME);
            // On retry the popup triggers RetryMandatoryDownloads instead of InitDLCRequests, so
            // the failure and completion handlers are not subscribed a second time.
            fakeHomeScreenPopup.OnShow += DlcDownloader.RetryMandatoryDownloads;
            StartStatusBarFlow();
        }

        void StartStatusBarFlow()
        {
            StatusHandler.InitProgressBar.InitializationBarVisibility = true;
            // Assigned with = rather than +=, so repeated starts replace the callback instead of
            // stacking it; Reset is called after the callback is in place.
            StatusHandler.OnSetProgress = StatusHandlerOnSetProgress;
            StatusHandler.Reset();
        }

        void StatusHandlerOnSetProgress()
        {
            InitializationProgressBar statusBar = StatusHandler.InitProgressBar;

            // Copies the downloader's current progress and status locale onto the bar each time
            // the handler asks.
            statusBar.InitializationProgress = DlcDownloader.Progress;
            statusBar.InitializationTextLocale = DlcDownloader.DLCDownloaderStatusLocale;
        }

        void OnDownloadFailed()
        {
            // If the error popup is already up, only the holding screen is hidden. Otherwise the
            // bar is stopped and the error popup is shown from the fake home's OnHide, so it
            // appears after the holding screen has gone.
            if(IsErrorPopupSet(ERROR_POPUP_NAME))
            {
                HideFakeHome();
            }
            else
            {
                StatusHandler.Stop();
                HideFakeHome(ShowErrorPopup);
            }
        }

        void ShowErrorPopup()
        {     
            TPScreenBase existingConnectionPopup = ScreenManager.instance.GetShownPopup(ERROR_POPUP_NAME);

            // A new popup gets its retry action once it is shown; an already shown one is reused
            // and its retry action replaced.
            if(existingConnectionPopup == null)
            {
                DLCConnectionErrorPopup errorPopup = ScreenManager.instance.ShowPopup<DLCConnectionErrorPopup>(ERROR_POPUP_NAME);
                errorPopup.OnShow += () =>
                {
                    errorPopup.OnRetry = HidePopupAndRetryDownload;
                };
            }
            else
            {
                DLCConnectionErrorPopup errorPopup = existingConnectionPopup as DLCConnectionErrorPopup;
                errorPopup.OnRetry = () => { HidePopupAndRetryDownload(); };
            }
        }

        private void InitDLCRequests()
        {
            string dlcRequest = StoryDlcManager.GetNextRequiredDLC();
            // When no DLC is required, nothing is queued and no events are hooked, so the holding
            // screen stays as shown.
            if (dlcRequest != null)
            {
                DlcDownloader.EnqueueRequest(dlcRequest,
                    string.Empty,
                    true,
                    (assetBundle, status, requestInfo) =>
                    {
                        // Only a Done status loads the bundle as story DLC and records the chapter
                        // after the current one under LAST_DOWNLOADED_CHAPTER; other statuses are
                        // ignored here.
                        if (status == DLCDownloader.CallbackStatus.Done)
                        {
                            StoryDlcManager.LoadStoryDLC(assetBundle);
                            TPPlayerPrefs.Set("LAST_DOWNLOADED_CHAPTER", Match3.PlayerStatus.GetCurrentChapter() + 1);
                        }
                    });

                DlcDownloader.OnFailedDownload += OnDownloadFailed;
                DlcDownloader.OnCompleteDownload += CloseFakeHomeAndReloadScene;

                DlcDownloader.StartRequests();
            }
        }

        void HidePopupAndRetryDownload()
        {
            // The error popup is hidden first, and the holding screen is restarted from its
            // OnHide.
            HideErrorPopup(RestartFakeHomeOnRetry);
        }

        void HideErrorPopup(Action onHide = null)
        {
            DLCConnectionErrorPopup errorPopup = ScreenManager.instance.GetShownPopup(ERROR_POPUP_NAME) as DLCConnectionErrorPopup;
            if(errorPopup != null) {
                if(onHide != null)
                {
                    errorPopup.OnHide += onHide; 
                }
                errorPopup.Hide();
            }
        }

        /// <summary>
        /// Called once the downloader reports completion; it shuts down the bar and the holding
        /// screen, then loads MapScene through ScreenManager.
        /// </summary>
        void CloseFakeHomeAndReloadScene()
        {
            StatusHandler.Stop();

            StatusHandler.ResetWithoutTimer(2.5f);

            StatusHandler.InitProgressBar.InitializationBarVisibility = false;
            HideFakeHome();

            ScreenManager.instance.LoadScene("MapScene", 3f);
        }

        void HideFakeHome(Action onHide = null)
        {
            // When the fake home isn't shown, onHide runs at once so that callers such as
            // OnDownloadFailed still reach their follow-up step.
            if(IsSet(FAKE_HOME))
            {
                if(onHide != null)
                {
                    fakeHomeScreenPopup.OnHide += onHide;
                }
                fakeHomeScreenPopup.Hide();
            }
            
            else if(onHide != null)
            {
                onHide();
            }
        }

        bool IsErrorPopupSet(string id)
        {
            return IsSet(id);
        }

        /// <summary>
        /// A popup counts as set while ScreenManager returns it as shown for the id.
        /// </summary>
        bool IsSet(string id)
        {
            return ScreenManager.instance.GetShownPopup(id) != null;
        }
    }
}
