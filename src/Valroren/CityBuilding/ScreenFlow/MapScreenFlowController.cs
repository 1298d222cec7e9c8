/*
 * Acts as the map scene's entry point for showing popups and for wiring map-level flows. On Awake
 * it registers itself as the shared instance, resets touch, audio, back key and lost-stage state,
 * and builds the fake home, customization tutorial and customization flows, hooking the tutorial
 * to mission events. Start plays the map music loop, keeps its handle for pausing during video ads
 * and stopping on destroy, and schedules the rating and lives popups. The remaining public methods
 * show popups through ScreenManager by id, often skipping the call when that popup is already
 * shown.
 */
using System;
using System.Linq;
using Match3;
using DG.Tweening;
using ModularBundle;
using Valroren.DailyReward;
using Valroren.ScreenFlow;
using FendaDex;
using FendaDex.Analytics;
using UnityEngine;
using UnityEngine.Serialization;
using CityBuilding;
using TouchScript;
using FendaDex.Localization;
using FendaDex.Persistence; 
using CityBuilding.Narrative;
using UnityEngine.UI;

namespace Valroren.CityBuilding.ScreenFlow
{
    public class MapScreenFlowController : MonoBehaviour
    {
        private static MapScreenFlowController _instance;

        /// <summary>
        /// Popup ids passed to ScreenManager to show popups; GetShownPopup with the same id tells
        /// whether one is already open.
        /// </summary>
        public const string ENTER_YOUR_NAME_POPUP_ID = "enterYourNamePopup";
        public const string NOT_ENOUGH_SHELLS_POPUP_ID = "notEnoughShellsPopup";
        public const string MISSION_TABLET_POPUP_ID = "missionTabletPopup";
        public const string REWARDED_VIDEO_POPUP_ID = "rewardedVideoPopup";
        public const string REWARD_FEEDBACK_POPUP_ID = "rewardFeedbackPopup";
        public const string WATCH_WHOLE_VIDEO_POPUP_ID = "watchWholeVideoPopup";
        public const string MODULAR_BUNDLE_POPUP_ID = "modularBundlePopup"; 
        public const string MODULAR_BUNDLE_FEEDBACK_POPUP_ID = "modularBundleFeedbackPopup";
        public const string END_OF_MVP_POPUP_ID = "endOfMVPPopup";
        public const string QUIT_GAME_POPUP_ID = "quitGamePopup";
        public const string DAILY_REWARD_POPUP_ID = "dailyRewardPopup";

        /// <summary>
        /// Created in Init, so it is set only once Awake has run.
        /// </summary>
        public FakeHomeScreenFlow FakeHomeScreenFlow;

        [FormerlySerializedAs("loadingScreenPrefab")]
        public LoadingScreen LoadingScreenPrefab;

        [FormerlySerializedAs("loadingTime")]
        public float LoadingTime = 3f;

        private const string PLAYER_BOUGHT_GAME_BOOSTER_LOCATION = "kPlayerBought";

        public CustomizationFlow CustomizationFlow;

        CustomizationTutorialFlow customizationTutorialFlow;

        /// <summary>
        /// When no instance exists, a new GameObject with this component is created. AddComponent
        /// runs Awake right away on an active object, so Init assigns Instance through the setter
        /// before the getter stores the same component.
        /// </summary>
        public static MapScreenFlowController Instance
        {
            get
            {
                if(_instance == null) {
                    GameObject go = new GameObject("MapScreenFlowController");
                    _instance = go.AddComponent<MapScreenFlowController>();
                    if (_instance == null)
                    {
                        FenleLix.LogError("MapScreenFlowController: is null!");
                    }
                }
                return _instance;
            }

            // A second assignment is rejected with an error and the first instance is kept; Init
            // on the rejected object still carries on with the rest of its setup.
            set
            {
                if (_instance != null)
                {
                    FenleLix.LogError("MapScreenFlowController: Should not create another instance");
                    return;
                }
                _instance = value;
            }
        }


