/*
 * Runs the screen flow around a match-3 level: it reacts to end-of-game events raised by
 * Match3Controller by showing banners, popups and a concierge character, then routes the outcome
 * into a retry, map, offer or bonus flow. Start calls Init, which picks a set of strategy objects
 * for the active game context, subscribes handlers to the controller's events and makes the
 * give-up popup the default back-key action; OnDestroy removes those same handlers. Most popups
 * turn board touch off while shown and back on when hidden, and switch to the popup audio
 * snapshot. The last handle of each vignette sound is kept so all four can be paused and resumed
 * together on focus loss, app pause and scene load.
 */
using UnityEngine;
using System;
using System.Globalization;
using Valroren;
using Valroren.Skins;
using FendaDex;
using FendaDex.Ads;
using DG.Tweening;
using Valroren.ScreenFlow;
using Valroren.Analytics;
using Valroren.CityBuilding;
using UnityEngine.SceneManagement;
using Valroren.Events;
using FendaDex.Events;
using FendaDex.Ads.Networks.Mediation;
using Valroren.SpecialEvents;
using Valroren.RemoteConfig;
using Valroren.HUD;
using ModularBundle;

namespace Match3
{
    /// <summary>
    /// Scene-level singleton reached through instance, which Awake assigns; ShowPostBonusPopup
    /// itself calls PlayEndGameSFX through instance.
    /// </summary>
    public class Match3ScreenFlowController : MonoBehaviour
    {
        /// <summary>
        /// Chooses the banner in ShowGameOverBanner; SHUFFLED_ENOUGH has no case of its own and
        /// falls into the default branch, so it shows the same banner as OUT_OF_MOVES.
        /// </summary>
        public enum EndGameType
        {
            OUT_OF_MOVES,
            BUBBLE_ESCAPED,
            SHUFFLED_ENOUGH
        }

        /// <summary>
        /// Assigned in Awake, so it stays null until this component has awoken.
        /// </summary>
        public static Match3ScreenFlowController instance { get; private set; }

        [Header("Match3 Background")]
        public BgFadeOutAnimationController bgFadeOutFX;

        [Header("Loading Screen")]
        public LoadingScreen loadingScreenPrefab;
        /// <summary>
        /// Duration passed to ScreenManager.LoadScene together with the loading screen prefab
        /// whenever LoadScreen runs.
        /// </summary>
        public float loadingTime = 3.0f;

        [Header("Concierge")]
        public Match3CharacterMoodController characterPrefab;
        
        /// <summary>
        /// Prefab instantiated as a child of the concierge in ShowConcierge when the lose-life
        /// balloon is requested.
        /// </summary>
        public GameObject loseLifeBallon;

        [Header("Banners")]
        public float bannerTime = 1.0f;

        /// <summary>
        /// Location label sent with the three boosters granted when the not-enough-booster popup is
        /// accepted.
        /// </summary>
        private const string PLAYER_BOUGHT_GAME_BOOSTER_LOCATION = "kPlayerBought";

        /// <summary>
        /// Popup ids handed to ScreenManager.ShowPopup to pick which screen opens.
        /// </summary>
        private const string NOT_ENOUGH_BOOSTER_POPUP_ID        = "notEnoughBoosterPopup";
        private const string OUT_OF_MOVES_POPUP_ID              = "outOfMoves";
        private const string WATCH_WHOLE_VIDEO_POPUP_ID         = "watchWholeVideo";
        private const string GAMEOVER_POPUP_ID                  = "gameOver";
        private const string GAMEOVER_BANNER_ID                 = "gameOverBanner";
        private const string BUBBLE_GAMEOVER_BANNER_ID          = "bubbleGameOverBanner";
        private const string GIVEUP_POPUP_ID                    = "giveUp";
        private const string ALL_GOALS_COMPLETED_BANNER_ID      = "allGoalsCompletedBanner";
        private const string MATCH3_TUTORIAL_POPUP_ID           = "match3Tutorial";
        private const string POST_BONUS_POPUP_ID                = "postBonus";
        private const string SUGGESTION_POPUP_ID                = "suggestion";

