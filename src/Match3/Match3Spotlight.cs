/*
 * Runs a step-by-step spotlight tutorial on the match-3 board. Awake checks a remote flag and the
 * two spotlight components, then listens for stage load, swaps and tutorial popups. Stage load
 * stores the stage config, masks and locks the tiles for the current step, and registers this
 * object as the board's swap filter so only spotlighted pieces can be selected or swapped. Each
 * swap or booster use moves currentStep forward and reapplies the masks and the tutorial text. A
 * booster tutorial is shown once per booster, as recorded by the persistence object. OnDestroy
 * removes every listener and clears the board's swap filter.
 */
using Match3.Event;
using Valroren.RemoteConfig;
using FendaDex.Events;
using UnityEngine;
using static Match3.BoosterInfo;

namespace Match3 {
    using static Match3TutorialPopup;

    public class Match3Spotlight : MonoBehaviour, ICanSwapExtension {
        public SpotlightVisual spotlightVisual;
        public SpotlightInput spotlightInput;

        Match3TutorialRemoteConfig tutorialRemoteConfig;
        InGameBoosterTutorialPersistence persistence;
        /// <summary>
        /// Counts swaps and booster uses since the stage loaded. It selects which tiles are
        /// spotlighted and which tutorial text entry is shown.
        /// </summary>
        int currentStep = 0;
        StageConfig stageConfig;
        /// <summary>
        /// Set only when a tutorial popup hides, so before that it holds the enum's default value.
        /// </summary>
        TutorialType tutorialType;

        void Awake() {
            tutorialRemoteConfig = GenericRemoteConfig<Match3TutorialRemoteConfig>.GetConfig();
            // The remote value is a string converted by StringUtils.ToBool. When it is false the
            // object is destroyed before any listener is added.
            if (!StringUtils.ToBool(tutorialRemoteConfig.isSpotlightEnabled)) {
                DestroySpotlight();
                return;
            }

            if (spotlightVisual == null || spotlightInput == null) {
                DestroySpotlight();
                return;
            }
            persistence = new InGameBoosterTutorialPersistence();

            // Only these three listeners are added up front. The hide-popup, select-booster and
            // apply-booster listeners are added later in OnShowTutorialPopup.
            TPEventManager.AddEventListener<Match3SwapEvent>(OnSwapPiece);
            TPEventManager.AddEventListener<Match3StageLoadedEvent>(OnMatch3StageLoaded);
            TPEventManager.AddEventListener<Match3ShowTutorialPopupEvent>(OnShowTutorialPopup);
        }

        void OnMatch3StageLoaded(FendaDex.Events.TPEvent tpEvent) {
            var onLoadEvent = tpEvent as Match3StageLoadedEvent;
            if (onLoadEvent == null) {
                FendaDex.FenleLix.LogError("[Match3Spotlight] Match3StageLoadedEvent not found.");
                DestroySpotlight();
                return;
            }
            stageConfig = onLoadEvent.StageConfig;
            // ApplySpotlight may call Destroy here, but Unity defers the destruction to the end of
            // the frame, so the next line still runs. OnDestroy later resets the extension to
            // null.
            ApplySpotlight();
            LogicalBoard.Instance.CanSwapExtension = this;
        }

        private void ApplySpotlight() {
            // AddTileMasks returns false when there is no VisualBoard or no tile is spotlighted
            // for this step. Destroying the object then ends the tutorial.
            var visual = spotlightVisual.AddTileMasks(stageConfig, currentStep);
            if (!visual) {
                DestroySpotlight();
                return;
            }

            spotlightInput.LockMatch3Input(stageConfig, currentStep);
        }

        void OnSwapPiece(FendaDex.Events.TPEvent callbackEvent) {
            // The step moves forward before the spotlight is reapplied. A swap at step 0 shows the
            // tiles and text for step 1, and if no tile is marked for step 1 the spotlight ends.
            currentStep++;
            ApplySpotlight();
            // tutorialType is whatever the last hidden popup reported.
            spotlightVisual.ShowTutorialBox(tutorialType, currentStep);
        }

        /// <summary>
        /// Registered only once a booster tutorial has started in OnShowTutorialPopup.
        /// </summary>
        void OnApplyInGameBooster(FendaDex.Events.TPEvent callbackEvent) {
            currentStep++;
            ApplySpotlight();
            spotlightVisual.ShowTutorialBox(tutorialType, currentStep);
        }