        public EnterYourNamePopUp ShowEnterYourNamePopUp()
        {
            EnterYourNamePopUp popUp = ScreenManager.instance.ShowPopup<EnterYourNamePopUp>(ENTER_YOUR_NAME_POPUP_ID);

            return popUp;
        }

        public void ShowPreGame()
        {
            // Order matters: a player who finished the match-3 content gets the end game popup
            // even with lives left; otherwise lives decide between the pre-game popup and the
            // lives popup.
            if (PlayerStatus.GetPlayerFinishedMatch3())
            {
                ShowEndGamePopup();
            }
            else if (PlayerStatus.GetCurrentLives() > 0)
            {
                PreGameScreenFlow.instance.ShowPreGamePopup();
            }
            else
            {
                LivesScreenFlow.instance.ShowLivesPopup(false);
            }
        }

        public ShopPopup ShowShopPopup(Action doOnHide = null)
        {
            ShopPopup shopPopUp = ShopScreenFlow.instance.ShowShopPopup(doOnHide);

            return shopPopUp;
        }

        public void ShowShop()
        {
            ShowShopPopup();
        }

        public void HideShop()
        {
            // Hides the popup registered under "shop" if it is shown, and does nothing otherwise.
            TPScreenBase shopPopup = ScreenManager.instance.GetShownPopup("shop");
            if(shopPopup != null)
            {
                shopPopup.Hide();
            }
        }
        public MissionTabletPopup ShowMissionTabletPopup()
        {
            MissionTabletPopup missionPopup = ScreenManager.instance.ShowPopup<MissionTabletPopup>(MISSION_TABLET_POPUP_ID);
            if (missionPopup == null)
            {
                FenleLix.LogError("MapScreenFlowController: Mission Tablet popup is null!");
            } 
            // When the tablet begins to hide while a dialog is about to play, the HUD is disabled.
            missionPopup.OnBeginHide += delegate
            {
                if (DialogManager.instance.WillPlay)
                {
                    CityBuildingHUDController.instance.DisableHUD();
                }
            };
            return missionPopup;

        } 

        public void ShowMissionTablet()
        {
            // A finished story shows the end game popup instead, and an already open tablet is not
            // opened again.
            if (MissionManager.GetPlayerFinishedStory())
            {
                ShowEndGamePopup();
            }
            else if (ScreenManager.instance.GetShownPopup(MISSION_TABLET_POPUP_ID) == null)
            {
                ShowMissionTabletPopup();
            } 
        }

        public NotEnoughShellsPopUp ShowNotEnoughShellsPopup()
        {
            NotEnoughShellsPopUp popUp = ScreenManager.instance.ShowPopup<NotEnoughShellsPopUp>(NOT_ENOUGH_SHELLS_POPUP_ID);
            if(popUp == null)
            {
                FenleLix.LogError("MapScreenFlowController: Not Enough Shells popup is null!");
            }
            return popUp;
        }

        public RewardedVideoPopup ShowRewardedVidePopup()
        {
            RewardedVideoPopup rewardedVideoPopup = ScreenManager.instance.ShowPopup<RewardedVideoPopup>(REWARDED_VIDEO_POPUP_ID);

            if(rewardedVideoPopup == null)
            {
                FenleLix.LogError("MapScreenFlowController: Rewarded Video Popup is null!");
            }

            // Accepting hides the offer and pauses the map music for the ad. The ad callback
            // resumes the music and shows the reward popup if the video finished, or the
            // watch-whole-video popup if it did not.
            rewardedVideoPopup.OnAccept += () =>
            {
                rewardedVideoPopup.Hide();
                mapBgmLoop.Pause();
                MapAdsManager.instance.ShowVideoAd((finished) =>
                {
                    mapBgmLoop.Resume();
                    if(finished)
                    {
                        ShowReward();
                    }
                    else
                    {
                        ShowWatchVideoPopup();
                    }
                });
            };

            // Declining and the back key both just hide the offer.
            rewardedVideoPopup.OnDecline += () =>
            {
                rewardedVideoPopup.Hide();
            };

            rewardedVideoPopup.OnBackKey += () =>
            {
                rewardedVideoPopup.Hide();
            };

            return rewardedVideoPopup;
        }