        /// <summary>
        /// Reset to false in Init; nothing else in this class reads or sets it.
        /// </summary>
        public bool loggedSpecialOffer { get; set; }
        private AdContextKey adContextKey;
        /// <summary>
        /// Holds the instantiated concierge, not the prefab asset; null means ShowConcierge has yet
        /// to create it.
        /// </summary>
        private Match3CharacterMoodController _characterPrefab;
        private SimpleInOutAnimation _conciergeAnimation;
        private GameObject _loseLifeBalloon;
        /// <summary>
        /// Handlers are kept in fields so OnDestroy can unsubscribe the exact delegate instances
        /// Init subscribed.
        /// </summary>
        private Action _openGameOverPopupByShuffle;
        private Action _openOutOfMovesPopup;
        private Action _openBubbleEscapedPopup;
        private GiveUpPopup _giveUpPopup;
        /// <summary>
        /// Set once the player confirms giving up; it blocks the reward-video option on the
        /// game-over popup.
        /// </summary>
        private bool playerGaveUp;
        private BoardAnimationController _animationController;
        private Match3Statistics statistics;
        private Match3Controller _match3Controller;
        /// <summary>
        /// Last handle returned for each vignette sound, used by StopAllHandles and
        /// ResumeAllHandles.
        /// </summary>
        private TPAudioHandle _vignetteHandleWin;
        private TPAudioHandle _vignetteHandleNoMoreMoves;
        private TPAudioHandle _vignetteHandleLose;
        private TPAudioHandle _vignetteHandleEndGame;
        /// <summary>
        /// Strategy objects filled in by DefineStrategies according to the active GameContext.
        /// </summary>
        private IMatch3TutorialFlow _tutorialFlowStrategy;
        private IMatch3GoToMap _goToMapStrategy;
        private IMatch3RetryFlow _retryFlowStrategy;
        private IMatch3ShuffleFlow _shuffleFlowStrategy;
        private IMatch3PlayerStatusSetup _playerStatusSetup;
        /// <summary>
        /// Obtained in Init by casting TPApp.Ads.Incentivized; stays null if that object does not
        /// implement the interface.
        /// </summary>
        private IIncentivizedAdNetworkMediator adMediator;

        /// <summary>
        /// Unpauses the board and pauses every DOTween tween before handing the scene change and
        /// loading screen to ScreenManager; the game-over popup uses it to reload the "Match3"
        /// scene.
        /// </summary>
        public void LoadScreen(string sceneName)
        {
            _match3Controller.Unpause();
            DOTween.PauseAll();
            ScreenManager.instance.LoadScene(sceneName, loadingTime, loadingScreenPrefab);
        }

        /// <summary>
        /// Resolves the sound key through the audio skin rather than a literal key, and stores the
        /// handle so focus and pause handling can pause it.
        /// </summary>
        public void PlayEndGameSFX()
        {
            AudioSkin audioSkin = SkinManager.GetAudioSkin("sfx_ingame_vignettes_match_finish_endgame");
            _vignetteHandleEndGame = TPApp.Audio.PlaySound(audioSkin.AudioKey);
        }

        /// <summary>
        /// Opens the popup under the popup audio snapshot; showing blocks board touch, hiding
        /// restores touch and fades back to the default snapshot over 0.3 s. The popup is returned
        /// so callers can add their own handlers.
        /// </summary>
        public NotEnoughBoosterPopUp ShowNotEnoughInGameBoosterPopup(BoosterInfo.InGameBoosters booster, Sprite iconSprite = null)
        {
            AudioManager.TransitionToPopupSnapshot();
            NotEnoughBoosterPopUp notEnoughBoosterPopUp = ScreenManager.instance.ShowPopup<NotEnoughBoosterPopUp>(NOT_ENOUGH_BOOSTER_POPUP_ID);
            if (notEnoughBoosterPopUp == null)
            {
                FenleLix.LogError("Match3ScreenFlowController: notEnoughBoosterPopUp is null");
            }
            notEnoughBoosterPopUp.SetUpPopup(booster, iconSprite);
            // Accepting grants exactly three units of the booster that was asked for.
            notEnoughBoosterPopUp.OnAcceptEventHandler += () => { PlayerStatus.UpdateInGameBooster(booster, 3, PLAYER_BOUGHT_GAME_BOOSTER_LOCATION); };
            notEnoughBoosterPopUp.OnShow += OnShowPopUp;
            notEnoughBoosterPopUp.OnHide += () =>
            {
                OnHidePopUp();
                AudioManager.TransitionToDefaultSnapshot(0.3f);
            };
            return notEnoughBoosterPopUp;
        }

