/*
 * Keeps the player's saved progress and balances for the match-3 game in one singleton that
 * survives scene loads. Lives, SC, shells and booster counts go through the TPApp.Credits store,
 * while the stage index, booster lock flags, mission and narrative strings, settings and
 * timestamps go into PlayerPrefs. Nearly all accessors are static, so callers need no instance;
 * the instance holds in-memory session state such as the lost-stage flags and the cached last
 * stage. The lives, SC, shell, booster and stage setters raise static events after writing, so
 * listeners see the stored value. Stage reads and writes are routed by the active progression
 * context, which keeps the default campaign and the parallel-progression event on separate stage
 * indexes.
 */
#region

using System;
using DigitalCookie.TUIOUnity;
using Valroren;
using Valroren.RemoteConfig;
using Valroren.SpecialEvents;
using Valroren.Utils;
using FendaDex;
using UnityEngine;
using Debug = UnityEngine.Debug;

#endregion

namespace Match3
{
    /// <summary>
    /// Static members work without an instance, except GetPlayerFinishedMatch3, which reads
    /// lastStageOfMatch3Progression through Instance.
    /// </summary>
    public class PlayerStatus : TPSingleton<PlayerStatus>
    {
        /// <summary>
        /// PlayerPrefs key for the stage index of the default progression context only. The
        /// parallel-progression event keeps its stage elsewhere, so reading this key directly
        /// bypasses the context routing below.
        /// </summary>
        public const string STAGE_INDEX_KEY = "stageIndex";
        public const string JUST_PRONOUN_LOCALE_KEY = "input_name_title_3";
        /// <summary>
        /// Source tag sent with the three pre-game boosters that are granted when a pre-game
        /// booster unlocks.
        /// </summary>
        private const string PLAYER_UNLOCKED_GAME_BOOSTER_LOCATION = "kPlayerUnlocked";
        public const string CURRENT_CHAPTER_KEY = "currentChapter";
        public const string CURRENT_DAY_KEY = "currentDay";
        public const string ACTIVE_MISSIONS_KEY = "activeMissions";
        public const string DEFAULT_MISSION_VALUE = "";
        public const string COMPLETED_MISSIONS_KEY = "completedMissions";
        public const string TOTAL_COMPLETED_MISSIONS_KEY = "completedMissionsTotal";
        public const string COMPLETED_NARRATIVES_KEY = "completedNarratives";
        public const string PLAYER_LIVES_KEY = "playerLives";
        public const string PLAYER_SC_KEY = "playerSC";
        public const string PLAYER_SHELLS_KEY = "playerShells";
        public const string PLAYER_WON_MATCH3_KEY = "wonLastMatch3";
        public const string NUMBER_OF_TIMES_ON_LEVEL_KEY = "numberOfTimesOnActualLevel";
        /// <summary>
        /// Holds 1 while a life is waiting to be deducted and 0 once the match is settled either
        /// way. It is kept in PlayerPrefs, so the pending state outlasts the session.
        /// </summary>
        public const string PLAYER_HAS_LIVES_TO_BE_CONSUMED_KEY = "hasLifeToBeCollected";

        public const string NOTIFICATION_SETTINGS_KEY = "localNotificationSettings";

        public const string MUTE_SETTINGS_KEY = "muteSettings";

        public const string END_OF_MATCH3_KEY = "endOfMatch3";
        public const string END_OF_STORY_KEY = "endOfStory";
        public const string LAST_MATCH3_STAGE = "lastStageOfMatch3";
        /// <summary>
        /// Only the key's presence matters: GetIsHUDUnlocked checks HasKey and never reads the
        /// stored value.
        /// </summary>
        public const string UNLOCKED_HUD_KEY = "enabledHUDelementsKey";

        public const string LAST_APPLICATION_PAUSE_DATE_KEY = "lastApplicationPauseDate";
        public const string FIRST_FACEBOOK_LOGIN_KEY = "firstFacebookLoginKey";
        public const string LAST_FACEBOOK_INVITE_FRIENDS_DATE_KEY = "lastFacebookInviteFriends";
        public const string LAST_FACEBOOK_ASKED_FOR_LIVES_FRIENDS = "lastFacebookAskedForLivesFriend";

        public const string IN_GAME_BOOSTER_PREFIX_KEY = "inGameBooster_";
        public const string PRE_GAME_BOOSTER_PREFIX_KEY = "preGameBooster_";

        /// <summary>
        /// Lock flags are stored under this prefix followed directly by the enum name, with no
        /// separator. For example, preGameBoosterLocked plus MORE_MOVES gives
        /// preGameBoosterLockedMORE_MOVES. A value of 0 or no key means locked, and 1 means
        /// unlocked.
        /// </summary>
        public const string PRE_GAME_BOOSTER_LOCKED_PREFIX_KEY = "preGameBoosterLocked";
        public const string IN_GAME_BOOSTER_LOCKED_PREFIX_KEY = "inGameBoosterLocked";

