/*
 * Drives the parallel progression map scene. On Awake it registers itself as the single instance,
 * adds the event's popup configs to the screen manager and routes the back key to ReturnToMap. On
 * Start it starts the map music and runs TriggerEventFlow, which reads the saved event progress to
 * show the info popup, advance the stage cursor, report a loss or show the reward claim; it then
 * hooks SetEndOfEventPreGameFlow to the event timeout. Leaving the event goes through ReturnToMap,
 * which exits the event and loads the main map scene.
 */
namespace Valroren.SpecialEvents
{
    using UnityEngine;
    using System;
    using FendaDex;
    using Match3;
    using Valroren.Database;
    using Valroren.ScreenFlow;
    using UniRx;
    using static FendaDex.TPApp;
    using Valroren.Skins;

    public class ParallelProgressionScreenFlow : MonoBehaviour
    {
        #region Constants

        public const string MAP_SCENE_NAME = "MapScene";
        public const string EVENT_REWARD_POPUP_ID = "parallelProgressionReward";
        public const string EVENT_INFO_POPUP_ID = "parallelProgressionInfo";
        public const string EVENT_PRE_GAME_POPUP_ID = "preGame";

        #endregion

        #region Public variables

        /// <summary>
        /// Delay handed to the stage cursor animation when the last stage was won.
        /// </summary>
        public float progressTransitionDelay = 1.2f;

        #endregion

        #region Private variables

        private static ParallelProgressionScreenFlow _instance;

        private ParallelProgressionEventManager _parallelProgressionEvent;
        /// <summary>
        /// Set on the first ReturnToMap call, so later calls from the back key, popups or taps do
        /// nothing and the map scene loads only once.
        /// </summary>
        private bool _returnToDefaultMap;
        private TPAudioHandle _mapBGMLoop;

        #endregion

        #region Init Methods

        private void Init()
        {
            instance = this;
            _parallelProgressionEvent = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;
            LoadConfigs();
            TPBackKeyManager.SetDefaultAction(ReturnToMap);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The getter creates a new GameObject with this component when none exists; AddComponent
        /// runs Awake, whose Init already sets the instance through the setter. The setter logs an
        /// error and keeps the first instance if another one tries to register.
        /// </summary>
        public static ParallelProgressionScreenFlow instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject newObject = new GameObject("ParallelProgressionScreenFlow");
                    _instance = newObject.AddComponent<ParallelProgressionScreenFlow>();
                    FenleLix.Assert(_instance != null, "ParallelProgressionScreenFlow: is null!");
                }
                return _instance;
            }