        /// <summary>
        /// Shows the out-of-moves popup with the concierge: accepting buys an end-game booster and
        /// resumes play, declining may first show a modular bundle offer, and either way the
        /// declined path ends in CheckForRetry.
        /// </summary>
        public OutOfMovesPopUp ShowOutOfMovesPopup()
        {
            AudioManager.TransitionToPopupSnapshot();
            OutOfMovesPopUp outOfMovesPopup = ScreenManager.instance.ShowPopup<OutOfMovesPopUp>(OUT_OF_MOVES_POPUP_ID);
            if (outOfMovesPopup == null)
            {
                FenleLix.LogError("Match3ScreenFlowController: Null out of moves popup");
            }

            // Plays the no-more-moves vignette and blocks touch as the popup appears.
            outOfMovesPopup.OnShow += () =>
            {
                _vignetteHandleNoMoreMoves = TPApp.Audio.PlaySound("sfx_ingame_vignettes_match_finish_no_more_moves");
                OnShowPopUp();
            };

            // Shared ending of the decline path: drop the popup reference, restore touch, then
            // CheckForRetry logs the finished level and starts the retry strategy.
            Action afterFinishOutOfMovesFlow = () =>
            {
                outOfMovesPopup = null;
                OnHidePopUp();
                CheckForRetry();
            };

            // Only when the popup reports accepted is the booster applied: the concierge is hidden
            // and destroyed (no callback), game over is cleared and touch restored; touch is
            // restored in both cases.
            outOfMovesPopup.OnAcceptEventHandler += () =>
            {
                if (outOfMovesPopup.accepted)
                {
                    BoosterController.Instance.ActivateEndGameBooster(outOfMovesPopup.outOfMovesProgression);
                    HideConciergeWithCallback();
                    Match3Controller.instance.SetGameOver( false );
                    Match3Controller.instance.SetTouchInteraction( true );
                }
                OnHidePopUp();
            };
            // An offer is shown only when no offer already exists and CheckAvailableOffer returns
            // one; otherwise the flow ends straight away.
            outOfMovesPopup.OnDeclineEventHandler += () =>
            {
                if(!ModularBundleManager.instance.HasExistentOffer())
                {
                    var offer = ModularBundleManager.instance.CheckAvailableOffer();
                    if (offer != null)
                    {
                        // Passing a callback keeps the concierge alive; the offer starts only
                        // after the hide animation reports finished.
                        HideConciergeWithCallback(() =>
                        {
                            ModularBundleManager.instance.ShowAndStartActiveOffer(bundlePopup =>
                            {
                                // Back key is deregistered while the offer is up, and the same
                                // callback is given for all three Setup slots so any outcome of
                                // the offer finishes the out-of-moves flow.
                                TPBackKeyManager.DeRegisterBackKeyEvent();
                                Action callback = () => { afterFinishOutOfMovesFlow(); };
                                var modules = bundlePopup.GetComponent<ModularBundlePopupBase>();
                                modules.Setup(callback, callback, callback);
                            });
                        });
                        // Returning here stops afterFinishOutOfMovesFlow from running now; it runs
                        // later from the offer popup instead.
                        return;
                    }
                }
                
                afterFinishOutOfMovesFlow();
            };
            outOfMovesPopup.OnHide += () =>
            {
                // Registers a no-op back-key action when this popup hides; the offer path
                // deregisters one before setting up the bundle popup.
                TPBackKeyManager.RegisterBackKeyEvent(() => { });
            };
			
            // Concierge uses the OutOfMoves mood, animated, without the lose-life balloon.
            ShowConcierge(Match3CharacterMoodAnimationTypes.OutOfMoves, false, true);
            return outOfMovesPopup;
        }

        /// <summary>
        /// Only opens the popup; no audio snapshot, touch handling or callbacks are attached here.
        /// </summary>
        public WatchWholeVideoPopup ShowWatchVideoPopup()
        {
            WatchWholeVideoPopup watchWholeVideoPopup = ScreenManager.instance.ShowPopup<WatchWholeVideoPopup>(WATCH_WHOLE_VIDEO_POPUP_ID);
            if (watchWholeVideoPopup == null )
            {
                FenleLix.LogError("Match3ScreenFlowController: watch whole video popup is null!");
            }
            return watchWholeVideoPopup;
        }