        public RewardPopup ShowRewardPopup()
        {
            RewardPopup rewardFeedbackPopup = ScreenManager.instance.ShowPopup<RewardPopup>(REWARD_FEEDBACK_POPUP_ID);
            if(rewardFeedbackPopup == null)
            {
                FenleLix.LogError("MapScreenFlow: Reward Feedback popup is null!");
            }
            return rewardFeedbackPopup;
        }

        public WatchWholeVideoPopup ShowWatchVideoPopup()
        {
            WatchWholeVideoPopup watchVideoPopup = ScreenManager.instance.ShowPopup<WatchWholeVideoPopup>(WATCH_WHOLE_VIDEO_POPUP_ID);
            if(watchVideoPopup == null)
            {
                FenleLix.LogError("MapScreenFlowController: Watch Whole Video popup is null!");
            }
            return watchVideoPopup;
        }

        public void ShowRewardedVideo()
        {
            ShowRewardedVidePopup();
        }

        public void ShowReward()
        {
            ShowRewardPopup();
        }

        public void ShowWatchVideo()
        { 
            ShowWatchVideoPopup();
        }

        public ModularBundlePopupBase ShowCurrentModularBundleOffered()
        {
            ModularBundlePopupBase modularPopup = ScreenManager.instance.ShowPopup<ModularBundlePopupBase>(MODULAR_BUNDLE_POPUP_ID);
           
            if (modularPopup == null)
            {
                FenleLix.LogError("MapScreenFlowController: Modular Bundle Popup is null!");
            }
            // The second Setup argument re-runs this method, so that callback opens the bundle
            // popup again.
            modularPopup.Setup(null, () => { ShowCurrentModularBundleOffered(); }, null);
            return modularPopup;
        }

        public DailyRewardsPopup ShowDailyReward()
        {
            return ScreenManager.instance.ShowPopup<DailyRewardsPopup>(DAILY_REWARD_POPUP_ID);
        }

        public void ShowModularBundle(bool playSFX = true)
        {
            // Skipped, sound included, when the bundle popup is already shown.
            if (ScreenManager.instance.GetShownPopup(MODULAR_BUNDLE_POPUP_ID) == null)
            {  
                if(playSFX)
                {
                    TPApp.Audio.PlaySound("sfx_interface_popup_bundle_open", true);
                }
                ShowCurrentModularBundleOffered();
            }
        }

        public ModularBundleFeedbackPopup ShowModularBundleFeedback(bool isPurchaseSuccessful, ModularBundleConfig bundleConfig)
        {
            ModularBundleFeedbackPopup modularFeedbackPopup = ScreenManager.instance.ShowPopup<ModularBundleFeedbackPopup>(MODULAR_BUNDLE_FEEDBACK_POPUP_ID);
            if(modularFeedbackPopup == null)
            {
                FenleLix.LogError("MapScreenFlowController: Modular Bundle Feedback is null!");
            }
            modularFeedbackPopup.SetFeedbackType(isPurchaseSuccessful, bundleConfig);
            // After a failed purchase, the feedback's OnHide reopens the bundle popup without the
            // sound. If the bundle popup is still shown, an error is logged and
            // ShowModularBundle's own guard opens nothing.
            modularFeedbackPopup.OnHide += () =>
            {
                if (isPurchaseSuccessful) 
                {
                    return;
                }

                TPScreenBase modularPopup = ScreenManager.instance.GetShownPopup(MODULAR_BUNDLE_POPUP_ID);
                if (modularPopup != null)
                {
                    FenleLix.LogError("MapScreenFlowController: Modular Bundle Popup should be null but it is not!");
                }

                ShowModularBundle(false);
            };

            return modularFeedbackPopup;
        }

        public void ShowFacebookConnectReward()
        {
            if(ScreenManager.instance.GetShownPopup("fbConnectRewardFeedbackPopup") == null)
            {
                FacebookScreenFlow.instance.ShowFacebookConnectRewardPopup();
            }
        }