            set
            {
                if(_instance != null)
                {
                    FenleLix.LogError("ParallelProgressionScreenFlow: Should not create another instance");
                    return;
                }

                _instance = value;                
            }
        }

        public void ReturnToMap()
        {
            if (!_returnToDefaultMap)
            {   
                _returnToDefaultMap = true;
                // Switches back to the default game context and exits the event before the map
                // scene load begins.
                GameContextController.instance.SetCurrentContext(GameContext.DEFAULT, true);
                _parallelProgressionEvent.ExitEvent();
                ScreenManager.instance.LoadScene(MAP_SCENE_NAME, 3f, null); 
            }
        }

        public ParallelProgressionRewardPopup ShowRewardInfo()
        {
            ParallelProgressionRewardPopup rewardPopup = null;
            // Returns null when another screen is already active, so callers must check the
            // result.
            if (!ScreenManager.instance.HasActiveScreen())
            {
                rewardPopup = ScreenManager.instance.ShowPopup<ParallelProgressionRewardPopup>(EVENT_REWARD_POPUP_ID, null);
                rewardPopup.Init(ParallelProgressionRewardPopup.RewardPopupState.INFO);
            }
            
            return rewardPopup;
        }

        /// <summary>
        /// Same as ShowRewardInfo but in the CLAIM state, which plays the reward flight animation.
        /// </summary>
        public ParallelProgressionRewardPopup ShowRewardClaim()
        {
            ParallelProgressionRewardPopup rewardPopup = null;
            if (!ScreenManager.instance.HasActiveScreen())
            {
                rewardPopup = ScreenManager.instance.ShowPopup<ParallelProgressionRewardPopup>(EVENT_REWARD_POPUP_ID, null);
                rewardPopup.Init(ParallelProgressionRewardPopup.RewardPopupState.CLAIM);
            }
            
            return rewardPopup;
        }

        /// <summary>
        /// An ended event sends the player back to the map; otherwise the info popup is shown only
        /// if it is not already on screen.
        /// </summary>
        public void ShowInfo()
        {
            bool isEventActive = TPSingleton<SpecialEventsManager>.Instance.IsEventActive<ParallelProgressionEvent>(ParallelProgressionPersistence.GetCurrentEventId());

            if (!isEventActive)
            {
                ReturnToMap();
            }
            else if (ScreenManager.instance.GetShownPopup(EVENT_INFO_POPUP_ID) == null)
            {
                ShowInfoPopup();
            }
        }

        public TPScreenBase ShowInfoPopup()
        {
            TPScreenBase rewardPopup = ScreenManager.instance.ShowPopup(EVENT_INFO_POPUP_ID, null);
            FenleLix.Assert(rewardPopup != null, "ParallelProgressionScreenFlow: Info popup is null!");
            return rewardPopup;
        }

        /// <summary>
        /// After the pregame popup is shown, the end-of-event wiring is applied only if that popup
        /// became the active screen.
        /// </summary>
        public void ShowPreGamePopup()
        {
            PreGameScreenFlow.instance.ShowPreGame();

            if(ScreenManager.instance.GetActiveScreen().id.Equals(EVENT_PRE_GAME_POPUP_ID))
            {
                SetEndOfEventPreGameFlow();
            }            
        }

        #endregion

        #region Private methods

        private void LoadConfigs()
        {
            ScreenConfig rewardPopupConfig = _parallelProgressionEvent.dlc.GetRewardPopupConfig();
            LoadScreenConfig(rewardPopupConfig);

            ScreenConfig infoPopupConfig = _parallelProgressionEvent.dlc.GetInfoPopupConfig();
            LoadScreenConfig(infoPopupConfig);

            ScreenConfig endOfEventPopupConfig = _parallelProgressionEvent.dlc.GetEndOfEventPopupConfig();
            LoadScreenConfig(endOfEventPopupConfig);
        }

        /// <summary>
        /// Adds a config only when the screen manager lacks it, so re-entering the scene does not
        /// register the same popup twice.
        /// </summary>
        private static void LoadScreenConfig(ScreenConfig config)
        {
            if (!ScreenManager.instance.HasConfig(config))
            {
                ScreenManager.instance.AddConfig(config);
            }
        }

        /// <summary>
        /// Also called on event timeout: if the event has ended, the pregame popup's Play action is
        /// replaced by ReturnToMap, so no stage starts after the event is over.
        /// </summary>
        private void SetEndOfEventPreGameFlow()
        {
            PreGamePopup preGamePopup = ScreenManager.instance.GetShownPopup<PreGamePopup>(EVENT_PRE_GAME_POPUP_ID);
            FenleLix.Assert(preGamePopup != null);

            bool isEventActive = TPSingleton<SpecialEventsManager>.Instance.IsEventActive<ParallelProgressionEvent>(ParallelProgressionPersistence.GetCurrentEventId());

            if (!isEventActive && preGamePopup != null)
            {
                preGamePopup.OnPlay = ReturnToMap;
            }
        }

        /// <summary>
        /// On first entry the accessed flag is saved and the info popup shown. Without an event
        /// win, an ended event calls ReturnToMap but the method keeps going. A won last stage then
        /// moves the cursor forward and clears the won flag; otherwise the manager's LostEvent runs
        /// and the lost flag is cleared. With a win, the claim popup is shown and hiding it returns
        /// to the map.
        /// </summary>
        public void TriggerEventFlow()
        {
            if (!ParallelProgressionPersistence.GetPlayerAccessedEvent())
            {
                ParallelProgressionPersistence.SetPlayerAccessedEvent();
                ShowInfo();
            }

            string currentEventID = ParallelProgressionPersistence.GetCurrentEventId();
            bool playerWonParallelEvent = ParallelProgressionPersistence.GetPlayerWon();
            bool isEventActive = TPSingleton<SpecialEventsManager>.Instance.IsEventActive<ParallelProgressionEvent>(currentEventID);

            if (!playerWonParallelEvent)
            {
                if (!isEventActive)
                {
                    ReturnToMap();
                }
                
                if (ParallelProgressionPersistence.GetWonLastStage())
                {
                    StageProgressAnimationController.instance.MoveCursorForward(progressTransitionDelay);
                    TPSingleton<PlayerStatus>.Instance.wonMatch3Stage = false;
                }
                else
                {
                    TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager.LostEvent();
                    TPSingleton<PlayerStatus>.Instance.lostMatch3Stage = false;
                }
            }
            else
            {
                ParallelProgressionRewardPopup rewardPopup = ShowRewardClaim();
                FenleLix.Assert(rewardPopup != null);

                rewardPopup.OnHide += ReturnToMap;
            }
        }

        #endregion

        #region MonoBehaviour methods

        void Awake()
        {
            Init();
        }

        private void Start()
        {
            ParallelProgressionEventManager parallelProgressionEventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;
            parallelProgressionEventManager.LoadAudioConfigs();
            AudioManager.TransitionToDefaultSnapshot(0.2f);
            // The handle is kept so OnDestroy can stop the map music.
            _mapBGMLoop = TPApp.Audio.PlaySound("mus_tropicalmatch3_map_loop", true, -1);
            TriggerEventFlow();
            // Subscribed after the flow runs; OnDestroy removes it if the manager still exists.
            parallelProgressionEventManager.OnEventTimeout += SetEndOfEventPreGameFlow;
        }

        private void OnDestroy()
        {
            _mapBGMLoop.Stop();
            ParallelProgressionEventManager parallelProgressionEventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;
            if (parallelProgressionEventManager != null)
            {
                parallelProgressionEventManager.OnEventTimeout -= SetEndOfEventPreGameFlow;
            }
        }

        #endregion
    }
}
