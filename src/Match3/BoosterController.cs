/*
 * Applies boosters to a match-3 board: pre-game boosters chosen before a level, end-game boosters
 * granted when moves run out, and in-game boosters the player selects and then taps onto a tile.
 * Init must run after the LogicalBoard exists, because it builds the weighted source of basic
 * pieces and then spends the player's active pre-game boosters by turning random replaceable
 * pieces into special pieces. Every board change goes through ReplaceWithPiece, which writes the
 * logical board first and refreshes the visual board only when one exists. In-game use takes two
 * steps: SelectInGameBooster stores the chosen button, and ActivateInGameBooster consumes it on a
 * valid tile and clears the selection.
 */
namespace Match3
{
    using FendaDex;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Match3.Event;
    using DG.Tweening;
    using FendaDex.Events;
    using Valroren.Economy;
    using Valroren.Economy.MoneySink;
    using UnityEngine.UI;
    using Valroren.Remote;
    using Valroren.RemoteConfig;

    public class BoosterController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so a later Awake replaces the reference; other code reaches the controller
        /// only through this static.
        /// </summary>
        public static BoosterController Instance;

        // boosters usage counter, used as an index into the out of moves progression
        public int EndGameBoostersUsageCounter = 0;

        public GameObject BoosterFx;
        public GameObject PopsicleFx;
        public GameObject PopsicleLineFx;
        
        /// <summary>
        /// Count of end-game progression steps; once the next step index reaches it,
        /// ActivateEndGameBooster checks the unlock of the current step instead of the next one.
        /// </summary>
        public const int NUMBER_OF_END_GAME_BOOSTERS = 6;

        LogicalBoard logicalBoard;

        DynamicWeightedRandomPiece dynamicWeightedRandomPiece;

        /// <summary>
        /// Button of the in-game booster currently toggled on; null when nothing is selected, which
        /// GetSelectedInGameBooster reports as NONE.
        /// </summary>
        InGameBoosterButton inGameSelectedBooster;

        const string PLAYER_USED_GAME_BOOSTER_LOCATION = "kPlayerUsed";

        const string NOT_ENOUGH_SPACES_ERROR_MESSAGE = "BoosterController: Not enough spaces to apply boosters!";

        /// <summary>
        /// Flag set of pre-game boosters to apply, copied from the player's boosters at the start
        /// of ActivatePreGameBoosters.
        /// </summary>
        private BoosterInfo.PreGameBoosters preGameBoosters;

        /// <summary>
        /// Snapshot of replaceable positions taken once before the pre-game boosters run; each pick
        /// removes its tile, so two pre-game specials never land on the same position.
        /// </summary>
        private List<GridPosition> availableTiles;

        public BoosterInfo.InGameBoosters GetSelectedInGameBooster()
        {
            return inGameSelectedBooster != null ? inGameSelectedBooster.booster : BoosterInfo.InGameBoosters.NONE;
        }

        /// <summary>
        /// Turning the toggle on selects the booster only when the player owns at least one; with
        /// none left, the button is disabled and the not-enough popup is shown, and when that popup
        /// hides the button is re-enabled and switched off. Turning the toggle off clears the
        /// selection.
        /// </summary>
        public void SelectInGameBooster(Toggle boosterButton)
        {
            InGameBoosterButton component = boosterButton.GetComponent<InGameBoosterButton>();

            if (boosterButton.isOn)
            {
                if (PlayerStatus.GetInGameBoosterAmount(component.booster) > 0)
                {
                    inGameSelectedBooster = boosterButton.GetComponent<InGameBoosterButton>();
                    // The event is built and sent only when something is listening for it.
                    if (TPEventManager.HasListeners<Match3OnSelectInGameBoosterEvent>())
                    {
                        TPEventManager.DispatchEvent(new Match3OnSelectInGameBoosterEvent(inGameSelectedBooster));
                    }

                    if(component.booster == BoosterInfo.InGameBoosters.RAINBOW)
                    {
                        TPApp.Audio.PlaySound("sfx_ingame_boosters_rainbow_activate", true, -1);
                    }
                }
                else
                {
                    // Stays disabled while the popup is open, so the same toggle can't reopen it.
                    boosterButton.interactable = false;

                    Match3ScreenFlowController controller = Match3ScreenFlowController.instance;

                    NotEnoughBoosterPopUp popup = controller.ShowNotEnoughInGameBoosterPopup(component.booster, component.layoutIcon.sprite);
                    popup.OnHide += () =>
                    {
                        boosterButton.interactable = true;
                        boosterButton.isOn = false;
                    };
                }
            }
            else
            {
                inGameSelectedBooster = null;
            }
        }