        /// <summary>
        /// Shows the game-over popup with an optional reward-video button, the lose vignette and
        /// the concierge with its lose-life balloon; playing again reloads the level, while
        /// refusing or the back key goes to the map.
        /// </summary>
        public GameOverPopup ShowGameOverPopup()
        {
            bool adAvailable;

            // The video option needs Match3 ads enabled in remote config, three or fewer lives, no
            // give-up and an available ad; for example two lives with an ad ready shows it, four
            // lives hides it.
            if (StringUtils.ToBool(ValrorenEconomyRemoteConfig.GetAdsRemoteConfig().EnableMatch3Ads))
            {
                AdContextKey gameOverAdContextKey = new AdContextKey(GameOverPopup.ADS_LOCATION_SCREEN);
                adAvailable = PlayerStatus.GetCurrentLives() <= 3 && !playerGaveUp && adMediator.HasAvailableAd(gameOverAdContextKey);
            }
            else
            {
                adAvailable = false;
            }

            AudioManager.TransitionToPopupSnapshot();
            GameOverPopup gameOverPopup = ScreenManager.instance.ShowPopup<GameOverPopup>(GAMEOVER_POPUP_ID);
            if (gameOverPopup == null)
            {
                FenleLix.LogError("Match3ScreenFlowController: Null game over popup!");
            }
            gameOverPopup.EnableRewardVideoOption(adAvailable);
            gameOverPopup.OnShow += OnShowPopUp;
            gameOverPopup.OnShow += () =>
            {
                _vignetteHandleLose = TPApp.Audio.PlaySound("sfx_ingame_vignettes_match_finish_lose");
            };

            // Before reloading, the map handlers are removed and the popup made non-interactive,
            // so a back key or refuse during the load cannot also send the player to the map.
            gameOverPopup.OnPlay += () =>
            {
                gameOverPopup.SetInteractable(false);
                gameOverPopup.OnBackKey -= LoadMapScene;
                gameOverPopup.OnRefuse -= LoadMapScene;
                LoadScreen("Match3");
                gameOverPopup.Hide();
            };
            // Back key and refuse both go to the map; refuse and hide each also hide the
            // concierge.
            gameOverPopup.OnBackKey += LoadMapScene;
            gameOverPopup.OnHide += HideConcierge;
            gameOverPopup.OnRefuse += LoadMapScene;
            gameOverPopup.OnRefuse += HideConcierge;

            // Concierge uses the GameOver mood, animated, with the lose-life balloon requested.
            ShowConcierge(Match3CharacterMoodAnimationTypes.GameOver, true, true);

            return gameOverPopup;
        }

        /// <summary>
        /// Shows the concierge in the SuggestionBooster mood, then opens the popup and passes it
        /// the hinted booster before returning it.
        /// </summary>
        public SuggestionBoosterPopup ShowSuggestionBoosterPopup(BoosterHint.BoosterPossible hintOfferBooster)
        {
            ShowConcierge(Match3CharacterMoodAnimationTypes.SuggestionBooster, false, true);

            AudioManager.TransitionToPopupSnapshot();

            var suggestionBoosterPopup = ScreenManager.instance.ShowPopup<SuggestionBoosterPopup>(SUGGESTION_POPUP_ID);
            suggestionBoosterPopup.Init(hintOfferBooster);

            FenleLix.Assert(suggestionBoosterPopup != null, "Match3ScreenFlow: Null suggestion Booster popup!");
            return suggestionBoosterPopup;
        }

        /// <summary>
        /// Shows the end-of-game banner for the given end type and runs actionOnFinish once it
        /// hides; audio fades to the popup snapshot over 0.8 s and back over the same time on hide.
        /// </summary>
        public TPScreenBase ShowGameOverBanner(Action actionOnFinish, EndGameType endgameType = EndGameType.OUT_OF_MOVES)
        {
            AudioManager.TransitionToPopupSnapshot(0.8f);
            TPScreenBase banner;
            switch (endgameType)
            {
                case EndGameType.OUT_OF_MOVES:
                // Default also covers SHUFFLED_ENOUGH and any other value.
                default:
                    banner = ScreenManager.instance.ShowPopup(GAMEOVER_BANNER_ID);
                    if (banner == null)
                    {
                        FenleLix.LogError("Match3ScreenFlowController: banner is null");
                    }
                    break;
                case EndGameType.BUBBLE_ESCAPED:
                    banner = ScreenManager.instance.ShowPopup(BUBBLE_GAMEOVER_BANNER_ID);
                    // Zeroing bannerTime makes the OnShow handler below skip the timed hide for
                    // this banner.
                    bannerTime = 0f;
                    if (banner == null)
                    {
                        FenleLix.LogError("Match3ScreenFlowController: banner is null");
                    }
                    break;
            }
            
            // Init passes either ShowOutOfMovesPopup or CheckForRetry as the finish action.
            banner.OnHide += () => 
            {
                actionOnFinish();
                AudioManager.TransitionToDefaultSnapshot(0.8f);
            };
            banner.OnShow += () =>
            {
                _vignetteHandleNoMoreMoves = TPApp.Audio.PlaySound("sfx_ingame_vignettes_match_finish_no_more_moves");
                // Touch stays off after the banner; the next popup's accept or hide turns it back
                // on.
                Match3Controller.instance.SetTouchInteraction( false );
                if (bannerTime > 0.0f)
                {
                    // Hides after bannerTime seconds of game time, not real time; with the default
                    // 1.0 the banner hides one second after showing.
                    TPTimer.RunWithDelay( this, bannerTime,() => { banner.Hide(); },waitForRealTime: false);
                }
            };
            return banner;
        }
        