        public TPScreenBase ShowEndGamePopup()
        {
            TPScreenBase endGamePopup = ScreenManager.instance.ShowPopup(END_OF_MVP_POPUP_ID);
            if (endGamePopup == null)
            {
                FenleLix.LogError("MapScreenFlowController: End Of MVP Popup is null!");
            }
            return endGamePopup;
        }

        public QuitGamePopup ShowQuitGamePopup()
        {
            QuitGamePopup quitGamePopup = ScreenManager.instance.ShowPopup<QuitGamePopup>(QUIT_GAME_POPUP_ID);
            if(quitGamePopup == null)
            {
                FenleLix.LogError("MapScreenFlowController: Quit Game popup is null!");
            }

            // Confirm quits through AppManager, while cancel only hides this popup.
            quitGamePopup.OnConfirm += AppManager.instance.QuitApp;
            quitGamePopup.OnCancel += quitGamePopup.HidePopUp;
           

            return quitGamePopup;
        }

        public void ShowQuitGame()
        {
            if(ScreenManager.instance.GetShownPopup(QUIT_GAME_POPUP_ID) == null)
            {
                ShowQuitGamePopup();
            }
        }

        public void ShowRating()
        {
            // Example: a won stage with current index 5 checks stage 4 against
            // Match3Constants.ratingStages and, if it is listed, schedules "ratingPopup" rather
            // than showing it at once.
            if (TPSingleton<PlayerStatus>.Instance.wonMatch3Stage)
            {
                int lastStageWon = PlayerStatus.GetCurrentStageIndex() - 1;
                bool hasRatingForStage = Match3Constants.ratingStages.Any(tutorialIndex => tutorialIndex == lastStageWon);

                if (hasRatingForStage)
                {
                    ScreenManager.instance.SchedulePopup("ratingPopup");                    
                }
            }
        }

        private void Init()
        {            
            // Registers this component through the Instance setter, which keeps the first instance
            // if one already exists.
            Instance = this;
            PlayerPrefs.SetString("currentStage", string.Empty);
            TouchManagerInstance.Instance.enabled = true;
            AudioManager.TransitionToDefaultSnapshot(0.2f);
            // The back key defaults to ShowQuitGame, which opens the quit popup only when it isn't
            // already shown.
            TPBackKeyManager.SetDefaultAction(ShowQuitGame, true);

            // Lost-stage state is cleared whenever the map initializes.
            TPSingleton<PlayerStatus>.Instance.lostMatch3Stage = false;
            TPSingleton<PlayerStatus>.Instance.ClearMostRecentLostStage();
            
            FakeHomeScreenFlow = new FakeHomeScreenFlow();
            // The tutorial flow is built first because CustomizationFlow takes it. Mission events
            // then drive it: completed steps may show the customization tutorial, and completed
            // missions raise its pre-tutorial count.
            customizationTutorialFlow = new CustomizationTutorialFlow(Map.CameraMapController);
            CustomizationFlow = new CustomizationFlow(ShopScreenFlow.instance, Map.ElementsModel, Map.CameraMapController, customizationTutorialFlow);

            MissionManager mission = Map.MissionManager;
            mission.OnStepCompleted += customizationTutorialFlow.TryShowMapCustomizationTutorial;
            mission.OnCompleteMission += customizationTutorialFlow.IncrementPreTutorialCompletedMissions;
        }

        private void SchedulePopups()
        {
            ShowRating();

            // Rating is checked first, and the lives popup follows only when every life has been
            // lost.
            if (TPSingleton<PlayerStatus>.Instance.LostAllLives)
            {
                LivesScreenFlow.instance.ShowLivesPopup(false);
            }
        }

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Handle to the map music loop, set in Start; the rewarded video flow pauses and resumes
        /// it, and OnDestroy stops it.
        /// </summary>
        TPAudioHandle mapBgmLoop;

        void Start()
        {
            mapBgmLoop = TPApp.Audio.PlaySound("mus_tropicalmatch3_map_loop", true);
            DOTween.Validate();
            SchedulePopups();
        }

        void OnDestroy()
        {
            mapBgmLoop.Stop();
        }
    }
}