        private void PlayFx(Vector3 position)
        {
            GameObject fx = FendaDex.TPApp.InstanceManager.Instantiate(BoosterFx, null, false);
            fx.transform.position = position;
        }

        private void DebugShuffablePieces()
        {
            Utils.DebugLog("-------DebugShuffablePieces-------");
            foreach (GridPosition piece in logicalBoard.shuffablePieces)
            {
                Utils.DebugLog("--", piece);
            }
            Utils.DebugLog("------DebugShuffablePieces End------");
        }

        /// <summary>
        /// Draws from the shared availableTiles list, so tiles already taken by earlier pre-game
        /// boosters are excluded.
        /// </summary>
        private Piece GetPieceToTransformInPreGame(DestroyMethod specialType)
        {
            var availableTilesInternal = availableTiles;
            return TryGetPieceToReplace(specialType, availableTilesInternal);
        }

        /// <summary>
        /// Asks the board for its replaceable positions on every call; used for boosters applied
        /// during play.
        /// </summary>
        private Piece GetPieceToTransformIn(DestroyMethod specialType)
        {
            var replaceablePiecesPositions = logicalBoard.GetReplaceablePiecesPositions();
            return TryGetPieceToReplace(specialType, replaceablePiecesPositions);
        }

        /// <summary>
        /// Picks a random position, removes it from the caller's list and builds a Piece there with
        /// the special ID without placing it; logs and returns null when the list is empty. Rainbow
        /// uses the config's single rainbow ID, while other types derive the ID from the piece
        /// being replaced.
        /// </summary>
        private Piece TryGetPieceToReplace(DestroyMethod specialType, List<GridPosition> replaceablePiecesPositions)
        {
            int possibleSpacesCount = replaceablePiecesPositions.Count;

            if (possibleSpacesCount <= 0)
            {
                FenleLix.LogError("Board doesnt have any available piece to transform!");
            }

            GridPosition toReplacePosition = default(GridPosition);
            if (possibleSpacesCount > 0)
            {
                // The int overload of Random.Range excludes the upper bound, so the index runs
                // from 0 to Count-1.
                toReplacePosition = replaceablePiecesPositions[Random.Range(0, possibleSpacesCount)];

                // Removing from the caller's list is what lets repeated calls on the same list
                // choose distinct tiles.
                replaceablePiecesPositions.Remove(toReplacePosition);

                int specialID;
                if (specialType != DestroyMethod.Rainbow)
                {
                    var currentPieceID = logicalBoard.GetPieceIdAtPosition(toReplacePosition.x, toReplacePosition.y, BOARD_LAYER.MAIN);
                    specialID = GetSpecialPieceId(specialType, currentPieceID);
                }
                else
                {
                    specialID = logicalBoard.piecesConfig.RainbowId;
                }

                Piece specialPiece = new Piece(toReplacePosition.x, toReplacePosition.y, specialID);

                return specialPiece;
            }
            return null;
        }

        /// <summary>
        /// A basic current piece is kept; otherwise IDs are drawn from the weighted source until
        /// one is basic, and the source only holds basic IDs (see LoadPiecesProbabilities). The
        /// result is that piece's special variant for the destroy method.
        /// </summary>
        private int GetSpecialPieceId(DestroyMethod specialType, int currentPieceId)
        {
            int pieceToReplaceId = currentPieceId;
            while ( !logicalBoard.piecesConfig.knownPieces[pieceToReplaceId].isBasic )
            {
                pieceToReplaceId = dynamicWeightedRandomPiece.GetItem();
            }

            return logicalBoard.piecesConfig.GetSpecialPieceId(pieceToReplaceId, specialType);
        }