        /// <summary>
        /// Source tag for the starting lives and shells written by SetInitialCredits.
        /// </summary>
        private const string INITIAL_CREDITS_SOURCE_KEY = "kInitial";
        
        /// <summary>
        /// Replaced with a new BoosterInfo each time Init runs.
        /// </summary>
        public BoosterInfo playerBoosters;
        public BoosterInfo.PreGameBoosters rewardedBooster;

        private bool _lostAllLives;
        private bool _lostMatch3Stage;
        /// <summary>
        /// -1 marks the cached last stage as not yet read from remote config.
        /// </summary>
        private int _lastStage = -1;
        /// <summary>
        /// -1 means no lost stage is recorded, and ClearMostRecentLostStage and
        /// IsMostRecentLostStageValid use the same sentinel. The value is held in memory only, so
        /// it resets when the app restarts.
        /// </summary>
        private int _mostRecentLostStage = -1;
        
        private StoryConfig _storyConfig;
        
        /// <summary>
        /// Stored values for wonMatch3Stage. A missing key reads as 0, so a fresh install counts as
        /// not having won.
        /// </summary>
        private const int wonLastMatch3True = 1;
        private const int wonLastMatch3False = 0;
        
        /// <summary>
        /// Computes the last stage of the match-3 progression on first read: the remote-config
        /// value capped by Match3Constants.LAST_STAGE. Config can therefore shorten the progression
        /// but never extend it past the built-in last stage; a config of 500 against a smaller
        /// LAST_STAGE yields LAST_STAGE. The result stays cached on the instance, so later
        /// remote-config changes are not picked up.
        /// </summary>
        public int lastStageOfMatch3Progression
        {
            get
            {
                if (this._lastStage == -1)
                {
                    this._lastStage =
                        Math.Min(ValrorenEconomyRemoteConfig.GetMatch3RemoteConfig().lastStageOfMatch3,
                            Match3Constants.LAST_STAGE);
                }

                return _lastStage;
            }
        }

        public bool wonMatch3Stage
        {
            // Persisted as 1 or 0, unlike lostMatch3Stage, which lives only in memory. Any stored
            // value other than 1 reads as false.
            get => PlayerPrefs.GetInt(PLAYER_WON_MATCH3_KEY, wonLastMatch3False).Equals(wonLastMatch3True);
            set
            {
                if (value)
                {
                    PlayerPrefs.SetInt(PLAYER_WON_MATCH3_KEY, wonLastMatch3True);
                }
                else
                {
                    PlayerPrefs.SetInt(PLAYER_WON_MATCH3_KEY, wonLastMatch3False);
                }
            }
        }

        public bool lostMatch3Stage
        {
            get => _lostMatch3Stage;
            set => _lostMatch3Stage = value;
        }

        public int mostRecentLostStage
        {
            get { return this._mostRecentLostStage; }
            set { this._mostRecentLostStage = value; }
        }

        public void ClearMostRecentLostStage()
        {
            this._mostRecentLostStage = -1;
        }

        public bool IsMostRecentLostStageValid()
        {
            return this._mostRecentLostStage != -1;
        }


        #region Player SC

        /// <summary>
        /// Raised by NotifySCChanges after each SC write made through this class, and by
        /// OnCreditsChanged when the changed credit's name equals PLAYER_SC_KEY.
        /// </summary>
        public static event Action SCChanged;

        public const int MAX_SC = 999999;

        /// <summary>
        /// User-property name under which NotifySCChanges reports the SC balance to analytics.
        /// </summary>
        private const string CurrentSC = "current_sc";

        #endregion

        /// <summary>
        /// Writes the starting balances of 5 lives and 0 shells, tagged with the initial-credits
        /// source. SC and boosters are left as they are.
        /// </summary>
        public static void SetInitialCredits()
        {
            SetCurrentLives(START_LIVES, INITIAL_CREDITS_SOURCE_KEY);
            SetCurrentShells(START_SHELLS, INITIAL_CREDITS_SOURCE_KEY);
        }

        /// <summary>
        /// Restores full lives and sends the progression back to stage 1 through
        /// ProgressionController. Currency, shells, boosters and story progress are not touched.
        /// </summary>
        public static void ResetGame(string source)
        {
            PlayerStatus.SetCurrentLives(START_LIVES, source);
            ProgressionController.SetCurrentStageIndex(1);
        }

        #region Player Lives

        public const int MAX_LIVES = 5;

        private const int START_LIVES = 5;

        public static event Action<int> currentLivesChanged;

