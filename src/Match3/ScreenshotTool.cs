/*
 * Captures PNG screenshots of the game's screens and popups into a folder named after the current
 * localization language, and marks any UI Text whose content does not fit by tinting it red before
 * each capture. The public Trigger methods start coroutine flows for the home screen, map,
 * match-3, special event, missions, Fungus dialogs and stage layouts. Each step opens a popup
 * through the game's screen-flow controllers, waits a frame or a set time so it renders, captures
 * it and then removes it. OnScreenshotsBegin and OnScreenshotsEnd bracket a run. They save and
 * restore DOTween safe mode and the background-run option, and they toggle the flag that Update
 * uses to keep Application.runInBackground on. Most flows end by resetting Time.timeScale and
 * loading a scene.
 */
namespace Match3
{
    #region
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using CityBuilding;
    using CityBuilding.Match3;
    using CityBuilding.Narrative;
    using DailyReward;
    using DG.Tweening;
    using Fungus;
    using I2.Loc;
    using ModularBundle;
    using ScreenFlow;
    using Social;
    using SpecialEvents;
    using Valroren;
    using Valroren.CityBuilding.ScreenFlow;
    using Valroren.ScreenFlow;
    using Valroren.SpecialEvents;
    using FendaDex;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using Debug = UnityEngine.Debug;
    using ProgressionController = global::ProgressionController;
    #endregion


    /// <summary>
    /// All flows run as coroutines on this component, so they stop if its GameObject is destroyed.
    /// Only TriggerMatch3Stages calls DontDestroyOnLoad, which lets TakeStageScreenShot keep
    /// running across the scene reloads it triggers itself.
    /// </summary>
    public class ScreenshotTool : MonoBehaviour
    {
        #region Static Fields and Constants
        public const string STAGE_LOAD_PATH = "Configs/Match3/Stages/";
        #endregion


        #region Fields and Properties
        #region Private
        /// <summary>
        /// Output folder prefix that OnScreenshotsBegin sets to "Screenshots/&lt;current
        /// language&gt;/". CaptureScreenshot puts it in front of every file name.
        /// </summary>
        private string _directoryName;
        /// <summary>
        /// Background-run setting saved by OnScreenshotsBegin and written back by OnScreenshotsEnd.
        /// </summary>
        private bool _currentRunInBackgroundOption;
        /// <summary>
        /// DOTween safe-mode setting saved by OnScreenshotsBegin and written back by
        /// OnScreenshotsEnd.
        /// </summary>
        private bool _currentDOTweenSafeModeOption;
        /// <summary>
        /// True from OnScreenshotsBegin until OnScreenshotsEnd. While it is set, Update forces
        /// Application.runInBackground on every frame.
        /// </summary>
        private bool _areScreenshotsRunning;
        #endregion
        #endregion


        #region Public Methods
        /// <summary>
        /// Background running is switched on before the coroutine starts.
        /// StartSpecialEventFlowScreenshot calls OnScreenshotsBegin itself, so that call is not
        /// repeated here.
        /// </summary>
        public void TriggerSpecialEventFlow()
        {
            PrepareScreenshotStart();
            StartCoroutine(StartSpecialEventFlowScreenshot());
        }

        public void TriggerFullGameFlow()
        {
            PrepareScreenshotStart();
            StartCoroutine(StartFullGameFlowScreenshot());
        }

        /// <summary>
        /// Runs the home, map and match-3 flows one after another. Each of them ends with
        /// PrepareScreenshotEnd, which turns background running off, so PrepareScreenshotStart is
        /// called again before the next flow begins.
        /// </summary>
        private IEnumerator StartFullGameFlowScreenshot()
        {
            yield return StartCoroutine(StartHomeFlowScreenshot());
            PrepareScreenshotStart();
            yield return StartCoroutine(StartMapFlowScreenshot());
            PrepareScreenshotStart();
            yield return StartCoroutine(StartMatch3FlowScreenshot());
        }
        
        public void TriggerHomeFlow()
        {
            PrepareScreenshotStart();
            StartCoroutine(StartHomeFlowScreenshot());
        }

        public void TriggerMapFlow()
        {
            PrepareScreenshotStart();
            StartCoroutine(StartMapFlowScreenshot());
        }

        /// <summary>
        /// A filter of -1 means no filter. Any other value is a zero-based chapter or day index
        /// passed on to TakeMissionsScreenshot. OnScreenshotsBegin is called here because that
        /// coroutine does not call it.
        /// </summary>
        public void TriggerMissionScreenshots(int chapterFilter = -1, int dayFilter = -1)
        {
            OnScreenshotsBegin();
            StartCoroutine(TakeMissionsScreenshot(chapterFilter, dayFilter));
        }

        /// <summary>
        /// Takes the same filters as TriggerMissionScreenshots, but walks every mission step and
        /// narrative of each selected day through TakeDialogsScreenshot.
        /// </summary>
        public void TriggerDialogScreenshots(int chapterFilter = -1, int dayFilter = -1)
        {
            OnScreenshotsBegin();
            StartCoroutine(TakeDialogsScreenshot(chapterFilter, dayFilter));
        }

        /// <summary>
        /// Plays and captures one Fungus dialog object. TakeSingleDialogScreenshot then ends the
        /// run and reloads the map scene.
        /// </summary>
        public void TriggerDialogScreenshot(GameObject fungusAction)
        {
            OnScreenshotsBegin();
            StartCoroutine(TakeSingleDialogScreenshot(fungusAction));
        }

        public void TriggerMatch3Flow()
        {
            OnScreenshotsBegin();
            PrepareScreenshotStart();
            StartCoroutine(StartMatch3FlowScreenshot());
        }