        /// <summary>
        /// A null piece, which is how a failed pick arrives, is logged and ignored. Otherwise the
        /// logical MAIN layer is written first; when a VisualBoard exists, the old visual is
        /// removed before the new one is created, and the booster effect plays at the new piece's
        /// position.
        /// </summary>
        private void ReplaceWithPiece(Piece p)
        {
            if ( p == null )
            {
                FenleLix.LogError("BoosterController: Cant replace with a null piece!");
                return;
            }

            logicalBoard.SetPiece(p, BOARD_LAYER.MAIN);

            //Cant find the visual board, mean we are in visually disconected
            if (VisualBoard.Instance != null)
            {
                VisualBoard.Instance.RemoveVisualPiece(p.x, p.y, BOARD_LAYER.MAIN);

                VisualPieceBehaviour piece = VisualBoard.Instance.InstantiatePiece(p.x, p.y, p.id, BOARD_LAYER.MAIN);
                
                PlayFx(piece.transform.position);
            }
        }

        /// <summary>
        /// Blocks touch input, adds the moves of the current progression step, places or grants
        /// that step's bonuses, may advance the usage counter, and forces a full board check.
        /// Example with 4 progression entries: counter 0 uses entry 0, while counter 6 is clamped
        /// to entry 3, the last one.
        /// </summary>
        public void ActivateEndGameBooster(List<OutOfMovesProgression> progression)
        {
            Match3Controller.instance.SetTouchInteraction(false);

            int boosterIndex = EndGameBoostersUsageCounter;
            if (boosterIndex >= progression.Count)
            {
                //When the number of EndGameBoosters exceeds the number of progression configs
                //Use the last progression as pattern
                boosterIndex = progression.Count - 1;
            }

            // Example: counter 2 checks the unlock for step 3; counter 5 gives 6, which reaches
            // the limit, so the current step index is checked instead.
            int progressionUnlockIndex = EndGameBoostersUsageCounter + 1;
            if (progressionUnlockIndex >= NUMBER_OF_END_GAME_BOOSTERS)
            {
                progressionUnlockIndex = boosterIndex;
            }

            int boosterMoves = progression[boosterIndex].moreMovesAmount;

            if (Match3Controller.instance != null)
            {
                Match3Controller.instance.MoveCounter += boosterMoves;
            }

            // Analytics
            Valroren.Analytics.Match3Statistics analytics = Valroren.Analytics.Match3Statistics.Instance;
            analytics.GameLevelFinishedEvent.movesPurchased += boosterMoves;
            analytics.GameLevelFinishedEvent.extraMovesRetries++;

            // Board bonuses replace random replaceable pieces right away; popsicle bonuses only
            // add one to the player's in-game booster stock.
            foreach (OutOfMovesBonusUI bonus in progression[boosterIndex].bonus)
            {
                BoosterInfo.EndGameBoosters boosterType = bonus.bonusType;

                switch (boosterType)
                {
                    case BoosterInfo.EndGameBoosters.AREA:

                        Piece areBooster = GetPieceToTransformIn(DestroyMethod.Area);
                        ReplaceWithPiece(areBooster);

                        break;

                    case BoosterInfo.EndGameBoosters.LINE_COLUMN:

                        // Line or column with equal odds.
                        DestroyMethod destroyMethod = Random.value < 0.5f ? DestroyMethod.Line : DestroyMethod.Collumn;
                        Piece lineBooster = GetPieceToTransformIn(destroyMethod);
                        ReplaceWithPiece(lineBooster);

                        break;

                    case BoosterInfo.EndGameBoosters.POPSICLE:

                        PlayerStatus.UpdateInGameBooster(BoosterInfo.InGameBoosters.POPSICLE, 1, PLAYER_USED_GAME_BOOSTER_LOCATION);

                        break;

                    case BoosterInfo.EndGameBoosters.POPSICLE_LINE:

                        PlayerStatus.UpdateInGameBooster(BoosterInfo.InGameBoosters.POPSICLE_LINE, 1, PLAYER_USED_GAME_BOOSTER_LOCATION);

                        break;

                    case BoosterInfo.EndGameBoosters.RAINBOW:
                        Piece rainbowBooster = GetPieceToTransformIn(DestroyMethod.Rainbow);
                        ReplaceWithPiece(rainbowBooster);

                        break;
                }
            }

            // The counter advances only when the checked step's unlock value is below the current
            // stage index; on earlier stages, later calls repeat the same step.
            if (GetEndGameBoosterUnlock(progressionUnlockIndex) < PlayerStatus.GetCurrentStageIndex())
            {
                EndGameBoostersUsageCounter++;
            }

            //When using the booster, might not have any matches in the board, ForceCheckAllBoard activates Checkmate
            Match3Controller.instance.ForceCheckAllBoard();
        }