        /// <summary>
        /// Writes the value straight into the credit store, then raises currentLivesChanged with
        /// the new total rather than a change amount.
        /// </summary>
        public static void SetCurrentLives(int lives, string source)
        {
            TPApp.Credits.SetCredits(TPCreditType.playerLives, lives, source);
            currentLivesChanged?.Invoke(lives);
        }

        public static int GetCurrentLives()
        {
            // The credit store's value is cast to int, which truncates any fraction.
            return (int) TPApp.Credits.GetCreditValue(TPCreditType.playerLives);
        }

        /// <summary>
        /// Marks one life as at stake for the current match; ConsumeLifeByGameLose or
        /// LiberateLifeByGameWin settles it later. Calling this twice still stores 1, so at most
        /// one life is ever pending.
        /// </summary>
        public static void RegisterLifeToBeConsumed()
        {
            PlayerPrefs.SetInt(PLAYER_HAS_LIVES_TO_BE_CONSUMED_KEY, 1);
        }

        /// <summary>
        /// Deducts the pending life, if any, through LivesManager with source kGameLose, then
        /// clears the flag, so a second call for the same match deducts nothing. With the flag at 1
        /// this passes -1 to IncreaseLives; with 0 nothing happens.
        /// </summary>
        public static void ConsumeLifeByGameLose()
        {
            var lifeConsumed = PlayerPrefs.GetInt(PLAYER_HAS_LIVES_TO_BE_CONSUMED_KEY, 0);
            
            if (lifeConsumed != 0)
            {
                LivesManager.instance.IncreaseLives(-lifeConsumed, "kGameLose", 0f);

                // removing life that will be collected from "PlayerPrefs <PlayerStatus.PLAYER_HAS_LIVES_TO_BE_CONSUMED_KEY>"
                PlayerPrefs.SetInt(PLAYER_HAS_LIVES_TO_BE_CONSUMED_KEY, 0);
            }
        }

        /// <summary>
        /// Clears the pending flag without touching the lives total, so a won match keeps its life.
        /// </summary>
        public static void LiberateLifeByGameWin()
        {
            // removing life that will be collected from "PlayerPrefs <PlayerStatus.PLAYER_HAS_LIVES_TO_BE_CONSUMED_KEY>"
            PlayerPrefs.SetInt(PLAYER_HAS_LIVES_TO_BE_CONSUMED_KEY, 0);
        }
        
        /// <summary>
        /// Session-only flag; unlike the counters in this region, it is not saved to PlayerPrefs.
        /// </summary>
        public bool LostAllLives
        {
            get => this._lostAllLives;
            set => this._lostAllLives = value;
        }
        
        public  static int GetNumberOfTimesOnActualLevel()
        {
            // Attempt counter for the current level; it reads 0 when never written.
            return PlayerPrefs.GetInt(NUMBER_OF_TIMES_ON_LEVEL_KEY, 0);
        }

        /// <summary>
        /// Listeners receive a change amount rather than the new count: +1 for each increment, and
        /// minus the old count on reset.
        /// </summary>
        public static event Action<int> currentNumberOfTimesChanged;

        public static void IncrementNumberOfTimesOnActualLevel()
        {
            var numberOfTimesOnActualLevel = GetNumberOfTimesOnActualLevel();

            // Read and write are separate PlayerPrefs calls, so the counter goes up by exactly one
            // per call from 0 upward.
            PlayerPrefs.SetInt(NUMBER_OF_TIMES_ON_LEVEL_KEY, numberOfTimesOnActualLevel + 1);
            
            currentNumberOfTimesChanged?.Invoke(1);
        }

        public static void ResetNumberOfTimesOnActualLevel()
        {
            // The old count is read before the write so the reset event can report its negative.
            // For example, a count of 4 becomes 0 and listeners receive -4, so adding every change
            // amount they received comes back to zero.
            var numberOfTimesOnActualLevel = GetNumberOfTimesOnActualLevel();
            
            PlayerPrefs.SetInt(NUMBER_OF_TIMES_ON_LEVEL_KEY, 0);
            
            currentNumberOfTimesChanged?.Invoke(-1 * numberOfTimesOnActualLevel);
        }
        #endregion

        #region Player SC

        /// <summary>
        /// Adds a signed amount to SC, floors the result at 0, stores it, and notifies analytics
        /// and listeners through NotifySCChanges. For example, 30 SC with an amount of -50 gives
        /// -20, which is stored as 0, and 0 is returned. The return value is the stored balance,
        /// not the requested one.
        /// </summary>
        public static int IncrementSC(int amount, string source)
        {
            var newSC = GetCurrentSC() + amount;

            newSC = newSC <= 0 ? 0 : newSC;

            TPApp.Credits.SetCredits(TPCreditType.playerSC, newSC, source);

            NotifySCChanges();

            return newSC;
        }