        /// <summary>
        /// The stages folder is created relative to the working directory. DontDestroyOnLoad keeps
        /// this component alive because TakeStageScreenShot reloads the active scene once per
        /// stage.
        /// </summary>
        public void TriggerMatch3Stages()
        {
            PrepareScreenshotStart();
            string directoryStagePath = "Screenshots/Stages/";
            Directory.CreateDirectory(directoryStagePath);
            DontDestroyOnLoad(this);
            StartCoroutine(TakeStageScreenShot());
        }

        public void CaptureScreenshot(string screenshotName)
        {
            // Tinting comes first so that any truncated Text is already red when Unity grabs the
            // frame for the capture.
            TintOverflowingText();
            // For example, a run in a language named "English" writes "HomeScreen" to
            // Screenshots/English/HomeScreen.png.
            ScreenCapture.CaptureScreenshot(_directoryName + screenshotName + ".png");
        }

        /// <summary>
        /// Removes the specific popup or the active popup 
        /// </summary>
        /// <param name="popupGameObject">The popup to be removed if the parameter is used, otherwise the active popup will be removed</param>
        public void RemovePopup(GameObject popupGameObject = null)
        {
            // A specific popup is destroyed through TPApp.InstanceManager. Without one, every
            // popup is cleared. In both cases the screen stack is reset afterwards, so the next
            // popup opens on a clean stack.
            if (popupGameObject != null)
            {
                TPApp.InstanceManager.Destroy(popupGameObject);
            }
            else
            {
                ScreenManager.instance.DestroyAllPopups();
            }

            ScreenManager.instance.ResetStack();
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Prepares a run. It creates the per-language output folder, puts popups into screenshot
        /// mode, saves DOTween safe mode and then turns it on, and saves the current background-run
        /// option for OnScreenshotsEnd. It does not change runInBackground itself;
        /// PrepareScreenshotStart and Update do that.
        /// </summary>
        private void OnScreenshotsBegin()
        {
            _directoryName = "Screenshots/" + LocalizationManager.CurrentLanguage + "/";
            Directory.CreateDirectory(_directoryName);            

            // Static flag on PopupBase that stays set until OnScreenshotsEnd clears it.
            PopupBase.screenshotMode = true;
            _currentDOTweenSafeModeOption = DOTween.useSafeMode;
            DOTween.useSafeMode = true;            
            _currentRunInBackgroundOption = Application.runInBackground;

            _areScreenshotsRunning = true;
        }

        /// <summary>
        /// The flag is cleared first so that Update stops forcing background running before the
        /// saved option is restored. Flows that call PrepareScreenshotEnd afterwards still end with
        /// runInBackground set to false, whatever value was saved.
        /// </summary>
        private void OnScreenshotsEnd()
        {
            _areScreenshotsRunning = false;
            PopupBase.screenshotMode = false;
            DOTween.useSafeMode = _currentDOTweenSafeModeOption;
            Application.runInBackground  = _currentRunInBackgroundOption;
        }

        /// <summary>
        /// Pattern shared by most popup steps: show the popup, wait for the end of the frame so it
        /// has been drawn once, capture, then destroy that specific popup.
        /// </summary>
        private IEnumerator TakeHomeQuitGameScreenshot()
        {
            var quitGamePopup = HomeFlowController.instance.ShowQuitGamePopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("Home_QuitGamePopup");
            RemovePopup(quitGamePopup.gameObject);
        }

        private IEnumerator TakeHomeNotConnectedPopupScreenshot()
        {
            var notConnectedFacebookPopup = HomeFlowController.instance.ShowNotConnectedFacebookPopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("Home_NotConnectedFaceBookPopup");
            RemovePopup(notConnectedFacebookPopup.gameObject);
        }

        /// <summary>
        /// Home flow: the bare home screen first, then the quit-game and not-connected popups. It
        /// closes the run, resets timeScale to 1 and reloads the Home scene so the screen returns
        /// to its normal state.
        /// </summary>
        private IEnumerator StartHomeFlowScreenshot()
        {
            OnScreenshotsBegin();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("HomeScreen");
            yield return new WaitForEndOfFrame();
            yield return StartCoroutine(TakeHomeQuitGameScreenshot());
            yield return StartCoroutine(TakeHomeNotConnectedPopupScreenshot());
            OnScreenshotsEnd();
            PrepareScreenshotEnd();
            Time.timeScale = 1;
            SceneManager.LoadScene("Home");
        }

        /// <summary>
        /// These waits use WaitForSeconds and so scale with Time.timeScale. The screen is hidden
        /// and then force-finished after the capture so the flow can go on.
        /// </summary>
        private IEnumerator TakeLoadingScreenshot()
        {
            var loadingScreen = TPLoadingScreenManager.WaitScreen();
            yield return new WaitForSeconds(1);
            CaptureScreenshot("LoadingScreen");
            yield return new WaitForSeconds(1);
            loadingScreen.gameObject.SetActive(false);
            TPLoadingScreenManager.ForceFinish();
            yield return new WaitForSeconds(1);
        }

        private IEnumerator TakeMapQuitGameScreenshot()
        {
            var quitGamePopup = MapScreenFlowController.Instance.ShowQuitGamePopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("Map_QuitGamePopup");
            RemovePopup(quitGamePopup.gameObject);
        }

        /// <summary>
        /// Stage numbers run from 1 up to the total, inclusive. The current stage is updated before
        /// each popup opens, so a game with 3 stages writes PreGamePopup_1, PreGamePopup_2 and
        /// PreGamePopup_3.
        /// </summary>
        private IEnumerator TakePreGameScreenshot()
        {
            for (int stageIndex = 1; stageIndex <= TPSingleton<ProgressionController>.Instance.GetTotalNumberOfStages(); stageIndex++)
            {
                PlayerStatus.UpdateCurrentStage(stageIndex);
                var preGamePopup = ScreenManager.instance.ShowPopup("preGame");                           
                yield return new WaitForEndOfFrame();
                CaptureScreenshot("PreGamePopup_" + stageIndex);
                RemovePopup(preGamePopup.gameObject);
            }            
        }
        
        private IEnumerator TakeEnterYourNameScreenshot()
        {
            var enterYourNamePopup = MapScreenFlowController.Instance.ShowEnterYourNamePopUp();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("EnterYourNamePopup");
            RemovePopup(enterYourNamePopup.gameObject);
        }

        /// <summary>
        /// Captures the shop, then the success and failure feedback popups on top of it. Each
        /// feedback popup is removed before the next one opens, and the shop is removed last.
        /// </summary>
        private IEnumerator TakeShopScreenshot()
        {
            var shopPopup = ShopScreenFlow.instance.ShowShopPopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("ShopPopup");
            yield return new WaitForSeconds(1);
            var shopFeedbackPopupYes = ShopScreenFlow.instance.ShowShopFeedback(true, null);
            yield return new WaitForSeconds(1);
            CaptureScreenshot("ShopPopup_Feedback_PurchaseSuccesful");
            yield return new WaitForSeconds(1);
            RemovePopup(shopFeedbackPopupYes.gameObject);
            var shopFeedbackPopupNo = ShopScreenFlow.instance.ShowShopFeedback(false, null);
            yield return new WaitForSeconds(1);
            CaptureScreenshot("ShopPopup_Feedback_PurchaseFailure");
            yield return new WaitForSeconds(1);
            RemovePopup(shopFeedbackPopupNo.gameObject);
            RemovePopup(shopPopup.gameObject);
        }

        private IEnumerator TakeSettingsScreenshot()
        {
            var settingsPopup = SettingsScreenFlow.instance.ShowSettingsPopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("SettingsPopup");
            RemovePopup(settingsPopup.gameObject);
        }
        
        private IEnumerator TakeFacebookNotConnectedPopupScreenshot()
        {
            var notConnectedFacebookPopup = FacebookScreenFlow.instance.ShowFacebookNotConnectedPopup();
            yield return new WaitForSeconds(1);
            CaptureScreenshot("FacebookNotConnectedPopup");
            yield return new WaitForSeconds(1);
            RemovePopup(notConnectedFacebookPopup.gameObject);
        }

        /// <summary>
        /// The popup is not kept as a reference here, so RemovePopup is called without an argument
        /// and every open popup is cleared.
        /// </summary>
        private IEnumerator TakeIOSNotificationScreenshot()
        {
            LivesScreenFlow.instance.ShowIOSLocalNotificationPopUp();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("IOSNotificationPopup");
            RemovePopup();
        }

        private IEnumerator TakeFacebookConnectRewardPopupScreenshot()
        {
            var fbConnectRewardPopup = FacebookScreenFlow.instance.ShowFacebookConnectRewardPopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("FacebookConnectRewardPopup");
            RemovePopup(fbConnectRewardPopup.gameObject);
        }

        private IEnumerator TakeFacebookConnectRewardFeedbackPopupScreenshot()
        {
            var fbConnectRewardFeedbackPopup = FacebookScreenFlow.instance.ShowFacebookConnectRewardFeedbackPopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("FacebookConnectRewardFeedbackPopup");
            RemovePopup(fbConnectRewardFeedbackPopup.gameObject);
        }

        private IEnumerator TakeDailyRewardPopupScreenshot()
        {
            var dailyRewardPopup = MapScreenFlowController.Instance.ShowDailyReward();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("DailyRewardPopup");
            RemovePopup(dailyRewardPopup.gameObject);
        }

        /// <summary>
        /// Changes lives by -5, then +2, then +5, which is a cumulative change of -5, -3 and +2
        /// from the starting count, with whatever limits LivesManager applies. The popup is
        /// reopened after each change so it shows the new count. The "QA" argument is passed on to
        /// IncreaseLives with each change.
        /// </summary>
        private IEnumerator TakeRefillLivesScreenshot()
        {
            LivesManager.instance.IncreaseLives(-5, "QA");
            LivesScreenFlow.instance.ShowRefillLivesPopup(false);
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("RefillLivesPopup_0_NoMoreLives");
            RemovePopup();

            LivesManager.instance.IncreaseLives(2, "QA");
            yield return new WaitForEndOfFrame();
            LivesScreenFlow.instance.ShowRefillLivesPopup(false);
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("RefillLivesPopup_1_NLives");
            RemovePopup();

            LivesManager.instance.IncreaseLives(5, "QA");
            LivesScreenFlow.instance.ShowRefillLivesPopup(false);
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("RefillLivesPopup_2_FullLife");
            RemovePopup();
        }

        private IEnumerator TakeFacebookAskLivesScreenshot()
        {
            var fbAskLivesPopup = FacebookScreenFlow.instance.ShowFacebookAskLivesPopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("FacebookAskLivesPopup");
            RemovePopup(fbAskLivesPopup.gameObject);
        }

        /// <summary>
        /// The inbox popup is removed before the overflow banner is shown, so each capture contains
        /// only one of them.
        /// </summary>
        private IEnumerator TakeFacebookLivesInboxScreenshot()
        {
            var fbLivesInboxPopup = FacebookScreenFlow.instance.ShowFacebookLivesInboxPopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("FacebookLivesInboxPopup");
            RemovePopup(fbLivesInboxPopup.gameObject);
            var fbLivesOverflowBanner = FacebookScreenFlow.instance.ShowFacebookLivesOverflowBanner();
            yield return new WaitForEndOfFrame();            
            CaptureScreenshot("FacebookLivesOverflowBanner");
            yield return new WaitForEndOfFrame();            
            RemovePopup(fbLivesOverflowBanner.gameObject);
        }

        private IEnumerator TakePreGameBoostersScreenshot()
        {
            // Enum.GetValues returns the values in order of their underlying numbers. NONE and ALL
            // are skipped, so one popup is captured for each real pre-game booster.
            foreach (BoosterInfo.PreGameBoosters booster in Enum.GetValues(typeof(BoosterInfo.PreGameBoosters)))
            {
                if (booster == BoosterInfo.PreGameBoosters.NONE || booster == BoosterInfo.PreGameBoosters.ALL)
                {
                    continue;
                }

                var notEnoughBoosterPopup = PreGameScreenFlow.instance.ShowNotEnoughBoosterPopup(booster, null, null, PreGameContext.PreGame);
                yield return new WaitForEndOfFrame();
                CaptureScreenshot("NotEnoughPreGameBoosterPopup_" + booster);
                RemovePopup(notEnoughBoosterPopup.gameObject);                
            }
        }

        private IEnumerator TakeBundleOfferScreenshot()
        {
            // Every configured offer is forced into the same bundle popup in turn. The counter is
            // added to the file name so that two configs sharing a bundleID do not write the same
            // file.
            List<ModularBundleConfig> bundleOffers = ModularBundleManager.instance.GetAllConfiguredOffers();
            int counter = 0;
            foreach (ModularBundleConfig bundleConfig in bundleOffers)
            {
                var bundleOfferPopup = MapScreenFlowController.Instance.ShowCurrentModularBundleOffered();
                bundleOfferPopup.DebugForceBundle(bundleConfig);
                yield return new WaitForEndOfFrame();
                CaptureScreenshot("BundleOfferPopup_" + bundleConfig.bundleID + "_" + counter);
                RemovePopup(bundleOfferPopup.gameObject);
                counter ++;
            }       
        }

        /// <summary>
        /// Captures three popups in sequence: rewarded video, reward and watch-whole-video. An
        /// extra frame after each removal lets the next popup open on a cleared stack.
        /// </summary>
        private IEnumerator TakeVideoAdScreenshot()
        {
            var rewardedVideo = MapScreenFlowController.Instance.ShowRewardedVidePopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("MapRewardedVideoPopup");
            RemovePopup(rewardedVideo.gameObject);
            yield return new WaitForEndOfFrame();
            var rewardPopup = MapScreenFlowController.Instance.ShowRewardPopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("MapRewardPopup");
            RemovePopup(rewardPopup.gameObject);
            yield return new WaitForEndOfFrame();
            var watchWhole = MapScreenFlowController.Instance.ShowWatchVideoPopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("MapWatchWholeVideo");
            RemovePopup(watchWhole.gameObject);
        }

        private IEnumerator TakeNotEnoughShellsScreenshot()
        {
            var notEnoughShellsPopup = MapScreenFlowController.Instance.ShowNotEnoughShellsPopup();
            yield return new WaitForEndOfFrame();            
            CaptureScreenshot("NotEnoughShellsPopup");            
            RemovePopup(notEnoughShellsPopup.gameObject);
        }

        /// <summary>
        /// For every mission of the chapters and days that pass the filters, this writes player
        /// status so the mission is the only active one, rebuilds MissionManager and captures the
        /// mission tablet. For example, chapterFilter 1 with dayFilter -1 captures every day of
        /// chapter index 1 only, and dayFilter 0 alone takes day index 0 of every chapter.
        /// </summary>
        private IEnumerator TakeMissionsScreenshot(int chapterFilter = -1, int dayFilter = -1)
        {
            // The story config is read once, before the MissionManager instances are replaced
            // inside the loop.
            StoryConfig storyConfig = MissionManager.Instance.StoryConfig;            

            // The city-building HUD component is destroyed for the whole run, so its UI is not in
            // the mission captures.
            Destroy(CityBuildingHUDController.instance);

            // Game time runs five times faster, so the WaitForSeconds(0.5f) below passes after
            // about 0.1 real seconds.
            Time.timeScale = 5;
            for (int chapterIndex = 0; chapterIndex < storyConfig.chapters.Count; chapterIndex++)
            {
                if (chapterFilter != -1 && chapterFilter != chapterIndex)
                {
                    continue;
                }

                ChapterConfig chapter = storyConfig.chapters[chapterIndex];

                for (int dayIndex = 0; dayIndex < chapter.days.Count; dayIndex++)
                {
                    if (dayFilter != -1 && dayFilter != dayIndex)
                    {
                        continue;
                    }

                    DayConfig day = chapter.days[dayIndex];

                    foreach (MissionConfig mission in day.missions)
                    {                         
                        // Active-mission entry in the form "<id>=0/1", given to SetActiveMissions.
                        string currentMission = mission.id + "=0/1";

                        PlayerStatus.SetCurrentDay(dayIndex);
                        PlayerStatus.SetCurrentChapter(chapterIndex);
                        PlayerStatus.SetActiveMissions(currentMission);

                        // The current MissionManager component is destroyed and a new one is added
                        // on a fresh GameObject, so the tablet is built from the day, chapter and
                        // mission written just above.
                        Destroy(MissionManager.Instance);
                        GameObject missionManager = new GameObject();
                        missionManager.AddComponent<MissionManager>();

                        var missionTabletPopup = MapScreenFlowController.Instance.ShowMissionTabletPopup();                           
                        yield return new WaitForSeconds(0.5f);
                        CaptureScreenshot("MissionTabletPopup_" + mission.id);
                        RemovePopup(missionTabletPopup.gameObject);

                    }
                }
            }

            // Restores normal speed, ends the run and reloads the map scene.
            Time.timeScale = 1;
            OnScreenshotsEnd();
            SceneManager.LoadScene("MapScene");
        }

        /// <summary>
        /// The initial one-second wait gives the scene time to settle before
        /// MissionManager.Instance.StoryConfig is read. The same filters as TakeMissionsScreenshot
        /// choose the chapters and days.
        /// </summary>
        private IEnumerator TakeDialogsScreenshot(int chapterFilter = -1, int dayFilter = -1)
        {
            yield return new WaitForSeconds(1);
            StoryConfig storyConfig = MissionManager.Instance.StoryConfig;
            for (int chapterIndex = 0; chapterIndex < storyConfig.chapters.Count; chapterIndex++)
            {
                if (chapterFilter != -1 && chapterFilter != chapterIndex)
                {
                    continue;
                }

                ChapterConfig chapter = storyConfig.chapters[chapterIndex];

                for (int dayIndex = 0; dayIndex < chapter.days.Count; dayIndex++)
                {
                    if (dayFilter != -1 && dayFilter != dayIndex)
                    {
                        continue;
                    }

                    DayConfig day = chapter.days[dayIndex];

                    foreach (MissionConfig mission in day.missions)
                    {
                        foreach (MissionStep step in mission.steps)
                        {                            
                            // Steps that have no Fungus action are logged with their chapter, day,
                            // mission and step, and skipped.
                            if (step.fungusAction != null)
                            {
                                // Yielding the IEnumerator makes this coroutine wait until that
                                // dialog has been fully captured before moving to the next one.
                                yield return TakeDialogScreenshot(step.fungusAction);
                            }
                            else
                            {
                                FenleLix.LogError(chapter + " " + day + " " + mission.id + " " + mission.name + " " + step.description);
                            }           
                        }
                    }

                    // After the missions of a day, its narratives are captured the same way, with
                    // the same logging for ones that have no Fungus action.
                    foreach (NarrativeConfig narrative in day.narratives)
                    {                        
                        if (narrative.fungusAction != null)
                        {
                            yield return TakeDialogScreenshot(narrative.fungusAction);
                        }
                        else
                        {
                            FenleLix.LogError(chapter + " " + day + " " + narrative.id + " " + narrative.name);
                        }      
                    }
                }
            }

            yield return null;
            OnScreenshotsEnd();
            SceneManager.LoadScene("MapScene");
        }

        /// <summary>
        /// Waits one scaled second so the scene can settle, captures the given dialog, then ends
        /// the run and reloads the map scene.
        /// </summary>
        private IEnumerator TakeSingleDialogScreenshot(GameObject fungusDialog)
        {
            yield return new WaitForSeconds(1);
            yield return TakeDialogScreenshot(fungusDialog);
            OnScreenshotsEnd();
            SceneManager.LoadScene("MapScene");
        }

        /// <summary>
        /// Plays each Block of the dialog's Flowchart on a freshly loaded dialog and steps through
        /// its commands one at a time. It captures on every Say and NewDay command. The counter is
        /// not reset between blocks, so the file numbers keep rising across one dialog object.
        /// </summary>
        private IEnumerator TakeDialogScreenshot(GameObject fungusAction)
        {
            // Game time runs ten times faster for the dialog. This is why the waits in the loop
            // use real time.
            Time.timeScale = 10;

            Flowchart flowchart = fungusAction.GetComponentInChildren<Flowchart>();

            // The block list comes from the Flowchart found under the passed object, and each
            // block's name is used to find the matching block on the loaded copy.
            List<Block> dialogBlocks = new List<Block>(flowchart.GetComponents<Block>());

            int dialogCounter = 0;
            foreach (Block block in dialogBlocks)
            {
            	Debug.Log(block.BlockName);

                // The dialog is loaded again for every block, so each block starts from a new
                // copy.
                DialogManager.LoadDialogAndPlay(fungusAction);
                Dialog currentDialog = DialogManager.instance.CurrentlyLoadedDialog;

                // temporarily removing Writer and WriterAudio so that we don't have to wait for the dialog text to be typed out 
                currentDialog.GetComponentInChildren<Writer>().enabled = false;
                currentDialog.GetComponentInChildren<WriterAudio>().enabled = false;

                // Later lookups use the Flowchart of the loaded copy. Stopping all its blocks ends
                // anything it started by itself, so only the named block runs.
                flowchart = currentDialog.GetComponentInChildren<Flowchart>();
                flowchart.StopAllBlocks();

                Block blockInstance = flowchart.FindBlock(block.BlockName);
                blockInstance.StartExecution();
                
                // Magenta is the fallback when the passed object has no SayDialog.
                // ResetTextsDefaultColor then sets red text to magenta.
                Color defaultTextColor = Color.magenta;
                var sayDialog = fungusAction.GetComponentInChildren<SayDialog>();
                if (sayDialog != null)
                {
                    defaultTextColor = sayDialog.StoryText.color;
                }

                // The loop continues until the loaded Flowchart is destroyed, using Unity's null
                // check for destroyed objects. Each pass handles the active command of the first
                // executing block.
                while (flowchart != null)
                {
                    var activeCommand = flowchart.GetExecutingBlocks()[0].ActiveCommand;

                    if (activeCommand is Say)
                    {
                        // Real-time waits are used because timeScale is 10. WaitForSeconds(0.3f)
                        // would pass after only 0.03 real seconds.
                        yield return new WaitForSecondsRealtime(0.3f);
                        CaptureScreenshot("Dialog_" + fungusAction.name + "_" + block.BlockName + "_" + dialogCounter);
                        dialogCounter++;                        
                    }
                    // New day command doesn't trigger the animation to show the day correctly, forcing it to trigger here 
                    else if (activeCommand is NewDay)
                    {
                        // Waits three real seconds for the day display, captures it, and then ends
                        // the day animation by invoking its finished event.
                        yield return new WaitForSecondsRealtime(3);
                        CaptureScreenshot("Dialog_" + fungusAction.name + "_" + block.BlockName + "_" + dialogCounter);
                        yield return new WaitForSecondsRealtime(0.3f);
                        ((NewDay)activeCommand).newDayEffect.OnAnimationFinished.Invoke();
                        yield return new WaitForSecondsRealtime(0.3f);
                        dialogCounter++;                        
                    }

                    // The command is only moved on after a frame has been drawn. Tint from the
                    // last capture is then cleared so it does not carry into the next screenshot.
                    yield return new WaitForEndOfFrame();
                    activeCommand.Continue();
                    yield return new WaitForEndOfFrame();

                    ResetTextsDefaultColor(defaultTextColor);
                }
            }

            // Normal speed is restored once every block has been played.
            Time.timeScale = 1;
        }

        /// <summary>
        /// Map flow: captures the scene itself, then each popup in a fixed order.
        /// TakeRefillLivesScreenshot runs twice and writes the same three file names both times.
        /// The flow then closes the run and reloads the map scene.
        /// </summary>
        private IEnumerator StartMapFlowScreenshot()
        {
            OnScreenshotsBegin();
            CaptureScreenshot("MapScene");
            yield return new WaitForEndOfFrame();
            yield return StartCoroutine(TakeLoadingScreenshot());
            yield return StartCoroutine(TakeMapQuitGameScreenshot());
            yield return StartCoroutine(TakeEnterYourNameScreenshot());
            yield return StartCoroutine(TakeSettingsScreenshot());
            yield return StartCoroutine(TakeFacebookNotConnectedPopupScreenshot());
            yield return StartCoroutine(TakeFacebookConnectRewardPopupScreenshot());
            yield return StartCoroutine(TakeFacebookConnectRewardFeedbackPopupScreenshot());
            yield return StartCoroutine(TakeShopScreenshot());
            yield return StartCoroutine(TakeRefillLivesScreenshot());
            yield return StartCoroutine(TakeIOSNotificationScreenshot());
            yield return StartCoroutine(TakeBundleOfferScreenshot());
            yield return StartCoroutine(TakeVideoAdScreenshot());
            yield return StartCoroutine(TakeRefillLivesScreenshot());
            yield return StartCoroutine(TakeFacebookAskLivesScreenshot());
            yield return StartCoroutine(TakeFacebookLivesInboxScreenshot());
            yield return StartCoroutine(TakePreGameBoostersScreenshot());
            yield return StartCoroutine(TakePreGameScreenshot());            
            yield return StartCoroutine(TakeNotEnoughShellsScreenshot());            
            yield return StartCoroutine(TakeDailyRewardPopupScreenshot());
            OnScreenshotsEnd();
            PrepareScreenshotEnd();
            SceneManager.LoadScene("MapScene");
        }

        /// <summary>
        /// The loop turns the integers 0 to 18 into TutorialType values, giving 19 captures named
        /// Match3_Tutorial_0 to Match3_Tutorial_18.
        /// </summary>
        private IEnumerator TakeTutorialScreenshots()
        {
            for (int tutorial = 0; tutorial < 19; tutorial++)
            {
                var tutorialPopup = Match3ScreenFlowController.instance.ShowTutorialPopup((Match3TutorialPopup.TutorialType)tutorial);
                yield return new WaitForEndOfFrame();
                CaptureScreenshot("Match3_Tutorial_" + tutorial);
                RemovePopup(tutorialPopup.gameObject);
            }
        }

        private IEnumerator TakeInGameBoostersScreenshot()
        {
            // Every in-game booster except NONE gets its own not-enough-booster popup.
            foreach (BoosterInfo.InGameBoosters booster in Enum.GetValues(typeof(BoosterInfo.InGameBoosters)))
            {
                if (booster == BoosterInfo.InGameBoosters.NONE)
                {
                    continue;
                }

                var notEnoughBoosterPopup = Match3ScreenFlowController.instance.ShowNotEnoughInGameBoosterPopup(booster);
                yield return new WaitForEndOfFrame();
                CaptureScreenshot("NotEnoughInGameBoosterPopup_" + booster);
                RemovePopup(notEnoughBoosterPopup.gameObject);
            }
        }

        private IEnumerator TakeGiveUpScreenshot()
        {
            // Time.timeScale is saved here and written back at the end, so any change made while
            // the popup is open does not leak into later steps.
            var timeScale = Time.timeScale;

            var popup = Match3ScreenFlowController.instance.ShowGiveUpPopup();
            yield return new WaitForSecondsRealtime(1);
            CaptureScreenshot("GiveUp");
            yield return new WaitForEndOfFrame();
            RemovePopup(popup.gameObject);

            Time.timeScale = timeScale;
        }

        /// <summary>
        /// Captures the out-of-moves popup twice. The first capture is taken with the tries counter
        /// reset, and the second after ten increments, which makes the special-offer variant
        /// appear. The loop at the end adds the saved count on top of those ten, so a starting
        /// count of 3 ends at 13.
        /// </summary>
        private IEnumerator TakeOutOfMovesPopupScreenshot()
        {
            var initialNumberOfTries = PlayerStatus.GetNumberOfTimesOnActualLevel();
            PlayerStatus.ResetNumberOfTimesOnActualLevel();
            OutOfMovesPopUp outOfMovesPopup = Match3ScreenFlowController.instance.ShowOutOfMovesPopup();
            yield return new WaitForSecondsRealtime(1);
            CaptureScreenshot("OutOfMoves_Regular");
            yield return new WaitForEndOfFrame();
            // HideConcierge is called before the popup is removed, and the same call is made at
            // the end of every match-3 popup and banner step.
            Match3ScreenFlowController.instance.HideConcierge();
            RemovePopup(outOfMovesPopup.gameObject);

            for (int i = 0; i < 10; i++)
            { 
                PlayerStatus.IncrementNumberOfTimesOnActualLevel();
            }

            yield return new WaitForSecondsRealtime(2);

            outOfMovesPopup = Match3ScreenFlowController.instance.ShowOutOfMovesPopup();
            yield return new WaitForSecondsRealtime(1); 
            CaptureScreenshot("OutOfMoves_SpecialOffer");
            yield return new WaitForEndOfFrame();
            Match3ScreenFlowController.instance.HideConcierge();
            RemovePopup(outOfMovesPopup.gameObject);

            for (int i = 0; i < initialNumberOfTries; i++)
            {
                PlayerStatus.IncrementNumberOfTimesOnActualLevel();
            }
        }

        /// <summary>
        /// The game-over popup has its reward-video option turned on before capture, so the capture
        /// includes it.
        /// </summary>
        private IEnumerator TakeGameOverScreenshot()
        {        
            var gameOverPopup = Match3ScreenFlowController.instance.ShowGameOverPopup();
            gameOverPopup.EnableRewardVideoOption(true);
            yield return new WaitForSecondsRealtime(1);
            CaptureScreenshot("GameOver");
            yield return new WaitForEndOfFrame();
            Match3ScreenFlowController.instance.HideConcierge();
            RemovePopup(gameOverPopup.gameObject);
        }

        private IEnumerator TakeWatchWholeVideoPopup()
        {            
            var watchWholeVideoPopup = Match3ScreenFlowController.instance.ShowWatchVideoPopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("WatchWholeVideoPopup");
            yield return new WaitForEndOfFrame();
            RemovePopup(watchWholeVideoPopup.gameObject);
        }

        private IEnumerator TakeOutOfMovesBannerScreenshot()
        {             
            // The banner is opened as the out-of-moves end of game, with a null first argument.
            var banner = Match3ScreenFlowController.instance.ShowGameOverBanner(null, Match3ScreenFlowController.EndGameType.OUT_OF_MOVES);
            yield return new WaitForSecondsRealtime(1);
            CaptureScreenshot("GameOverBanner");
            yield return new WaitForEndOfFrame();
            Match3ScreenFlowController.instance.HideConcierge();
            RemovePopup(banner.gameObject);
        }

        private IEnumerator TakeGoalsCompletedBannerScreenshot()
        {
            var banner = Match3ScreenFlowController.instance.ShowGoalsCompletedBanner(null);
            yield return new WaitForSecondsRealtime(1);
            CaptureScreenshot("GoalsCompletedBanner");
            yield return new WaitForEndOfFrame();
            Match3ScreenFlowController.instance.HideConcierge();
            RemovePopup(banner.gameObject);
        }

        private IEnumerator TakePostBonusPopupScreenshot()
        {
            // The post-bonus popup is opened by its ScreenManager key and then removed like a
            // banner.
            var banner = ScreenManager.instance.ShowPopup("postBonus");
            yield return new WaitForSecondsRealtime(1);
            CaptureScreenshot("PostBonusPopup");
            yield return new WaitForEndOfFrame();
            Match3ScreenFlowController.instance.HideConcierge();
            RemovePopup(banner.gameObject);
        }

        /// <summary>
        /// Walks the stages from the player's current stage index to the end of the progression
        /// config. For each one it sets that stage as current, reloads the active scene, and
        /// captures the new board.
        /// </summary>
        private IEnumerator TakeStageScreenShot()
        {            
            ProgressionConfig progressionConfig = Resources.Load<ProgressionConfig>(Utils.MergePath("Configs/Match3/Progression", "ProgressionConfig"));
            List<StageConfig> stages = progressionConfig.stages;

            int stagesCount = stages.Count;

            for (int i = PlayerStatus.GetCurrentStageIndex(); i < stagesCount; i++)
            {
                StageConfig stage = stages[i];
                // The stage name is stored in PlayerPrefs and the index is passed one-based, so
                // list index 0 becomes stage 1.
                PlayerPrefs.SetString("currentStage", stage.name);
                ProgressionController.SetCurrentStageIndex(i + 1);
                var scene = SceneManager.GetActiveScene();
                // The scene reloads with the new stage. The coroutine keeps running because
                // TriggerMatch3Stages marked this component DontDestroyOnLoad.
                SceneManager.LoadScene(scene.name);
                yield return new WaitForSecondsRealtime(0.1f);
                // The file name counts from one and includes the stage name, so index 0 with stage
                // "A" gives Stage_1_A. It is still placed after _directoryName by
                // CaptureScreenshot.
                CaptureScreenshot("Screenshots/Stages/Stage_" + (i + 1) + "_" + stage.name);
                yield return new WaitForEndOfFrame();
            }
            PrepareScreenshotEnd();
        }

        /// <summary>
        /// Captures the suggestion popup for three boosters: line/area, more moves and rainbow.
        /// </summary>
        private IEnumerator TakeSuggestionBoosterScreenshot()
        {
            var suggestionBoosterPopupLineAreaBooster = Match3ScreenFlowController.instance.ShowSuggestionBoosterPopup(BoosterHint.BoosterPossible.LINEAREABOOSTER);
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("Home_SuggestionBoosterPopupLineAreaBooster");
            RemovePopup(suggestionBoosterPopupLineAreaBooster.gameObject);

            var suggestionBoosterPopupMoreMoves = Match3ScreenFlowController.instance.ShowSuggestionBoosterPopup(BoosterHint.BoosterPossible.MOREMOVES);
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("Home_SuggestionBoosterPopupMoreMoves");
            RemovePopup(suggestionBoosterPopupMoreMoves.gameObject);

            var suggestionBoosterPopupRainbow = Match3ScreenFlowController.instance.ShowSuggestionBoosterPopup(BoosterHint.BoosterPossible.RAINBOW);
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("Home_SuggestionBoosterPopupRainbow");
            RemovePopup(suggestionBoosterPopupRainbow.gameObject);
        }

        /// <summary>
        /// Match-3 flow: captures the board, then each popup in order. It closes the run, resets
        /// timeScale and reloads the Match3 scene.
        /// </summary>
        private IEnumerator StartMatch3FlowScreenshot()
        {
            OnScreenshotsBegin();
            CaptureScreenshot("Match3Scene");
            yield return new WaitForEndOfFrame();
            yield return StartCoroutine(TakeSuggestionBoosterScreenshot());
            yield return StartCoroutine(TakeTutorialScreenshots());
            yield return StartCoroutine(TakeInGameBoostersScreenshot());
            yield return StartCoroutine(TakeGiveUpScreenshot());
            yield return StartCoroutine(TakeOutOfMovesPopupScreenshot());            
            yield return StartCoroutine(TakeGoalsCompletedBannerScreenshot());
            yield return StartCoroutine(TakeOutOfMovesBannerScreenshot());
            yield return StartCoroutine(TakePostBonusPopupScreenshot());            
            yield return StartCoroutine(TakeGameOverScreenshot());
            yield return StartCoroutine(TakeWatchWholeVideoPopup());
            OnScreenshotsEnd();
            PrepareScreenshotEnd();
            Time.timeScale = 1;
            SceneManager.LoadScene("Match3");            
        }

        /// <summary>
        /// Update also forces background running while a run is active, but this call turns it on
        /// before the first coroutine frame.
        /// </summary>
        private void PrepareScreenshotStart()
        {
            Application.runInBackground = true;
        }

        /// <summary>
        /// Update stops forcing background running only after OnScreenshotsEnd has cleared the
        /// flag. Until then, Update would set it back to true on the next frame.
        /// </summary>
        private void PrepareScreenshotEnd()
        {
            Application.runInBackground = false;
        }

        /// <summary>
        /// Turns red every Text found in the scene whose generator shows fewer characters than the
        /// string holds. For example, 20 visible characters of a 25-character string means 5 are
        /// cut off.
        /// </summary>
        private void TintOverflowingText()
        {
            Text[] texts = FindObjectsOfType(typeof(Text)) as Text[];
            foreach (Text text in texts)
            {
                if (text.cachedTextGenerator.characterCountVisible < text.text.Length)
                {
                    text.color = Color.red;
                }
            }
        }

        /// <summary>
        /// Sets every Text that is exactly Color.red to the given colour. This includes Text that
        /// was red before any tinting.
        /// </summary>
        private void ResetTextsDefaultColor(Color defaultColor)
        {
            Text[] texts = FindObjectsOfType(typeof(Text)) as Text[];
            foreach (Text text in texts)
            {
                if (text.color.Equals(Color.red))
                {
                    text.color = defaultColor;
                }
            }
        }

        /// <summary>
        /// Special-event flow: captures the event screen, loading screen and event popups. It then
        /// re-enables the event HUD, closes the run, unlocks touch input and resets timeScale,
        /// without loading a new scene.
        /// </summary>
        private IEnumerator StartSpecialEventFlowScreenshot()
        {
            OnScreenshotsBegin();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("ParallelEvent");
            yield return new WaitForEndOfFrame();
            yield return StartCoroutine(TakeLoadingScreenshot());
            yield return StartCoroutine(TakeSpecialEventRewardScreenshot());
            yield return StartCoroutine(TakePreGameScreenshot());
            yield return StartCoroutine(TakeSpecialEventInfoScreenshot());
            yield return StartCoroutine(TakeSpecialEventStartedScreenshot());
            yield return StartCoroutine(TakeSpecialEventEndedScreenshot());
            ParallelProgressionHUDController.instance.EnableHUD();
            OnScreenshotsEnd();
            PrepareScreenshotEnd();
            TPTouchLocker.UnlockScreen();            
            Time.timeScale = 1;
        }

        private IEnumerator TakeSpecialEventRewardScreenshot()
        {
            var rewardPopup = ParallelProgressionScreenFlow.instance.ShowRewardInfo();            
            yield return new WaitForEndOfFrame();            
            CaptureScreenshot("SpecialEventRewardPopup");            
            RemovePopup(rewardPopup.gameObject);
        }

        private IEnumerator TakeSpecialEventInfoScreenshot()
        {
            var infoPopup = ParallelProgressionScreenFlow.instance.ShowInfoPopup();
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("SpecialEventInfoPopup");
            RemovePopup(infoPopup.gameObject);
        }

        private IEnumerator TakeSpecialEventStartedScreenshot()
        {            
            ParallelProgressionEventManager eventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;

            // The event's start-popup config is added to ScreenManager only when it is not already
            // there. This is needed because the popup is opened by name on the next step.
            ScreenConfig eventStartPopupConfig = eventManager.dlc.GetEventStartPopupConfig();
            if (!ScreenManager.instance.HasConfig(eventStartPopupConfig))
            {
                ScreenManager.instance.AddConfig(eventStartPopupConfig);
            }

            var eventStartPopup = ScreenManager.instance.ShowPopup("parallelEventStartPopup");
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("SpecialEventStartedPopup");
            RemovePopup(eventStartPopup.gameObject);
        }

        private IEnumerator TakeSpecialEventEndedScreenshot()
        {
            ParallelProgressionEventManager eventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;

            // Same config check for the end-of-event popup before it is opened by its key.
            ScreenConfig endOfEventPopupConfig = eventManager.dlc.GetEndOfEventPopupConfig();
            if (!ScreenManager.instance.HasConfig(endOfEventPopupConfig))
            {
                ScreenManager.instance.AddConfig(endOfEventPopupConfig);
            }

            var endOfEventPopup = ScreenManager.instance.ShowPopup("parallelProgressionEndOfEvent");
            yield return new WaitForEndOfFrame();
            CaptureScreenshot("SpecialEventEndedPopup");
            RemovePopup(endOfEventPopup.gameObject);
        }

        /// <summary>
        /// Forces background running every frame during a run, so captures keep going even if
        /// something else turns it off while the window is unfocused.
        /// </summary>
        private void Update()
        {
            if (_areScreenshotsRunning)
            {
                Application.runInBackground = true;
            }
        }
        #endregion
    }
}