        /// <summary>
        /// Moves are added only when a Match3Controller exists, but the booster is decremented
        /// either way.
        /// </summary>
        void ActivatePreGameExtraMovesBooster(int extraMoves)
        {
            if (Match3Controller.instance != null)
            {
                Match3Controller.instance.MoveCounter += extraMoves;
            }

            DecrementPreGameBooster(BoosterInfo.PreGameBoosters.MORE_MOVES);
        }

        /// <summary>
        /// Both picks are taken before anything is placed, and the booster is spent and both pieces
        /// placed only when both picks succeed.
        /// </summary>
        void ActivatePreGameLineAreaBoster()
        {
            DestroyMethod destroyMethod = Random.value < 0.5f ? DestroyMethod.Line : DestroyMethod.Collumn;
            var pieceToTransformInPreGame = GetPieceToTransformInPreGame(destroyMethod);
            var pieceToTransformInPreGame2 = GetPieceToTransformInPreGame(DestroyMethod.Area);

            if (pieceToTransformInPreGame != null && pieceToTransformInPreGame2 != null)
            {
                DecrementPreGameBooster(BoosterInfo.PreGameBoosters.LINE_AREA);

                Piece lineBooster = pieceToTransformInPreGame;
                ReplaceWithPiece(lineBooster);

                Piece areBooster = pieceToTransformInPreGame2;
                ReplaceWithPiece(areBooster);
            }
        }

        void ActivatePreGameRainbowBooster()
        {
            var pieceToTransformInPreGame = GetPieceToTransformInPreGame(DestroyMethod.Rainbow);
            if (pieceToTransformInPreGame != null)
            {
                DecrementPreGameBooster(BoosterInfo.PreGameBoosters.RAINBOW);
                Piece rainbowBooster = pieceToTransformInPreGame;
                ReplaceWithPiece(rainbowBooster);

            }
        }

        /// <summary>
        /// Picks both tiles first; if either is missing it logs and stops, otherwise it decrements
        /// the booster and places both.
        /// </summary>
        void ActivatePreGameDoubleArea()
        {
            var pieceToTransformInPreGame = GetPieceToTransformInPreGame(DestroyMethod.Area);
            var pieceToTransformInPreGame2 = GetPieceToTransformInPreGame(DestroyMethod.Area);

            if (pieceToTransformInPreGame == null || pieceToTransformInPreGame2 == null)
            {
                FenleLix.LogError(NOT_ENOUGH_SPACES_ERROR_MESSAGE);
                return;
            }

            DecrementPreGameBooster(BoosterInfo.PreGameBoosters.DOUBLE_AREA);
            Piece area1 = pieceToTransformInPreGame;
            ReplaceWithPiece(area1);

            Piece area2 = pieceToTransformInPreGame2;
            ReplaceWithPiece(area2);

        }

        /// <summary>
        /// Despite the name, this places one line special and one column special.
        /// </summary>
        void ActivatePreGameDoubleLine()
        {
            var pieceToTransformInPreGame = GetPieceToTransformInPreGame(DestroyMethod.Line);
            var pieceToTransformInPreGame2 = GetPieceToTransformInPreGame(DestroyMethod.Collumn);

            if (pieceToTransformInPreGame == null || pieceToTransformInPreGame2 == null)
            {
                FenleLix.LogError(NOT_ENOUGH_SPACES_ERROR_MESSAGE);
                return;
            }

            DecrementPreGameBooster(BoosterInfo.PreGameBoosters.DOUBLE_LINE);
            Piece line1 = pieceToTransformInPreGame;
            ReplaceWithPiece(line1);

            Piece line2 = pieceToTransformInPreGame2;
            ReplaceWithPiece(line2);
        }