        public static void DecrementSC(int amount, string source)
        {
            // The sign of amount is ignored and the amount is always subtracted: DecrementSC(10)
            // and DecrementSC(-10) both remove 10, with the floor at 0 coming from IncrementSC.
            IncrementSC(-Math.Abs(amount), source);
        }

        /// <summary>
        /// Stores the given value as it is, without the zero floor that IncrementSC applies, then
        /// notifies the same way.
        /// </summary>
        public static void SetCurrentSC(int sc, string source)
        {
            TPApp.Credits.SetCredits(TPCreditType.playerSC, sc, source);

            NotifySCChanges();
        }

        public static int GetCurrentSC()
        {
            return (int) TPApp.Credits.GetCreditValue(TPCreditType.playerSC);
        }

        #endregion

        #region Player Shells

        public const int MAX_SHELLS = 9999;

        private const int START_SHELLS = 0;

        public static event Action currentShellsChanged;

        /// <summary>
        /// Writes the shell total straight into the credit store and raises currentShellsChanged.
        /// The event carries no value, so listeners must call GetCurrentShells to get the total.
        /// </summary>
        public static void SetCurrentShells(
            int shells,
            string source)
        {
            TPApp.Credits.SetCredits(TPCreditType.playerShells,
                shells,
                source);

            currentShellsChanged?.Invoke();
        }

        public static int GetCurrentShells()
        {
            return (int) TPApp.Credits.GetCreditValue(TPCreditType.playerShells);
        }

        #endregion

        #region Player Stage

        private static void UpdateCurrentStageStrategy(int newCurrentStage)
        {
            // Resolves the active progression context from GameContextController and forwards to
            // the context-specific overload.
            var selectedContext = GameContextController.instance.progressionContext;

            UpdateCurrentStageStrategy(selectedContext, newCurrentStage);
        }

        private static void UpdateCurrentStageStrategy(GameContext selectedContext, int newCurrentStage)
        {
            // Routes the stage write by context: the parallel-progression event uses its own
            // persistence, while DEFAULT and any other context write the STAGE_INDEX_KEY entry in
            // PlayerPrefs.
            switch (selectedContext)
            {
                case GameContext.EVENT_PARALLEL_PROGRESSION:
                {
                    ParallelProgressionPersistence.UpdateCurrentStage(newCurrentStage);
                    break;
                }
                case GameContext.DEFAULT:
                default:
                {
                    PlayerPrefs.SetInt(STAGE_INDEX_KEY, newCurrentStage);
                    break;
                }
            }
        }

        public static event Action<int> currentStageChanged;

        /// <summary>
        /// Writes to whichever context is active, then raises currentStageChanged with the new
        /// index. The event does not say which context changed.
        /// </summary>
        public static void UpdateCurrentStage(int newCurrentStage)
        {
            UpdateCurrentStageStrategy(newCurrentStage);

            currentStageChanged?.Invoke(newCurrentStage);
        }
        
        private static int GetCurrentStageStrategy()
        {
            var selectedContext = GameContextController.instance.progressionContext;
            
            return GetCurrentStageStrategy(selectedContext);
        }
        
        private static int GetCurrentStageStrategy(GameContext selectedContext)
        {
            // Mirrors the write routing. An unwritten default-context stage reads as 1, so a new
            // player starts on stage 1.
            switch (selectedContext)
            {
                case GameContext.EVENT_PARALLEL_PROGRESSION:
                {
                    return ParallelProgressionPersistence.GetCurrentStage();
                }
                case GameContext.DEFAULT:
                default:
                {
                    return PlayerPrefs.GetInt(STAGE_INDEX_KEY, 1);
                }
            }
        }

        /// <summary>
        /// Reads a given context's stage regardless of which context is active.
        /// </summary>
        public static int GetCurrentStageIndex(GameContext context)
        {
            return GetCurrentStageStrategy(context);
        }

        public static int GetCurrentStageIndex()
        {
            return GetCurrentStageStrategy();
        }

        /// <summary>
        /// Always reads the default campaign stage, even while the parallel-progression event is
        /// active.
        /// </summary>
        public static int GetDefaultContextStageIndex()
        {
            return GetCurrentStageStrategy(GameContext.DEFAULT);
        }

        public static void SetPlayerFinishedMatch3(bool value)
        {
            // Stores the flag as 1 or 0 under END_OF_MATCH3_KEY.
            PlayerPrefs.SetInt(END_OF_MATCH3_KEY, !value ? 0 : 1);
        }

        public static bool GetPlayerFinishedMatch3()
        {
            // Finished means the active context's stage index is past the last progression stage;
            // with a last stage of 300, the player counts as finished at stage 301. This needs the
            // singleton instance, because the last stage is an instance property.
            return GetCurrentStageIndex() > Instance.lastStageOfMatch3Progression;
        }

        #endregion

        #region Boosters

        public static event Action preGameBoosterChanged;