        /// <summary>
        /// Pauses the board and opens the give-up popup; hiding restores touch and audio, and
        /// unpauses unless the popup reports gaveUp.
        /// </summary>
        public PopupBase ShowGiveUpPopup()
        {
            AudioManager.TransitionToPopupSnapshot();
            _match3Controller.Pause();
            var popup = ScreenManager.instance.ShowPopup<GiveUpPopup>(GIVEUP_POPUP_ID);
            if (popup == null)
            {
                FenleLix.LogError("Match3ScreenFlowController: popup is null");
            }

            popup.OnShow += OnShowPopUp;
            popup.OnHide += () =>
            {
                OnHidePopUp();
                if (!popup.gaveUp)
                {
                    _match3Controller.Unpause();
                }
                AudioManager.TransitionToDefaultSnapshot();
            };
            // Continue only hides the popup; the OnHide handler above restores touch and unpauses.
            popup.OnContinue += () => { popup.HidePopUp(); };
            // Marks the level as quit in statistics and blocks the game-over video; CheckForRetry
            // is added to OnHide before hiding, so it runs after the earlier hide handler.
            popup.OnGiveUp += () =>
            {
                statistics.GameLevelFinishedEvent.didQuit = true;
                playerGaveUp = true;
                popup.OnHide += CheckForRetry;

                popup.Hide();
            };

            return popup;
        }

        /// <summary>
        /// Default back-key action; it opens a popup only while _giveUpPopup is null, and the as
        /// cast gives null if the returned popup is not a GiveUpPopup.
        /// </summary>
        public void ShowGiveUp()
        {
            if (_giveUpPopup == null )
            {
                _giveUpPopup = ShowGiveUpPopup() as GiveUpPopup;
            }
        }

        /// <summary>
        /// Shows the goals-completed banner with the win vignette and the concierge; once
        /// bannerTime passes the concierge and banner hide, and actionOnFinish runs on hide if it
        /// is not null.
        /// </summary>
        public TPScreenBase ShowGoalsCompletedBanner(System.Action actionOnFinish)
        {
            AudioManager.TransitionToPopupSnapshot();
            var banner = ScreenManager.instance.ShowPopup(ALL_GOALS_COMPLETED_BANNER_ID);
            if (banner == null)
            {
                FenleLix.LogError("Match3ScreenFlowController: banner is null");
            }
            banner.OnHide += () => 
            {
                if (actionOnFinish != null)
                {
                    actionOnFinish();
                }
            };

            banner.OnShow += () =>
            {
                // Keeps the win handle so its OnStop can start the bonus loop once the vignette
                // ends, but only if ShouldExecuteBonus says so.
                _vignetteHandleWin = TPApp.Audio.PlaySound("sfx_ingame_vignettes_match_finish_win", true);
                _vignetteHandleWin.OnStop += () =>
                {
                        if (_match3Controller.ShouldExecuteBonus())
                        {
                            _match3Controller.PlayBonusLoop();
                        }
                };
                TPTimer.RunWithDelay(this, bannerTime, () => {
                    HideConcierge();
                    banner.Hide();
                }
                , waitForRealTime : false); 
            };

            // Concierge uses the GoalsCompleted mood, not animated, without the balloon.
            ShowConcierge(Match3CharacterMoodAnimationTypes.GoalsCompleted, false, false);

            return banner;
        }