        void ActivatePreGameRainbowArea()
        {
            var pieceToTransformInPreGame = GetPieceToTransformInPreGame(DestroyMethod.Rainbow);
            var pieceToTransformInPreGame2 = GetPieceToTransformInPreGame(DestroyMethod.Area);

            if (pieceToTransformInPreGame2 == null || pieceToTransformInPreGame == null)
            {
                FenleLix.LogError(NOT_ENOUGH_SPACES_ERROR_MESSAGE);
                return;
            }

            DecrementPreGameBooster(BoosterInfo.PreGameBoosters.RAINBOW_AREA);
            Piece rainbow = pieceToTransformInPreGame;
            ReplaceWithPiece(rainbow);

            Piece area = pieceToTransformInPreGame2;
            ReplaceWithPiece(area);
        }

        /// <summary>
        /// rewardedBooster holds a single type, so at most one booster type is spared, and
        /// ActivatePreGameBoosters resets it to NONE once all boosters have run.
        /// </summary>
        static void DecrementPreGameBooster(BoosterInfo.PreGameBoosters boosterType)
        {
            // Don't decrement boosters granted by rewarded videos.
            if (PlayerStatus.Instance.rewardedBooster == boosterType)
            {
                return;
            }

            PlayerStatus.UpdatePreGameBooster(boosterType, -1, PLAYER_USED_GAME_BOOSTER_LOCATION);
        }

        /// <summary>
        /// PreGameBoosters is used as a bit flag set: a booster runs only when all of its bits are
        /// set in preGameBoosters. Statistics flags are set along with the activation call, so they
        /// are recorded even for a booster that finds no room and is not spent.
        /// </summary>
        void ActivatePreGameBooster(BoosterInfo.PreGameBoosters booster)
        {
            if ((preGameBoosters & booster) == booster)
            {
                Valroren.Analytics.Match3Statistics match3Statistics = Valroren.Analytics.Match3Statistics.Instance;

                switch (booster)
                {
                    case BoosterInfo.PreGameBoosters.MORE_MOVES:

                        // MORE_MOVES always grants 5 extra moves.
                        ActivatePreGameExtraMovesBooster(5);

                        match3Statistics.GameLevelFinished2Event.preExtraMovesUsed = true;
                        match3Statistics.GameLevelStartedEvent.extraMovesUsed = true;

                        break;

                    case BoosterInfo.PreGameBoosters.LINE_AREA:

                        match3Statistics.GameLevelFinished2Event.preFruitAndJamUsed = true;
                        match3Statistics.GameLevelStartedEvent.fruitAndJamUsed = true;

                        ActivatePreGameLineAreaBoster();

                        break;

                    case BoosterInfo.PreGameBoosters.RAINBOW:

                        match3Statistics.GameLevelFinished2Event.preRainbowUsed = true;
                        match3Statistics.GameLevelStartedEvent.rainbowUsed = true;

                        ActivatePreGameRainbowBooster();

                        break;

                    case BoosterInfo.PreGameBoosters.DOUBLE_AREA:

                        match3Statistics.GameLevelStartedEvent.DoubleAreaUsed = true;
                        match3Statistics.GameLevelFinished2Event.DoubleAreaUsed = true;

                        ActivatePreGameDoubleArea();

                        break;

                    case BoosterInfo.PreGameBoosters.DOUBLE_LINE:

                        match3Statistics.GameLevelFinished2Event.DoubleLineUsed = true;
                        match3Statistics.GameLevelStartedEvent.DoubleLineUsed = true;

                        ActivatePreGameDoubleLine();

                        break;

                    case BoosterInfo.PreGameBoosters.RAINBOW_AREA:

                        match3Statistics.GameLevelFinished2Event.RainbowAreaUsed = true;
                        match3Statistics.GameLevelStartedEvent.RainbowAreaUsed = true;

                        ActivatePreGameRainbowArea();

                        break;
                }
            }
        }