        /// <summary>
        /// Read-modify-write through the credit store: the change is added to the current count and
        /// passed to SetPreGameBoosterAmount, which refuses a negative total. For example, 2 held
        /// plus -3 gives -1, so a warning is logged and the count stays 2.
        /// </summary>
        public static void UpdatePreGameBooster(BoosterInfo.PreGameBoosters booster, int amount, string source)
        {
            var preGameBoosterValue = GetPreGameBoosterAmount(booster);
            SetPreGameBoosterAmount(booster, preGameBoosterValue + amount, source);
        }
        
        /// <summary>
        /// Returns 0 when BoosterUtils has no credit type for the booster, so unmapped boosters
        /// read as empty instead of failing.
        /// </summary>
        public static int GetPreGameBoosterAmount(BoosterInfo.PreGameBoosters booster)
        {
            TPCreditType? preGameBoosterCreditType;
            if (BoosterUtils.TryGetPreGameBoosterCreditType(booster, out preGameBoosterCreditType) == false)
                return 0;
            var creditValue = TPApp.Credits.GetCreditValue(preGameBoosterCreditType.Value);
            return (int) creditValue;
        }

        public static event Action inGameBoosterChanged;

        public static void UpdateInGameBooster(BoosterInfo.InGameBoosters booster, int amount, string source)
        {
            var inGameBoosterValue = GetInGameBoosterAmount(booster);
            SetInGameBoosterAmount(booster, inGameBoosterValue + amount, source);
        }

        public static void SetInGameBoosterAmount(
            BoosterInfo.InGameBoosters booster, int amount, string source)
        {
            // Negative totals are refused with a warning, and unmapped boosters are skipped
            // silently. In both cases nothing is stored and inGameBoosterChanged is not raised.
            if (amount < 0)
            {
                FenleLix.LogWarning("[PlayerStatus] Cant set in game booster to less than 0!");
                return;
            }
            TPCreditType? inGameBoosterCreditType;
            if (BoosterUtils.TryGetInGameBoosterCreditType(booster, out inGameBoosterCreditType) == false)
                return;
            TPApp.Credits.SetCredits(inGameBoosterCreditType.Value, amount, source);
            inGameBoosterChanged?.Invoke();
        }

        public static void SetPreGameBoosterAmount(
            BoosterInfo.PreGameBoosters booster, int amount, string source)
        {
            // Same guards as the in-game setter; preGameBoosterChanged is raised only after a
            // successful write.
            if (amount < 0)
            {
                FenleLix.LogWarning("[PlayerStatus] Cant set pre game booster to less than 0!");
                return;
            }
            TPCreditType? preGameBoosterCreditType;
            if (BoosterUtils.TryGetPreGameBoosterCreditType(booster, out preGameBoosterCreditType) == false)
                return;

            TPApp.Credits.SetCredits(preGameBoosterCreditType.Value, amount, source);
            preGameBoosterChanged?.Invoke();
        }

        public static int GetInGameBoosterAmount(BoosterInfo.InGameBoosters booster)
        {
            TPCreditType? inGameBoosterCreditType;
            if (BoosterUtils.TryGetInGameBoosterCreditType(booster, out inGameBoosterCreditType) == false)
                return 0;
            var creditValue = TPApp.Credits.GetCreditValue(inGameBoosterCreditType.Value);
            return (int) creditValue;
        }

        public static bool IsBoosterLocked(BoosterInfo.PreGameBoosters booster)
        {
            // Locked when the flag is 0 or has never been written; any other stored value counts
            // as unlocked.
            return PlayerPrefs.GetInt(PRE_GAME_BOOSTER_LOCKED_PREFIX_KEY + booster, 0).Equals(0);
        }

        public static bool IsBoosterLocked(BoosterInfo.InGameBoosters booster)
        {
            return PlayerPrefs.GetInt(IN_GAME_BOOSTER_LOCKED_PREFIX_KEY + booster, 0).Equals(0);
        }

        public static void UnlockBooster(BoosterInfo.InGameBoosters booster)
        {
            // Unlocking an in-game booster only sets the flag and grants no starting stock, unlike
            // the pre-game overload.
            if (!IsBoosterLocked(booster))
                return;
            PlayerPrefs.SetInt(IN_GAME_BOOSTER_LOCKED_PREFIX_KEY + booster, 1);
        }

        public static void UnlockBooster(BoosterInfo.PreGameBoosters booster)
        {
            // The early return makes the grant one-time: the first unlock sets the flag and adds 3
            // of the booster to the player's stock, and later calls find it unlocked and do
            // nothing. LockBooster resets the flag, so relocking and then unlocking grants 3
            // again.
            if (!IsBoosterLocked(booster))
                return;
            PlayerPrefs.SetInt(PRE_GAME_BOOSTER_LOCKED_PREFIX_KEY + booster, 1);
            UpdatePreGameBooster(booster, 3, PLAYER_UNLOCKED_GAME_BOOSTER_LOCATION);
        }

