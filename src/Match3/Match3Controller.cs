/*
 * Runs one match-3 stage as a Unity component. Awake creates the goals and spawner managers. Start
 * loads the piece, treasure and stage configs, wires the logical board to the goals, spawner,
 * balancing, gravity and bubble helpers, and then initialises the visual board, the animation
 * controller and the UI. Each board change follows one order: the logical board resolves destroyed
 * pieces, goals and statistics are updated, gravity settles the board, and the animation
 * controller is configured with the outcome. CheckAllBoard and Stabilize carry the flow on through
 * cascades, bubbles, hints, shuffles and game over. Once every goal is done, bonus rounds turn
 * basic pieces into specials before the win event fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FendaDex;
using FendaDex.Events;
using Match3.Event;
using Match3.StageEditor;
using TouchScript;
using UnityEngine;
using Valroren.Analytics;

namespace Match3
{
    public class Match3Controller : MonoBehaviour
    {
        #region Public Attributes

        /// <summary>
        /// Assigned in Awake; refers to the most recently awakened controller.
        /// </summary>
        public static Match3Controller instance { get; private set; }

        [Header("Audio")]
        public string bgmLoopSound;

        public PieceConfig pieceConfig { get; private set; }
        public TreasureConfigList treasureConfig { get; private set; }
        public StageConfig stageConfig { get; private set; }

        /// <summary>
        /// Created in Awake and initialised with the stage in InitBoard.
        /// </summary>
        public GoalsManager _goalsManager;

        public SpawnerManager SpawnerManager { get; private set; }

        public bool gameOver { get; private set; }
        public bool isAllGoalsCompleted { get; private set; }

        public event Action OnEndGameWin;
        public event Action OnGameOverByShuffle;
        public event Action OnOutOfMoves;
        public event Action OnBubbleEscaped;
        public event Action OnShuffle;
        public event Action<int, bool, bool> OnUpdateMoveCounter;

        /// <summary>
        /// The setter clamps to zero, mirrors the value into the finished-level statistics and
        /// raises OnUpdateMoveCounter, animated only when the count rose. Setting -1 on 3 stores 0
        /// and animates nothing.
        /// </summary>
        public int MoveCounter
        {
            get { return _moveCounter; }
            set
            {
                int previousMoves = _moveCounter;
                _moveCounter = Mathf.Max(0, value);
                Match3Statistics.Instance.GameLevelFinishedEvent.movesLeft = _moveCounter;
                RaiseUpdateMoveCounter(_moveCounter > previousMoves, true);
            }
        }

        /// <summary>
        /// FinishEndGame pays this out as soft currency when it is positive.
        /// </summary>
        public int CoinsCounter { get; set; }

        #endregion

        #region Private Attributes

        /// <summary>
        /// Joins move numbers in the balancing statistics, for example "3,7".
        /// </summary>
        private const string MOVES_SEPARATOR = ",";
        private const string MATCH3_REWARD_SOURCE = "kMatch3Reward";

        private LogicalBoard _logicalBoard;
        private VisualBoard _visualBoard;
        private BoardAnimationController _boardAnimationController;
        private GravityController _gravityController;
        private BubbleController _bubbleController;
        private BalancingAnalyzer _balancingAnalyzer;

        /// <summary>
        /// Reused across Stabilize calls and filled by ref through GetMatchHints.
        /// </summary>
        private List<MatchHint> _matchHints;

        private int _stageIndex;
        private int _moveCounter;
        /// <summary>
        /// Reset to 1 by a player swap, a forced destroy or a bonus round, and raised by 1 for each
        /// cascade CheckAllBoard finds, so the first cascade after a swap passes 2.
        /// </summary>
        private int _comboCounter;
        /// <summary>
        /// Counts consecutive shuffles without a hint; Stabilize resets it when it finds hints.
        /// </summary>
        private int _shufflesInARow;
        /// <summary>
        /// Set only by a player swap and cleared by CheckAllBoard, so bubbles update at most once
        /// per swap and not after a forced destroy.
        /// </summary>
        private bool _shouldUpdateBubbles;
        /// <summary>
        /// Set when a bubble sits on a vanish tile; Stabilize turns it into game over.
        /// </summary>
        private bool _bubbleEscaped;
        private bool _isBonusRunning;
        /// <summary>
        /// Once this is set, Stabilize, OnEndGameStateEntered and FinishEndGame do nothing, so the
        /// win is raised only once.
        /// </summary>
        private bool _endGameWinRaised;
        /// <summary>
        /// The time scale Unpause restores; it is 1 unless SetDefaultTimeScale changed it.
        /// </summary>
        private float _defaultTimeScale = 1f;
        private TPAudioHandle _bgmLoopHandle;

        #endregion

        #region Player Actions

        /// <summary>
        /// Ignored after game over, after all goals are done, or while the animation state is
        /// neither Idle nor Hint. A swap that is illegal or makes no match plays the double swap
        /// and costs no move.
        /// </summary>
        public void BoardChangedByPlayer(Piece p1, Piece p2)
        {
            if (gameOver || isAllGoalsCompleted || !IsBoardWaitingForPlayer())
            {
                return;
            }

            var destroyedPieces = new List<DestroyedPiece>();
            var instantiatePieces = new List<Piece>();
            var discoveredTreasures = new List<int>();

            if (!_logicalBoard.CanSwap(p1, p2) ||
                !_logicalBoard.CheckMatchOnSwap(p1, p2, ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures))
            {
                _boardAnimationController.DoDoubleSwap(p1, p2);
                return;
            }

            SetTouchInteraction(false);

            // A valid swap starts a new combo chain and lets bubbles update once after the board
            // settles.
            _comboCounter = 1;
            _shouldUpdateBubbles = true;

            // movesUsed is raised before the decrement; the MoveCounter setter then records
            // movesLeft and raises the counter event.
            Match3Statistics.Instance.GameLevelFinishedEvent.movesUsed++;
            MoveCounter--;
            TPEventManager.DispatchEvent(new Match3SwapEvent());

            UpdateGoals(destroyedPieces, discoveredTreasures);
            // Balancing is decided on the decremented count and before ApplyGravity, so its
            // decision comes before the spawns that gravity makes.
            UpdateDynamicBalancing();
            _gravityController.ApplyGravity();

            // The swap is queued for animation before the destroy data, with the player flag set
            // to true.
            _boardAnimationController.DoSwap(p1, p2);
            _boardAnimationController.ConfigureDestroy(ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures, true, _comboCounter);
        }

        /// <summary>
        /// Destroys a tile for an in-game booster without checking game state, spending a move or
        /// marking bubbles for update.
        /// </summary>
        public void ForceDestroy(GridPosition position, BoosterInfo.InGameBoosters booster)
        {
            SetTouchInteraction(false);

            var destroyedPieces = new List<DestroyedPiece>();
            var instantiatePieces = new List<Piece>();
            var discoveredTreasures = new List<int>();

            _comboCounter = 1;
            _logicalBoard.DestroyPosition(position, ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures, booster);

            UpdateGoals(destroyedPieces, discoveredTreasures);
            _gravityController.ApplyGravity();

            _boardAnimationController.ConfigureDestroy(ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures, true, _comboCounter);
            _boardAnimationController.TriggerForceDestroy();
        }

        #endregion

        #region Board Flow

        /// <summary>
        /// Three outcomes, checked in order. Any match on the board is resolved as the next combo
        /// step. Otherwise, if a swap left bubbles to process, an escaped bubble goes to stabilize,
        /// and if none escaped the bubbles move and the pre-idle step is configured. Otherwise the
        /// board goes to stabilize.
        /// </summary>
        public void CheckAllBoard()
        {
            var destroyedPieces = new List<DestroyedPiece>();
            var instantiatePieces = new List<Piece>();
            var discoveredTreasures = new List<int>();

            if (_logicalBoard.CheckMatchOnWholeGrid(ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures))
            {
                _comboCounter++;

                UpdateGoals(destroyedPieces, discoveredTreasures);
                _gravityController.ApplyGravity();

                _boardAnimationController.ConfigureDestroy(ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures, false, _comboCounter);
                return;
            }

            // HasBubbles also counts bubble spawner points, so bubbles are processed even before
            // any bubble is on the board.
            if (_shouldUpdateBubbles && HasBubbles(_logicalBoard))
            {
                _shouldUpdateBubbles = false;

                if (IsAnyBubbleOnVanishTile(_logicalBoard))
                {
                    _bubbleEscaped = true;
                    _boardAnimationController.ConfigureStabilize();
                    return;
                }

                PreIdleData preIdleData = _bubbleController.UpdateBubbles();
                _boardAnimationController.ConfigurePreIdle(ref preIdleData);
                return;
            }

            _shouldUpdateBubbles = false;
            _boardAnimationController.ConfigureStabilize();
        }

        /// <summary>
        /// The force-check trigger fires before the check configures the next animation step.
        /// </summary>
        public void ForceCheckAllBoard()
        {
            _boardAnimationController.TriggerForceCheck();
            CheckAllBoard();
        }

        /// <summary>
        /// Checks run in priority order, so finishing every goal wins over game over and running
        /// out of moves. A last swap that completes the goals with 0 moves left starts the end
        /// game, not OnOutOfMoves.
        /// </summary>
        public void Stabilize()
        {
            if (_endGameWinRaised)
            {
                return;
            }

            if (_goalsManager.AreAllGoalsCompleted())
            {
                StartEndGame();
                return;
            }

            if (gameOver)
            {
                return;
            }

            if (_bubbleEscaped)
            {
                SetGameOver(true);
                RaiseEvent(OnBubbleEscaped);
                return;
            }

            if (MoveCounter <= 0)
            {
                SetGameOver(true);
                RaiseEvent(OnOutOfMoves);
                return;
            }

            // Any available hint ends the run of shuffles and returns the board to hinting.
            _logicalBoard.GetMatchHints(ref _matchHints);
            if (_matchHints.Count > 0)
            {
                _shufflesInARow = 0;
                _boardAnimationController.ConfigureHint(ref _matchHints);
                _boardAnimationController.TriggerMatchHintCheck();
                return;
            }

            Shuffle();
        }

        public bool ShouldUpdateBubble()
        {
            return _shouldUpdateBubbles;
        }

        /// <summary>
        /// With SHUFFLES_TO_GAMEOVER = N, N consecutive shuffles are played and the next attempt
        /// ends the game instead; autoReshuffleInARow keeps the longest streak seen.
        /// </summary>
        private void Shuffle()
        {
            if (_shufflesInARow >= Match3Constants.SHUFFLES_TO_GAMEOVER)
            {
                SetGameOver(true);
                RaiseEvent(OnGameOverByShuffle);
                return;
            }

            _shufflesInARow++;

            GameLevelFinishedEvent finishedEvent = Match3Statistics.Instance.GameLevelFinishedEvent;
            finishedEvent.autoReshuffleCount++;
            finishedEvent.autoReshuffleInARow = Math.Max(finishedEvent.autoReshuffleInARow, _shufflesInARow);

            var shuffleData = new List<ShuffleInfo>();
            _logicalBoard.AutoShuffle(ref shuffleData);
            _boardAnimationController.ConfigureShuffle(ref shuffleData);
        }

        private bool IsBoardWaitingForPlayer()
        {
            return _boardAnimationController.IsStateMachineInState(Match3AnimationState.Idle) ||
                   _boardAnimationController.IsStateMachineInState(Match3AnimationState.Hint);
        }

        /// <summary>
        /// Bubble spawner points count too, so a board with no bubbles yet still has bubbles to
        /// manage.
        /// </summary>
        internal static bool HasBubbles(LogicalBoard logicalBoard)
        {
            return logicalBoard.bubbles.Count > 0 || logicalBoard.bubbleSpawnerPoints.Count > 0;
        }

        /// <summary>
        /// True when any bubble occupies one of the vanish points.
        /// </summary>
        internal static bool IsAnyBubbleOnVanishTile(LogicalBoard logicalBoard)
        {
            foreach (GridPosition vanishPoint in logicalBoard.bubbleVanishPoints)
            {
                if (logicalBoard.bubbles.Contains(vanishPoint))
                {
                    return true;
                }
            }
            return false;
        }

        private void UpdateGoals(List<DestroyedPiece> destroyedPieces, List<int> discoveredTreasures)
        {
            _goalsManager.UpdateGoals(destroyedPieces, discoveredTreasures);
            Match3Statistics.Instance.CountDestroyedPieces(destroyedPieces, pieceConfig.JuiceId);
        }

        /// <summary>
        /// The easy-zone state is read before activation. An activation counts only if the board
        /// was not already in the easy zone, but the move number is appended either way, once for
        /// each fruit mode the stage enables.
        /// </summary>
        private void UpdateDynamicBalancing()
        {
            bool wasInEasyZone = SpawnerManager.IsInEasyZone();
            if (!_balancingAnalyzer.TryActivateDynamicBalancing(MoveCounter))
            {
                return;
            }

            GameLevelFinished2Event finished2Event = Match3Statistics.Instance.GameLevelFinished2Event;
            string moveNumber = Match3Statistics.Instance.GameLevelFinishedEvent.movesUsed.ToString();
            if (stageConfig.HasMissingFruit())
            {
                finished2Event.missingFruitActivations += wasInEasyZone ? 0 : 1;
                finished2Event.missingFruitMoves = AppendMove(finished2Event.missingFruitMoves, moveNumber);
            }
            if (stageConfig.HasDoubleFruit())
            {
                finished2Event.doubleFruitActivations += wasInEasyZone ? 0 : 1;
                finished2Event.doubleFruitMoves = AppendMove(finished2Event.doubleFruitMoves, moveNumber);
            }
        }

        /// <summary>
        /// A null or empty list yields the move alone: (null, "7") gives "7", and ("3", "7") gives
        /// "3,7".
        /// </summary>
        private static string AppendMove(string moves, string move)
        {
            return string.IsNullOrEmpty(moves) ? move : string.Concat(moves, MOVES_SEPARATOR, move);
        }

        #endregion

        #region End Game

        /// <summary>
        /// A bonus round needs completed goals, moves left, no round already running and no win
        /// raised yet.
        /// </summary>
        public bool ShouldExecuteBonus()
        {
            return isAllGoalsCompleted && !_isBonusRunning && !_endGameWinRaised && MoveCounter > 0;
        }

        /// <summary>
        /// Converts randomly drawn basic pieces, without repeats, into specials from
        /// GetRandomSpecialId with Line and Collumn, then destroys them all at once. If nothing
        /// could be converted, the end game finishes instead.
        /// </summary>
        public void PlayBonusLoop()
        {
            var bonusPieces = new List<Piece>();
            var candidates = _logicalBoard.GetReplaceablePiecesPositions();
            // With 2 moves left, at most 2 pieces are converted, however high the per-round
            // constant is.
            int bonusAmount = Mathf.Min(Match3Constants.BONUS_SPECIAL_PIECES_PER_ROUND, MoveCounter);

            while (bonusPieces.Count < bonusAmount && candidates.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, candidates.Count);
                GridPosition position = candidates[index];
                candidates.RemoveAt(index);

                PieceConfigEntry candidateConfig = pieceConfig.knownPieces[_logicalBoard.GetPieceIdAtPosition(position)];
                if (!candidateConfig.isBasic)
                {
                    continue;
                }

                int specialId = pieceConfig.GetRandomSpecialId(candidateConfig.matchableId, DestroyMethod.Line, DestroyMethod.Collumn);
                // -1 means there is no special for that matchable id, so the candidate is skipped.
                if (specialId == -1)
                {
                    continue;
                }

                _logicalBoard.SetPiece(position.x, position.y, Match3Constants.MATCHABLE_LAYER, specialId);
                bonusPieces.Add(new Piece(position.x, position.y, specialId));
            }

            if (bonusPieces.Count == 0)
            {
                FinishEndGame();
                return;
            }

            _isBonusRunning = true;
            _comboCounter = 1;

            var destroyedPieces = new List<DestroyedPiece>();
            var instantiatePieces = new List<Piece>();
            var discoveredTreasures = new List<int>();
            _logicalBoard.DestroyPositions(ref bonusPieces, ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures);

            UpdateGoals(destroyedPieces, discoveredTreasures);
            _gravityController.ApplyGravity();

            _boardAnimationController.ConfigureDestroy(ref destroyedPieces, ref instantiatePieces, ref discoveredTreasures, true, _comboCounter);
            _boardAnimationController.ConfigureBonus(ref bonusPieces);
        }

        /// <summary>
        /// Can run on each Stabilize after the goals complete, so the flag and EnableEndGame happen
        /// only on the first call. Clearing _isBonusRunning lets the end-game callback start
        /// another bonus round.
        /// </summary>
        private void StartEndGame()
        {
            if (!isAllGoalsCompleted)
            {
                isAllGoalsCompleted = true;
                SpawnerManager.EnableEndGame();
            }

            SetTouchInteraction(false);
            _isBonusRunning = false;

            _boardAnimationController.ConfigureEndGame(OnEndGameStateEntered);
            _boardAnimationController.TriggerEndGame();
        }

        /// <summary>
        /// Passed to ConfigureEndGame as the end-game callback. It does nothing while a round runs
        /// or after the win; otherwise it plays a bonus round or finishes.
        /// </summary>
        private void OnEndGameStateEntered()
        {
            if (_isBonusRunning || _endGameWinRaised)
            {
                return;
            }

            if (ShouldExecuteBonus())
            {
                PlayBonusLoop();
                return;
            }

            FinishEndGame();
        }

        /// <summary>
        /// Runs once: pays any coins as soft currency, records them in statistics even when 0, then
        /// raises OnEndGameWin.
        /// </summary>
        private void FinishEndGame()
        {
            if (_endGameWinRaised)
            {
                return;
            }

            _endGameWinRaised = true;
            _isBonusRunning = false;

            if (CoinsCounter > 0)
            {
                PlayerStatus.IncrementSC(CoinsCounter, MATCH3_REWARD_SOURCE);
            }
            Match3Statistics.Instance.GameLevelFinishedEvent.softCurrencyEarned = CoinsCounter;

            RaiseEvent(OnEndGameWin);
        }

        #endregion

        #region Game State

        /// <summary>
        /// Enables or disables the whole TouchManagerInstance, not just this board.
        /// </summary>
        public void SetTouchInteraction(bool enable)
        {
            TouchManagerInstance.Instance.enabled = enable;
        }

        public void SetGameOver(bool isGameOver)
        {
            gameOver = isGameOver;
        }

        /// <summary>
        /// A time scale of 0 stops scaled time for the whole game until Unpause.
        /// </summary>
        public void Pause()
        {
            Time.timeScale = 0f;
        }

        public void Unpause()
        {
            Time.timeScale = _defaultTimeScale;
        }

        public void SetDefaultTimeScale(float timeScale)
        {
            _defaultTimeScale = timeScale;
        }

        /// <summary>
        /// Does nothing when Start found no loop sound name.
        /// </summary>
        public void SetBGMLoop(bool play)
        {
            if (_bgmLoopHandle == null)
            {
                return;
            }

            if (play)
            {
                _bgmLoopHandle.Resume();
            }
            else
            {
                _bgmLoopHandle.Pause();
            }
        }

        /// <summary>
        /// Both fruit modes need the spawner in its easy zone and the stage enabling that mode.
        /// </summary>
        public bool IsDoubleFruitOn()
        {
            return SpawnerManager.IsInEasyZone() && stageConfig.HasDoubleFruit();
        }

        public bool IsMissingFruitOn()
        {
            return SpawnerManager.IsInEasyZone() && stageConfig.HasMissingFruit();
        }

        private void RaiseUpdateMoveCounter(bool animated, bool withDelay)
        {
            if (OnUpdateMoveCounter != null)
            {
                OnUpdateMoveCounter(_moveCounter, animated, withDelay);
            }
        }

        private static void RaiseEvent(Action gameEvent)
        {
            if (gameEvent != null)
            {
                gameEvent();
            }
        }

        #endregion

        #region Setup

        /// <summary>
        /// Loads the configs from Resources and gets the current stage and its index from
        /// progression; a missing config is logged.
        /// </summary>
        private void LoadStage()
        {
            pieceConfig = Resources.Load<PieceConfig>(Match3Constants.PIECES_CONFIG_PATH);
            treasureConfig = Resources.Load<TreasureConfigList>(Match3Constants.TREASURES_CONFIG_PATH);
            stageConfig = ProgressionController.GetCurrentStage(out _stageIndex);

            if (pieceConfig == null)
            {
                FenleLix.LogError("Match3Controller: pieces config failed to load!");
            }
            if (stageConfig == null)
            {
                FenleLix.LogError("Match3Controller: current stage not found!");
            }

            // Set on the field, not the property, so no event or statistics update fires;
            // ShowInitialMoveCounter announces the count later.
            _moveCounter = stageConfig.numberOfMoves;
        }

        /// <summary>
        /// Order matters. The logical board is initialised first because the managers and helpers
        /// built after it take it. Goals and spawners come before the balancing and gravity objects
        /// that take them. Goals also come before InitDrinkProgress and LogLevelStarted, which read
        /// goal data.
        /// </summary>
        private void InitBoard()
        {
            _logicalBoard = LogicalBoard.Instance;
            _logicalBoard.Init(pieceConfig, stageConfig);
            // Board shuffles are re-raised as this controller's OnShuffle.
            _logicalBoard.OnShuffle += () => RaiseEvent(OnShuffle);

            _goalsManager.Init(stageConfig, _logicalBoard);

            SpawnerManager.Init(_logicalBoard);
            SpawnerManager.SetGoalsManager(_goalsManager);

            _balancingAnalyzer = new BalancingAnalyzer(_logicalBoard, _goalsManager, SpawnerManager);
            _gravityController = new GravityController(_logicalBoard, SpawnerManager, _goalsManager);

            _bubbleController = new BubbleController();
            _bubbleController.Init(_logicalBoard);

            InitDrinkProgress();

            _visualBoard = VisualBoard.Instance;
            _visualBoard.Init();

            _boardAnimationController = BoardAnimationController.instance;
            _boardAnimationController.Init();

            GoalsUIController.instance.Init();
            BoosterController.Instance.Init();

            LogLevelStarted();

            TPEventManager.DispatchEvent(new Match3StageLoadedEvent(stageConfig));
        }

        /// <summary>
        /// Drink tracking starts only for stages with a juice collect goal above 0; the others
        /// disable it.
        /// </summary>
        private void InitDrinkProgress()
        {
            int drinkGoal = _goalsManager.GetPieceCollectGoal(pieceConfig.JuiceId);
            if (drinkGoal > 0)
            {
                Match3Statistics.Instance.InitDrinkProgress(drinkGoal, new Match3BoardGraph(stageConfig));
            }
            else
            {
                Match3Statistics.Instance.DrinkGoalProgress.Disable();
            }
        }

        /// <summary>
        /// Submits the level-started event and pre-fills the level ids and moves on the two
        /// finished events.
        /// </summary>
        private void LogLevelStarted()
        {
            Match3Statistics statistics = Match3Statistics.Instance;
            string levelConfigId = stageConfig.GetGameLevelConfigId();
            bool isHardLevel = stageConfig.IsHardLevel();

            var goalsStatus = new List<GoalStatus>();
            _goalsManager.GetCollectGoalsStatus(ref goalsStatus);

            GameLevelStartedEvent startedEvent = statistics.GameLevelStartedEvent;
            startedEvent.gameLevelId = _stageIndex;
            startedEvent.gameLevelConfigId = levelConfigId;
            startedEvent.isHardLevel = isHardLevel;
            startedEvent.isRetry = PlayerPreGameParameters.IsRetry;
            startedEvent.hasTeleport = stageConfig.teleportEntries != null && stageConfig.teleportEntries.Count > 0;
            startedEvent.StartingMoves = MoveCounter;
            startedEvent.extraMovesPurchased = PlayerPreGameParameters.ExtraMovesPurchased;
            startedEvent.fruitAndJamPurchased = PlayerPreGameParameters.FruitAndJamPurchased;
            startedEvent.rainbowPurchased = PlayerPreGameParameters.RainbowPurchased;
            startedEvent.DoubleLinePurchased = PlayerPreGameParameters.DoubleLinePurchased;
            startedEvent.DoubleAreaPurchased = PlayerPreGameParameters.DoubleAreaPurchased;
            startedEvent.RainbowAreaPurchased = PlayerPreGameParameters.RainbowAreaPurchased;
            foreach (GoalStatus goalStatus in goalsStatus)
            {
                startedEvent.objectiveTypes.Add(goalStatus.goalName);
            }
            startedEvent.Submit();

            statistics.GameLevelFinishedEvent.gameLevelId = _stageIndex;
            statistics.GameLevelFinishedEvent.movesLeft = MoveCounter;
            statistics.GameLevelFinished2Event.gameLevelId = _stageIndex;
            statistics.GameLevelFinished2Event.gameLevelConfigId = levelConfigId;
            statistics.GameLevelFinished2Event.isHardLevel = isHardLevel;
        }

        /// <summary>
        /// Waits until the end of the frame, then reports the starting count without animation or
        /// delay.
        /// </summary>
        private IEnumerator ShowInitialMoveCounter()
        {
            yield return new WaitForEndOfFrame();
            RaiseUpdateMoveCounter(false, false);
        }

        #endregion

        #region MonoBehaviour Methods

        /// <summary>
        /// Creates the managers here so they exist before Start initialises them.
        /// </summary>
        private void Awake()
        {
            instance = this;

            _matchHints = new List<MatchHint>();
            _goalsManager = new GoalsManager();
            SpawnerManager = new SpawnerManager();
        }

        private void Start()
        {
            LoadStage();
            InitBoard();

            if (!string.IsNullOrEmpty(bgmLoopSound))
            {
                _bgmLoopHandle = TPApp.Audio.PlaySound(bgmLoopSound, true);
            }

            StartCoroutine(ShowInitialMoveCounter());
        }

        /// <summary>
        /// Stops the background loop, if one was started.
        /// </summary>
        private void OnDestroy()
        {
            if (_bgmLoopHandle != null)
            {
                _bgmLoopHandle.Stop();
            }
        }

        #endregion
    }
}