        /// <summary>
        /// Builds the weighted random source from the stage's piece probabilities, keyed by piece
        /// ID and weighted by the raw probability value. Dictionary.Add throws if the same piece ID
        /// passes the filter twice.
        /// </summary>
        void LoadPiecesProbabilities()
        {
            Dictionary<int, int> probabilityDict = new Dictionary<int, int>();

            //Filter pieces that shouldn't spawn (either because they are not basic, have a zero probability, etc)
            foreach (PieceProbabilityEntry probability in logicalBoard.stageConfig.piecesProbability)
            {
                PieceConfigEntry config = logicalBoard.piecesConfig.knownPieces[probability.pieceId];

                if (probability.probability > 0 && !config.vanish && !config.isBubble && config.isBasic)
                {
                    probabilityDict.Add(probability.pieceId, probability.probability);
                }
            }

            dynamicWeightedRandomPiece = new DynamicWeightedRandomPiece(probabilityDict);
        }

        /// <summary>
        /// Decides whether an in-game booster may target a position. For the rainbow, the first
        /// check short-circuits on an empty main layer, so knownPieces is never indexed with -1,
        /// and any occupied base layer also rejects the tile. For other boosters, &amp;&amp; binds
        /// tighter than ||, so the destructible test applies only to the main-layer piece.
        /// </summary>
        bool CanReplaceOrDestroy(GridPosition pos, BoosterInfo.InGameBoosters booster)
        {
            Tile t = logicalBoard.GetTileAtPosition(pos.x, pos.y);

            //Piece to be replaced
            int pieceId = logicalBoard.GetPieceIdAtPosition(pos.x, pos.y, BOARD_LAYER.MAIN);

            //Rainbow should only be replacing for stuff that can be destroyed, but it can be used on empty tiles
            if (booster == BoosterInfo.InGameBoosters.RAINBOW)
            {
                //Cant destroy this piece, either because its value is  -1 or because it is undestructible
                if ((pieceId == -1 && pieceId != logicalBoard.piecesConfig.RainbowId)
                    || !logicalBoard.piecesConfig.knownPieces[pieceId].swappable
                    || !logicalBoard.piecesConfig.knownPieces[pieceId].destructible
                    || logicalBoard.GetPieceIdAtPosition(pos, BOARD_LAYER.BASE) != -1)
                {
                    return false;
                }
                return true;
            }

            // the tile can be targeted if its base or obstacles layer is occupied, or if it holds a destructible piece on the main layer
            return t.layers[BOARD_LAYER.BASE] != -1 
                || t.layers[BOARD_LAYER.OBSTACLES] != -1 || pieceId != -1 && logicalBoard.piecesConfig.knownPieces[pieceId].destructible;
        }

        /// <summary>
        /// Does nothing when CanReplaceOrDestroy rejects the position, which leaves the booster
        /// selected for another tap. On success it plays the effect, counts the use, hands
        /// destruction to Match3Controller.ForceDestroy, spends one booster, deselects the button
        /// and dispatches Match3OnApplyInGameBooster. inGameSelectedBooster must be non-null here,
        /// because it is deselected unconditionally.
        /// </summary>
        public void ActivateInGameBooster(BoosterInfo.InGameBoosters booster, GridPosition pos)
        {
            int currentId = logicalBoard.GetPieceIdAtPosition(pos, BOARD_LAYER.MAIN);

            Valroren.Analytics.Match3Statistics match3Statistics = Valroren.Analytics.Match3Statistics.Instance;

            if (CanReplaceOrDestroy(pos, booster))
            {
                switch (booster)
                {
                    case BoosterInfo.InGameBoosters.POPSICLE:
                        GameObject popsicleFx = TPApp.InstanceManager.Instantiate(PopsicleFx, null, false);
                        popsicleFx.transform.position = VisualBoard.Instance.GetPiecePosition(pos.x, pos.y, BOARD_LAYER.MAIN);
                        // Offsets the effect by -10 on z from the piece position.
                        popsicleFx.transform.Translate(0, 0, -10);

                        match3Statistics.GameLevelFinished2Event.popsiclePowerUpUsed++;

                        Match3Controller.instance.ForceDestroy(pos, booster);
                        break;

                    case BoosterInfo.InGameBoosters.POPSICLE_LINE:
                        GameObject popicleLineFx = TPApp.InstanceManager.Instantiate(PopsicleLineFx, null, false);
                        popicleLineFx.transform.position = VisualBoard.Instance.GetPiecePosition(pos.x, pos.y, BOARD_LAYER.MAIN);
                        popicleLineFx.transform.Translate(0, 0, -10);

                        match3Statistics.GameLevelFinished2Event.stripedPopsiclePowerUpUsed++;

                        Match3Controller.instance.ForceDestroy(pos, booster);
                        break;

                    case BoosterInfo.InGameBoosters.RAINBOW:
                        match3Statistics.GameLevelFinished2Event.rainbowPowerUpUsed++;

                        Match3Controller.instance.ForceDestroy(pos, booster);
                        break;
                }

                PlayerStatus.UpdateInGameBooster(booster, -1, PLAYER_USED_GAME_BOOSTER_LOCATION);

                inGameSelectedBooster.Deselect();
                inGameSelectedBooster = null;

                TPEventManager.DispatchEvent<Match3OnApplyInGameBooster>();
            }
        }