        public static void LockBooster(BoosterInfo.InGameBoosters booster)
        {
            // Sets the flag back to 0 without removing any stock the player holds.
            PlayerPrefs.SetInt(IN_GAME_BOOSTER_LOCKED_PREFIX_KEY + booster, 0);
        }

        public static void LockBooster(BoosterInfo.PreGameBoosters booster)
        {
            PlayerPrefs.SetInt(PRE_GAME_BOOSTER_LOCKED_PREFIX_KEY + booster, 0);
        }

        public static void UnlockBoosters()
        {
            // Unlocks each booster whose remote-config threshold the active context's stage index
            // has reached. The comparison is >=, so a threshold of 5 unlocks on stage 5. Each
            // check also requires the booster to still be locked, so repeated runs, such as the
            // one in Init at each startup, grant the pre-game starting stock only once.
            var currentStageIndex = PlayerStatus.GetCurrentStageIndex();
            
            var boosterRemoteConfig = ValrorenEconomyRemoteConfig.GetBoosterRemoteConfig();

            var boosterMoreMovesUnlockStageIndex = boosterRemoteConfig.unlockPreGameMoreMoves;
            var boosterLineAreaUnlockStageIndex = boosterRemoteConfig.unlockPreGameLineArea;
            var boosterRainbowUnlockStageIndex = boosterRemoteConfig.unlockPreGameRainbow;
            var boosterDoubleLineUnlockStageIndex = boosterRemoteConfig.unlockPreGameDoubleLine;
            var boosterDoubleAreaUnlockStageIndex = boosterRemoteConfig.unlockPreGameDoubleArea;
            var boosterRainbowAreaUnlockStageIndex = boosterRemoteConfig.unlockPreGameRainbowArea;
            var boosterPopsicleUnlockStageIndex = boosterRemoteConfig.unlockInGamePopsicle;
            var boosterPopsicleLineUnlockStageIndex = boosterRemoteConfig.unlockInGamePopsicleLine;
            var boosterRainbowInGameUnlockStageIndex = boosterRemoteConfig.unlockInGameRainbow;

            if (currentStageIndex >= boosterMoreMovesUnlockStageIndex &&
                IsBoosterLocked(BoosterInfo.PreGameBoosters.MORE_MOVES))
                UnlockBooster(BoosterInfo.PreGameBoosters.MORE_MOVES);

            if (currentStageIndex >= boosterLineAreaUnlockStageIndex &&
                IsBoosterLocked(BoosterInfo.PreGameBoosters.LINE_AREA))
                UnlockBooster(BoosterInfo.PreGameBoosters.LINE_AREA);

            if (currentStageIndex >= boosterRainbowUnlockStageIndex &&
                IsBoosterLocked(BoosterInfo.PreGameBoosters.RAINBOW))
                UnlockBooster(BoosterInfo.PreGameBoosters.RAINBOW);

            if (currentStageIndex >= boosterDoubleLineUnlockStageIndex &&
                IsBoosterLocked(BoosterInfo.PreGameBoosters.DOUBLE_LINE))
                UnlockBooster(BoosterInfo.PreGameBoosters.DOUBLE_LINE);

            if (currentStageIndex >= boosterDoubleAreaUnlockStageIndex &&
                IsBoosterLocked(BoosterInfo.PreGameBoosters.DOUBLE_AREA))
                UnlockBooster(BoosterInfo.PreGameBoosters.DOUBLE_AREA);

            if (currentStageIndex >= boosterRainbowAreaUnlockStageIndex &&
                IsBoosterLocked(BoosterInfo.PreGameBoosters.RAINBOW_AREA))
                UnlockBooster(BoosterInfo.PreGameBoosters.RAINBOW_AREA);
            
            if (currentStageIndex >= boosterPopsicleUnlockStageIndex &&
                IsBoosterLocked(BoosterInfo.InGameBoosters.POPSICLE))
                UnlockBooster(BoosterInfo.InGameBoosters.POPSICLE);

            if (currentStageIndex >= boosterPopsicleLineUnlockStageIndex &&
                IsBoosterLocked(BoosterInfo.InGameBoosters.POPSICLE_LINE))
                UnlockBooster(BoosterInfo.InGameBoosters.POPSICLE_LINE);

            if (currentStageIndex >= boosterRainbowInGameUnlockStageIndex &&
                IsBoosterLocked(BoosterInfo.InGameBoosters.RAINBOW))
                UnlockBooster(BoosterInfo.InGameBoosters.RAINBOW);
            
        }

        #endregion

        #region User Missions/Story