        /// <summary>
        /// When the player picks the booster, the whole HUD raycaster is disabled, the colliders
        /// under the unlock root are hidden, the board masks return, and text entry 1 is shown.
        /// </summary>
        void OnMatch3SelectBooster(TPEvent tpEvent) {
            var onEvent = tpEvent as Match3OnSelectInGameBoosterEvent;
            if (onEvent == null) {
                return;
            }
            spotlightInput.LockHud();
            spotlightInput.PartialMatch3Unlock();
            spotlightVisual.ShowMatch3Masks();
            spotlightVisual.ShowTutorialBox(onEvent.InGameBoosterButton.booster, 1);
        }

        void OnShowTutorialPopup(TPEvent tpEvent) {
            var onEvent = tpEvent as Match3ShowTutorialPopupEvent;
            if (onEvent == null) {
                return;
            }

            InGameBoosters booster;
            // Only the popsicle and popsicleLine tutorial types map to a booster. Every other type
            // becomes NONE and only gets the hide listener.
            switch (onEvent.TutorialType) {
                default:
                    booster = InGameBoosters.NONE;
                    break;
                case TutorialType.popsicle:
                    booster = InGameBoosters.POPSICLE;
                    break;
                case TutorialType.popsicleLine:
                    booster = InGameBoosters.POPSICLE_LINE;
                    break;
            }

            // This is added before the NONE check, so every tutorial popup, booster or not,
            // registers the hide listener.
            TPEventManager.AddEventListener<Match3HideTutorialPopupEvent>(OnHideTutorialPopup);
            if (booster == InGameBoosters.NONE) {
                return;
            }

            // A booster tutorial that was already recorded destroys the spotlight for the rest of
            // the stage.
            if (persistence.WasBoosterTutorialShown(booster)) {
                DestroySpotlight();
                return;
            }

            TPEventManager.AddEventListener<Match3OnSelectInGameBoosterEvent>(OnMatch3SelectBooster);
            TPEventManager.AddEventListener<Match3OnApplyInGameBooster>(OnApplyInGameBooster);
            // Spotlights the booster button, leaves only that HUD button able to receive raycasts,
            // and activates every collider under the unlock root.
            spotlightVisual.ShowBoosterSpotlight(booster);
            spotlightInput.LockHud(booster);
            spotlightInput.FullMatch3Lock();

            // The booster is recorded as soon as its tutorial starts, not when the tutorial
            // finishes.
            persistence.SetBoosterTutorialAsShown(booster);
        }

        void OnHideTutorialPopup(TPEvent tpEvent) {
            var onEvent = tpEvent as Match3HideTutorialPopupEvent;
            if (onEvent == null) {
                return;
            }

            // Stored so that later swaps show this tutorial type's text at the new step. On
            // hiding, entry 0 is shown.
            tutorialType = onEvent.TutorialType;
            spotlightVisual.ShowTutorialBox(onEvent.TutorialType, 0);
        }

        void DestroySpotlight() {
            UnityEngine.Object.Destroy(gameObject);
        }

        void OnDestroy() {
            TPEventManager.RemoveEventListener<Match3SwapEvent>(OnSwapPiece);
            TPEventManager.RemoveEventListener<Match3StageLoadedEvent>(OnMatch3StageLoaded);
            TPEventManager.RemoveEventListener<Match3OnSelectInGameBoosterEvent>(OnMatch3SelectBooster);
            TPEventManager.RemoveEventListener<Match3ShowTutorialPopupEvent>(OnShowTutorialPopup);
            TPEventManager.RemoveEventListener<Match3OnApplyInGameBooster>(OnApplyInGameBooster);
            TPEventManager.RemoveEventListener<Match3HideTutorialPopupEvent>(OnHideTutorialPopup);
            LogicalBoard.Instance.CanSwapExtension = null;
        }

        /// <summary>
        /// Called by the board through ICanSwapExtension. Both pieces must sit on tiles spotlighted
        /// for the current step.
        /// </summary>
        public bool CanSwap(Piece p1, Piece p2) {
            return IsPieceSpotlighted(p1) && IsPieceSpotlighted(p2);
        }

        public bool CanSelect(Piece p1) {
            return IsPieceSpotlighted(p1);
        }

        /// <summary>
        /// Scans gridTiles linearly and the first tile with matching coordinates decides. A piece
        /// on no listed tile is refused. stageConfig is set before this object is registered as the
        /// extension.
        /// </summary>
        private bool IsPieceSpotlighted(Piece p) {
            foreach (var tile in stageConfig.gridTiles) {
                if (tile.x != p.x || tile.y != p.y) {
                    continue;
                }
                return tile.IsSpotlightVisual(currentStep);
            }
            return false;
        }
    }
}