        /// <summary>
        /// Reads a step's unlock value from the remote booster config. An index outside 0–6 is
        /// logged but not rejected; indices 0–4 map to their own fields, and every other value,
        /// including 5 and 6, reads unlockEndGameBooster5.
        /// </summary>
        int GetEndGameBoosterUnlock(int progressionIndex)
        {
            if ( progressionIndex < 0 || progressionIndex > 6 )
            {
                FenleLix.LogError($"BoosterController: Invalid progression Index! {progressionIndex}");
            }
            
            var boosterConfig = ValrorenEconomyRemoteConfig.GetBoosterRemoteConfig();

            switch(progressionIndex)
            {
                case 0: return boosterConfig.unlockEndGameBooster0;
                case 1: return boosterConfig.unlockEndGameBooster1;
                case 2: return boosterConfig.unlockEndGameBooster2;
                case 3: return boosterConfig.unlockEndGameBooster3;
                case 4: return boosterConfig.unlockEndGameBooster4;
                default: return boosterConfig.unlockEndGameBooster5;
            }
        }

        /// <summary>
        /// The tile snapshot is taken before any booster runs, so all picks share it. Boosters run
        /// in a fixed order with MORE_MOVES first. Afterwards both the active set and the rewarded
        /// booster are reset to NONE, so they apply to a single Init.
        /// </summary>
        private void ActivatePreGameBoosters()
        {
            // all available object that can be destroyed, considered starting positions for pre game boosters
            availableTiles = logicalBoard.GetReplaceablePiecesPositions();
            preGameBoosters = PlayerStatus.Instance.playerBoosters.activePreGameBoosters;

            ActivatePreGameBooster(BoosterInfo.PreGameBoosters.MORE_MOVES);
            ActivatePreGameBooster(BoosterInfo.PreGameBoosters.LINE_AREA);
            ActivatePreGameBooster(BoosterInfo.PreGameBoosters.RAINBOW);
            ActivatePreGameBooster(BoosterInfo.PreGameBoosters.DOUBLE_AREA);
            ActivatePreGameBooster(BoosterInfo.PreGameBoosters.DOUBLE_LINE);
            ActivatePreGameBooster(BoosterInfo.PreGameBoosters.RAINBOW_AREA);

            PlayerStatus.Instance.playerBoosters.activePreGameBoosters = BoosterInfo.PreGameBoosters.NONE;
            PlayerStatus.Instance.rewardedBooster = BoosterInfo.PreGameBoosters.NONE;
        }

        /// <summary>
        /// logicalBoard must be set before LoadPiecesProbabilities, and the weighted source must
        /// exist before pre-game boosters run, because GetSpecialPieceId draws from it.
        /// </summary>
        public void Init()
        {
            logicalBoard = LogicalBoard.Instance;

            LoadPiecesProbabilities();

            ActivatePreGameBoosters();
        }

        void Awake()
        {
            Instance = this;
        }
    }
}