        public static void SetCurrentChapter(int chapter)
        {
            // Story position values are plain PlayerPrefs ints that read as 0 when unwritten;
            // these setters raise no events.
            PlayerPrefs.SetInt(CURRENT_CHAPTER_KEY, chapter);
        }

        public static void SetCurrentDay(int day)
        {
            PlayerPrefs.SetInt(CURRENT_DAY_KEY, day);
        }

        public static int GetCurrentChapter()
        {
            return PlayerPrefs.GetInt(CURRENT_CHAPTER_KEY, 0);
        }

        public static int GetCurrentDay()
        {
            return PlayerPrefs.GetInt(CURRENT_DAY_KEY, 0);
        }

        public static void SetTotalCompletedMissions(int newTotal)
        {
            PlayerPrefs.SetInt(TOTAL_COMPLETED_MISSIONS_KEY, newTotal);
        }

        public static int GetTotalCompletedMissions()
        {
            return PlayerPrefs.GetInt(TOTAL_COMPLETED_MISSIONS_KEY, 0);
        }

        public static void SetCompletedMissions(string completedMissions)
        {
            // Missions and narratives are stored as opaque strings whose format the callers
            // decide; an unwritten key reads as an empty string.
            PlayerPrefs.SetString(COMPLETED_MISSIONS_KEY, completedMissions);
        }

        public static string GetCompletedMissions()
        {
            return PlayerPrefs.GetString(COMPLETED_MISSIONS_KEY, String.Empty);
        }

        public static void SetActiveMissions(string currentMissions)
        {
            PlayerPrefs.SetString(ACTIVE_MISSIONS_KEY, currentMissions);
        }

        public static string GetActiveMissions()
        {
            return PlayerPrefs.GetString(ACTIVE_MISSIONS_KEY, String.Empty);
        }

        public static void SetCompletedNarratives(string completedNarratives)
        {
            PlayerPrefs.SetString(COMPLETED_NARRATIVES_KEY, completedNarratives);
        }

        public static string GetCompletedNarratives()
        {
            return PlayerPrefs.GetString(COMPLETED_NARRATIVES_KEY, String.Empty);
        }

        public static void SetPlayerName(string pronounLocaleKey, string name)
        {
            // Switches the localization language to English only long enough to translate the
            // pronoun for the analytics event, then restores the player's language before going
            // on.
            var currentLanguage = I2.Loc.LocalizationManager.CurrentLanguage;
            I2.Loc.LocalizationManager.CurrentLanguage = "English";
            var localizedPronoun = I2.Loc.LocalizationManager.GetTermTranslation(pronounLocaleKey);

            I2.Loc.LocalizationManager.CurrentLanguage = currentLanguage;

            // analytics
            var userSetupEvent = new Valroren.Analytics.UserSetupEvent(localizedPronoun, name);
            userSetupEvent.Submit();

            // Saves the locale key rather than the translated text, so GetPlayerName can translate
            // the pronoun into whatever language is current when it is read.
            PlayerPrefs.SetString("playerPronounLocaleKey", pronounLocaleKey);
            PlayerPrefs.SetString("playerName", name);
        }

        public static string GetPlayerName()
        {
            // Builds the display name in the current language. Returns an empty string when either
            // the pronoun translation or the stored name is empty, which includes a player who
            // never set a name.
            var localeKey = PlayerPrefs.GetString("playerPronounLocaleKey", string.Empty);
            var pronoun = I2.Loc.LocalizationManager.GetTermTranslation(localeKey);
            var playerName = PlayerPrefs.GetString("playerName", string.Empty);

            if (string.IsNullOrEmpty(pronoun) || string.IsNullOrEmpty(playerName))
            {
                return string.Empty;
            }

            // When the stored key is JUST_PRONOUN_LOCALE_KEY, the name is returned alone;
            // otherwise LocalizationUtils joins the pronoun and the name.
            return localeKey.Equals(JUST_PRONOUN_LOCALE_KEY)
                ? $"{playerName}"
                : LocalizationUtils.LocalizedConcatenatePronoun(pronoun, playerName);
        }

        #endregion

        private void OnCreditsChanged(string name, float quantity)
        {
            // Raises SCChanged only when the changed credit's name equals PLAYER_SC_KEY, and
            // ignores every other credit.
            if (name.Equals(PLAYER_SC_KEY))
            {
                SCChanged?.Invoke();
            }
        }

        public static bool GetLocalNotificationSettings()
        {
            // Only a stored 1 counts as enabled, so notifications are off until this is explicitly
            // set.
            int settings = PlayerPrefs.GetInt(NOTIFICATION_SETTINGS_KEY, 0);

            return settings == 1;
        }

        public static void SetLocalNotificationSettings(bool enable)
        {
            PlayerPrefs.SetInt(NOTIFICATION_SETTINGS_KEY, !enable ? 0 : 1);
        }