        /// <summary>
        /// Defers the post-bonus popup until the background fade finishes; the handler is attached
        /// before the fade object is activated, so it is in place when the animation reports
        /// finished.
        /// </summary>
        public void ShowPostBonusPopup()
        {
            bgFadeOutFX.OnAnimationFinished += () =>
            {
                PostBonusPopup postBonus = ScreenManager.instance.ShowPopup<PostBonusPopup>(POST_BONUS_POPUP_ID);
                if (postBonus == null)
                {
                    FenleLix.LogError("Match3ScreenFlowController: postBonus is null");
                }

                bool showDoubleRewardCoins;
                AdsRemoteConfig adsRemoteConfig = ValrorenEconomyRemoteConfig.GetAdsRemoteConfig();
                // Double reward is offered only when remote config allows it for this level kind
                // and the mediator has an ad for the popup's location.
                if (IsDoubleRewardDisabled(adsRemoteConfig))
                {
                    showDoubleRewardCoins = false;
                }
                else
                {
                    AdContextKey postBonusAdContextKey = new AdContextKey(postBonus.ADS_LOCATION_SCREEN);
                    bool adAvailable = adMediator.HasAvailableAd(postBonusAdContextKey);
                    showDoubleRewardCoins = adAvailable;
                }
                
                postBonus.ShowDoubleReward(showDoubleRewardCoins);
                postBonus.OnShow += () =>
                {
                    OnShowPopUp();
                    instance.PlayEndGameSFX();
                };
                // Back key hides the concierge and goes to the map.
                TPBackKeyManager.RegisterBackKeyEvent(() =>
                {
                    HideConcierge();
                    LoadMapScene();
                });
                // The popup object is activated only after its reward option, show handler and
                // back key are set up.
                postBonus.gameObject.SetActive(true);
                ShowConcierge(Match3CharacterMoodAnimationTypes.PostBonus, false, false);
            };
            bgFadeOutFX.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hard levels check EnableHardLevelIncreaseReward and HardLevelRewardBonusPercentage,
        /// others EnableEngGameDoubleRewardAds and RewardBonusPercentage; disabled if the flag is
        /// false, the percentage is null, or it parses to zero or less. E.g. "25" enables it, "0"
        /// disables it.
        /// </summary>
        private bool IsDoubleRewardDisabled(AdsRemoteConfig adsRemoteConfig )
        {
            if (Match3Controller.instance.stageConfig.IsHardLevel()) 
            {
                // Invariant culture makes "12.5" parse the same on every device locale; text that
                // is not a number makes Double.Parse throw.
                return !StringUtils.ToBool(adsRemoteConfig.EnableHardLevelIncreaseReward) ||
                       adsRemoteConfig.HardLevelRewardBonusPercentage == null || 
                       Double.Parse(adsRemoteConfig.HardLevelRewardBonusPercentage, CultureInfo.InvariantCulture) <= 0;
            } 

            return !StringUtils.ToBool(adsRemoteConfig.EnableEngGameDoubleRewardAds) ||
                   adsRemoteConfig.RewardBonusPercentage == null ||
                   Double.Parse(adsRemoteConfig.RewardBonusPercentage, CultureInfo.InvariantCulture) <= 0;
        }

        /// <summary>
        /// First call instantiates the concierge under the overlay canvas; later calls either
        /// replay its show animation or reparent it without animation. Either way it is moved to
        /// the front and given the requested mood.
        /// </summary>
        public void ShowConcierge(Match3CharacterMoodAnimationTypes animationType, bool showLoseLifeBalloon, bool animated)
        {       
            ScreenManager screenManager = ScreenManager.instance;
            Canvas mainCanvas = screenManager.overlayCanvas;

            if (_characterPrefab == null)
            {
                _characterPrefab = TPApp.InstanceManager.InstantiateAs<Match3CharacterMoodController>(characterPrefab.gameObject, mainCanvas.transform, false);
                if (_characterPrefab == null)
                {
                    FenleLix.LogError("Match3ScreenflowController: Concierge skeletonGraphic is null");
                }

                _conciergeAnimation = _characterPrefab.GetComponent<SimpleInOutAnimation>();
                if (_conciergeAnimation == null)
                {
                    FenleLix.LogError("Match3ScreenflowController: Concierge skeletonGraphic is null");
                }

                if (showLoseLifeBalloon)
                {
                    // On first creation the balloon waits for the show animation to finish;
                    // clearing the flag stops the immediate instantiation below from making a
                    // second one.
                    showLoseLifeBalloon = false;
                    _conciergeAnimation.OnFinishedShow += () =>
                    {
						_loseLifeBalloon = TPApp.InstanceManager.Instantiate(loseLifeBallon, _characterPrefab.transform, false);
                    };
                }
            }
            else
            {
                if (animated)
                {
                    _conciergeAnimation.Show();
                }
                else
                {
                    // SetParent with one argument keeps world position, so the local position is
                    // saved and restored to keep the same offset under the canvas.
                    var position = _characterPrefab.transform.localPosition;
                    _characterPrefab.transform.SetParent(mainCanvas.transform);
                    _characterPrefab.transform.localPosition = position;
                }
            }
            if (showLoseLifeBalloon)
            {
                _loseLifeBalloon = TPApp.InstanceManager.Instantiate(loseLifeBallon, _characterPrefab.transform, false);
            }
            // Last sibling draws the concierge on top of the other children of the canvas.
            _conciergeAnimation.transform.SetAsLastSibling();
            _characterPrefab.SetSkeletonAnimation(animationType);
        }

        public void HideConcierge()
        {
            HideConciergeWithCallback();
        }
        
        /// <summary>
        /// Plays the hide animation and attaches a one-shot handler that removes itself; with no
        /// callback it destroys the concierge and any balloon, with a callback it runs that instead
        /// and leaves them in place.
        /// </summary>
        public void HideConciergeWithCallback(Action onFinishHideAction = null)
        {
            if (_conciergeAnimation != null)
            {
                _conciergeAnimation.Hide();
                // The local copy makes the handler unsubscribe from the animation it was attached
                // to, whatever _conciergeAnimation holds later.
                SimpleInOutAnimation conciergeAnimation = _conciergeAnimation;
                SimpleInOutAnimation.HideEvent onFinishedHide = null;
                onFinishedHide = () =>
                {
                    conciergeAnimation.OnFinishedHide -= onFinishedHide;
                    if (onFinishHideAction == null)
                    {
                        TPApp.InstanceManager.Destroy(_conciergeAnimation.gameObject);
                        if (_loseLifeBalloon != null)
                        {
                            TPApp.InstanceManager.Destroy(_loseLifeBalloon);
                        }
                    }
                    else
                    {
                        onFinishHideAction();
                    }
                };
                _conciergeAnimation.OnFinishedHide += onFinishedHide;
            }
        }

        /// <summary>
        /// Sets the tutorial type on the popup and dispatches a Match3ShowTutorialPopupEvent for
        /// it.
        /// </summary>
        public Match3TutorialPopup ShowTutorialPopup(Match3TutorialPopup.TutorialType tutorialType)
        {
            var tutorialPopup = ScreenManager.instance.ShowPopup<Match3TutorialPopup>(MATCH3_TUTORIAL_POPUP_ID);

            tutorialPopup.SetTutorialPopup(tutorialType);

            TPEventManager.DispatchEvent(new Event.Match3ShowTutorialPopupEvent(tutorialType));

            return tutorialPopup;
        }

        /// <summary>
        /// Where the map is depends on the strategy chosen by DefineStrategies.
        /// </summary>
        public void LoadMapScene()
        {
            _goToMapStrategy.GoToMap();
        }

        /// <summary>
        /// Matches the SceneManager.sceneLoaded signature so every scene load pauses the vignettes.
        /// </summary>
        private void StopAllHandles(Scene scene, LoadSceneMode sceneMode)
        {
            StopAllHandles();
        }

        /// <summary>
        /// Pauses rather than stops, so ResumeHandle can continue the same sound later.
        /// </summary>
        private void StopHandle(TPAudioHandle handle)
        {
            if (handle != null && handle.IsPlaying())
            {
                handle.Pause();
            }
        }

        /// <summary>
        /// Resumes only handles that are paused, leaving stopped or finished ones untouched.
        /// </summary>
        private void ResumeHandle(TPAudioHandle handle)
        {
            if (handle != null && handle.IsPaused())
            {
                handle.Resume();
            }
        }

        private void StopAllHandles()
        {
            StopHandle(_vignetteHandleEndGame);
            StopHandle(_vignetteHandleLose);
            StopHandle(_vignetteHandleNoMoreMoves);
            StopHandle(_vignetteHandleWin);
        }

        private void ResumeAllHandles()
        {
            ResumeHandle(_vignetteHandleWin);
            ResumeHandle(_vignetteHandleEndGame);
            ResumeHandle(_vignetteHandleNoMoreMoves);
            ResumeHandle(_vignetteHandleLose);
        }

        /// <summary>
        /// Marks the level unfinished, logs goal and level-finish analytics, then resets
        /// statistics; logging comes first so the events carry this attempt's data before the retry
        /// strategy runs.
        /// </summary>
        private void CheckForRetry()
        {
            Match3Statistics.Instance.SetLevelFinishedStatus(false);
            GoalsManager.instance.LogGoalsAnalytics();
            statistics.LogGameLevelFinishEvents();
            statistics.Reset();
            _retryFlowStrategy.TriggerRetryFlow();
        }

        /// <summary>
        /// Blocks board input while a popup or banner is up; OnHidePopUp undoes it.
        /// </summary>
        private void OnShowPopUp()
        {
            _match3Controller.SetTouchInteraction(false);
        }
        
        private void OnHidePopUp()
        {
            _match3Controller.SetTouchInteraction(true);
        }

        /// <summary>
        /// Walks every GameContext value and builds a strategy set for each active one, so with
        /// several active the last in enum order wins; any active context other than
        /// EVENT_PARALLEL_PROGRESSION gets the default set.
        /// </summary>
        private void DefineStrategies()
        {
            foreach (GameContext flow in Enum.GetValues(typeof(GameContext)))
            {
                if (GameContextController.instance.IsContextActive(flow))
                {
                    switch (flow)
                    {
                        case GameContext.EVENT_PARALLEL_PROGRESSION:
                            _tutorialFlowStrategy = new ParallelProgressionMatch3TutorialFlow(this);
                            _goToMapStrategy = new ParallelProgressionMatch3ToMap(this);
                            _retryFlowStrategy = new ParallelProgressionRetryFlow(this);
                            // Shuffle strategies get CheckForRetry as their callback for ending
                            // the level.
                            _shuffleFlowStrategy = new ParallelProgressionShuffleFlow(this, () => CheckForRetry() );
                            _playerStatusSetup = new ParallelProgressionMatch3PlayerStatus();
                            var parallelProgressionEventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;
                            // The parallel-progression event loads its audio configs when its
                            // strategies are chosen.
                            parallelProgressionEventManager.LoadAudioConfigs();
                            break;
                        default:
                            _tutorialFlowStrategy = new DefaultMatch3TutorialFlow(this);
                            _goToMapStrategy = new DefaultMatch3ToMap(this);
                            _retryFlowStrategy = new DefaultRetryFlow(this);
                            _shuffleFlowStrategy = new DefaultShuffleFlow(this, () => CheckForRetry());
                            _playerStatusSetup = new DefaultMatch3PlayerStatus();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Strategies must be defined before InitTutorial and Setup use them; each end-of-game
        /// handler waits until no board animation runs before blocking touch and starting its flow.
        /// </summary>
        void Init()
        {
            playerGaveUp = false;
            _match3Controller = Match3Controller.instance;
            statistics = Match3Statistics.Instance;
            _animationController = BoardAnimationController.instance;
			
            DefineStrategies();
            
            _match3Controller.OnEndGameWin += ShowPostBonusPopup;

            _openGameOverPopupByShuffle = () => 
            {
                // Polls until BoardAnimationController reports no running animation, so the
                // shuffle flow never starts mid-animation.
                TPTimer.RunWhenCondition(this, () => { return !_animationController.IsAnyAnimationRunning(); }, () =>
                {
                    OnShowPopUp();
                    _shuffleFlowStrategy.TriggerShuffleFlow();
                });
            };
            _match3Controller.OnGameOverByShuffle += _openGameOverPopupByShuffle;

            _openOutOfMovesPopup = () => 
            {
                TPTimer.RunWhenCondition(this, () => { return !_animationController.IsAnyAnimationRunning(); }, () =>
                {
                    OnShowPopUp();
                    // Out of moves: banner first, then the out-of-moves popup once the banner
                    // hides.
                    ShowGameOverBanner(() => ShowOutOfMovesPopup(), EndGameType.OUT_OF_MOVES);
                });
            };
            _match3Controller.OnOutOfMoves += _openOutOfMovesPopup;
            
            _openBubbleEscapedPopup = () =>
            {
                TPTimer.RunWhenCondition( this , () => { return !_animationController.IsAnyAnimationRunning(); }, () =>
                {
                    OnShowPopUp();
                    // Bubble escaped: banner first, then straight into CheckForRetry with no offer
                    // popup.
                    ShowGameOverBanner(() =>  CheckForRetry(), EndGameType.BUBBLE_ESCAPED);
                });
            };
            _match3Controller.OnBubbleEscaped += _openBubbleEscapedPopup;
                         

            // Top bar buttons are disabled while the level runs.
            var hud = HUDController.instance.GetInstantiatedElement("TopBar");
            var hudTopBar = hud.GetComponent<Valroren.CityBuilding.HUDTopBar>();
            hudTopBar.DisableButtons();
            // Pauses every vignette on any scene load.
            SceneManager.sceneLoaded += StopAllHandles;

            _tutorialFlowStrategy.InitTutorial();
            _playerStatusSetup.Setup();

            // Back key opens the give-up popup by default during the level.
            TPBackKeyManager.SetDefaultAction(ShowGiveUp);

            loggedSpecialOffer = false;

            adMediator = TPApp.Ads.Incentivized as IIncentivizedAdNetworkMediator;
            if( adMediator == null )
            {
                FenleLix.LogError( "Match3ScreenFlowController: adMediator is null" );
            }
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Init runs before the tutorial check so strategies, handlers and the ad mediator are
        /// ready when a tutorial may open.
        /// </summary>
        void Start()
        {
            Init();
            
            DOTween.Validate();

            _tutorialFlowStrategy.CheckForTutorial();
        }

        /// <summary>
        /// Losing focus pauses every vignette; regaining it resumes those that were paused.
        /// </summary>
        private void OnApplicationFocus( bool focus )
        {
            if( focus )
            {
                ResumeAllHandles();
            }
            else
            {
                StopAllHandles();
            }
        }

        /// <summary>
        /// Same pausing and resuming as focus changes, driven by app pause instead.
        /// </summary>
        private void OnApplicationPause( bool pause )
        {
            if( !pause )
            {
                ResumeAllHandles();
            }
            else
            {
                StopAllHandles();
            }
        }

        private void OnApplicationQuit()
        {
            StopAllHandles();
        }

        /// <summary>
        /// Destroys the concierge if it still exists and unsubscribes the delegate instances stored
        /// in Init so the controller stops calling into this object.
        /// </summary>
        void OnDestroy()
        {
            if (_characterPrefab)
            {
                TPApp.InstanceManager.Destroy(_characterPrefab.gameObject);
            }

            _match3Controller.OnEndGameWin -= ShowPostBonusPopup;
            _match3Controller.OnGameOverByShuffle -= _openGameOverPopupByShuffle;
            _match3Controller.OnOutOfMoves -= _openOutOfMovesPopup;
            _match3Controller.OnBubbleEscaped -= _openBubbleEscapedPopup;
        }
    }
}