        public static void SetMuteStatus(MuteSettings settings)
        {
            PlayerPrefs.SetInt(MUTE_SETTINGS_KEY, (int) settings);
        }

        public static MuteSettings GetMuteStatus()
        {
            // An unwritten setting casts 0 to MuteSettings.
            return (MuteSettings) PlayerPrefs.GetInt(MUTE_SETTINGS_KEY, 0);
        }

        public static void SetIsHUDUnlocked(bool value)
        {
            // Clearing deletes the key instead of storing 0, because GetIsHUDUnlocked only tests
            // whether the key exists.
            if (value)
            {
                PlayerPrefs.SetInt(UNLOCKED_HUD_KEY, 1);
            }
            else
            {
                PlayerPrefs.DeleteKey(UNLOCKED_HUD_KEY);
            }
        }

        public static void SetFirstFacebookLogin()
        {
            // Overwrites the value on each call, so the stored time is from the latest call. It is
            // written with DateTime.Now.ToString, which uses the current culture's format.
            PlayerPrefs.SetString(FIRST_FACEBOOK_LOGIN_KEY, DateTime.Now.ToString());
        }

        public static DateTime GetFirstFacebookLogin()
        {
            // Returns default(DateTime), which equals DateTime.MinValue, when nothing is stored or
            // the string does not parse in the current culture.
            return DateTime.TryParse(PlayerPrefs.GetString(FIRST_FACEBOOK_LOGIN_KEY, String.Empty), out var result)
                ? result
                : default;
        }

        public static bool GetIsHUDUnlocked()
        {
            return PlayerPrefs.HasKey(UNLOCKED_HUD_KEY);
        }

        public static void NotifySCChanges()
        {
            // Pushes the current SC balance to analytics as a user property, then raises
            // SCChanged. It runs after each SC write in this class.
            var key = CurrentSC;
            TPSingleton<TPAnalytics>.Instance.SetUserProperty(
                key, GetCurrentSC().ToString());

            SCChanged?.Invoke();
        }

        // private methods

        ///\brief remove redundancy in Monobehaviors with a template Awake() pattern
        private void Init()
        {
            // Keeps the object across scene loads, creates a fresh BoosterInfo, and applies any
            // booster unlocks that the current stage already qualifies for.
            DontDestroyOnLoad(gameObject);
            playerBoosters = new BoosterInfo();
            UnlockBoosters();
        }

        // Last application pause date

        public static void UpdateLastApplicationPauseDate()
        {
            // Local time in the current culture's string format. GetLastApplicationPauseDate
            // returns DateTime.MinValue when nothing is stored or the string does not parse.
            PlayerPrefs.SetString(LAST_APPLICATION_PAUSE_DATE_KEY, DateTime.Now.ToString());
        }

        public static DateTime GetLastApplicationPauseDate()
        {
            return DateTime.TryParse(PlayerPrefs.GetString(LAST_APPLICATION_PAUSE_DATE_KEY, String.Empty), out var parsedDate)
                ? parsedDate
                : DateTime.MinValue;
        }

        public static void SetLastFacebookInviteFriendsDate(DateTime dateTime)
        {
            // Stored in the current culture's string format and read back by TryParse, which
            // yields DateTime.MinValue on failure.
            PlayerPrefs.SetString(LAST_FACEBOOK_INVITE_FRIENDS_DATE_KEY, dateTime.ToString());
        }

        public static DateTime GetLastFacebookInviteFriendsDate()
        {
            return DateTime.TryParse(PlayerPrefs.GetString(LAST_FACEBOOK_INVITE_FRIENDS_DATE_KEY, String.Empty),
                out var parsedDate)
                ? parsedDate
                : DateTime.MinValue;
        }

        public static void SetFacebookAskedForLivesFriends(string askedForLivesFriends)
        {
            // Stored as one opaque string that reads as empty when unwritten.
            PlayerPrefs.SetString(LAST_FACEBOOK_ASKED_FOR_LIVES_FRIENDS, askedForLivesFriends);
        }

        public static string GetFacebookAskedForLivesFriends()
        {
            return PlayerPrefs.GetString(LAST_FACEBOOK_ASKED_FOR_LIVES_FRIENDS, String.Empty);
        }

        // implementation of unity functions

        void Awake()
        {
            // base.Awake runs before Init, so the base class's Awake work is done before
            // UnlockBoosters and the rest of Init run.
            base.Awake();
            this.Init();
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Records the time only when the app goes into the background (pauseStatus true), not
            // when it resumes.
            if (pauseStatus)
            {
                UpdateLastApplicationPauseDate();
            }
        }

        void OnApplicationQuit()
        {
            // Quitting also records the time, so the stored date covers both backgrounding and
            // closing.
            UpdateLastApplicationPauseDate();
        }

        void OnDestroy()
        {
        }
    }
}
