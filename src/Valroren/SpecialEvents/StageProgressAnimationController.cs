/*
 * Moves the event map's progress cursor between stage markers with DOTween sequences and keeps the
 * markers' states in step with it. On `Awake`, `Init` registers the static `instance`, collects
 * the child `StageMarker`s sorted by `stageOrder`, places the cursor above the marker for the
 * saved progress, and subscribes to the manager's `OnEventLost`. Moving forward follows a
 * CatmullRom path to the next marker, marks the previous marker done as the move starts and the
 * new one active when it ends. Resetting fades the cursor out, moves it to the first marker, locks
 * every marker, and punch-scales the cursor back in. Each sequence locks HUD interactions from
 * setup until it completes.
 */
using Match3;
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using FendaDex;
using Match3.SpecialEvent;

namespace Valroren.SpecialEvents
{
    public class StageProgressAnimationController : MonoBehaviour
    {
        #pragma warning disable 0414

        private const string ERR_NULL_CURSOR = "ProgressAnimationController: progressionMarker is null!";
        private const string ERR_NULL_CURSOR_RENDERER = "ProgressAnimationController: cursor renderer is null!";
        private const string ERR_NULL_CURSOR_ANIMATOR = "ProgressAnimationController: cursor animator is null!";
        private const string ERR_INVALID_NUMBER_OF_STAGE_MARKERS = "ProgressAnimationController: invalid number of stage markers!";
        private const string ERR_INVALID_MOST_RECENT_LOST_STAGE = "ProgressAnimationController: invalid most recent lost stage index {0}!";

        private const string STAGE_FORWARD_AUDIO_TRIGGER = "sfx_event_map_stage_forward";
        private const string STAGE_BACK_AUDIO_TRIGGER = "sfx_event_map_stage_back";

        /// <summary>
        /// Assigned in `Init`, so the most recently awakened controller is the one returned.
        /// </summary>
        public static StageProgressAnimationController instance { get; private set; }

        public float forwardAnimDuration = 1f, backAnimDuration = 1f, punchScaleDuration = 1f;
        /// <summary>
        /// Added to a marker's world position so the cursor sits above the marker rather than on
        /// it.
        /// </summary>
        public float PROGRESSION_CURSOR_OFFSET_Y = 60;
        public Ease forwardEaseType, backEaseType;
        public Vector3 punchScale;
        public int punchScaleVibrato;
        public float punchScaleElastic;
        public Ease punchScaleEaseType;
        public Transform progressionCursor;

        /// <summary>
        /// Filled in `Init` and sorted by `stageOrder`, so array index 0 is the first stage
        /// whatever the child order in the hierarchy.
        /// </summary>
        private StageMarker[] _stageMarkers;

        #region Public API
        public void MoveCursorForward(float delay = 0f)
        {
            MoveCursorForward(delay, null);
        }

        /// <summary>
        /// The player's stage index is treated as counted from 1, and the move goes from the marker
        /// before it to its own marker, clamped to the last marker. Example with 5 markers: stage
        /// index 3 gives cursor 2, moving from marker 1 to marker 2. Stage index 7 gives 6, which
        /// is clamped to 4, moving from marker 3 to marker 4.
        /// </summary>
        void MoveCursorForward(float delay, Action onMoveCursor)
        {
            int currentCursor = PlayerStatus.GetCurrentStageIndex() - 1;
            if (currentCursor >= _stageMarkers.Length)
            {
                currentCursor = _stageMarkers.Length - 1;
            }

            var fromMarker = _stageMarkers[currentCursor - 1];
            var toMarker = _stageMarkers[currentCursor];
            MoveCursorTo(fromMarker, toMarker, delay, onMoveCursor);
        }

        public void ResetCursor(float delay = 0f, Action onReturnCursor = null)
        {
            int resetCursor = 0; // reset marker to the front of the stage markers
            var targetMarker = _stageMarkers[resetCursor];
            ReturnCursorTo(targetMarker, delay, onReturnCursor);
        }

        public void QAMoveCursorForward()
        {
            // Unlike `MoveCursorForward`, the stage index is used without subtracting 1, so the
            // move lands one marker further. With stage index 3 it moves from marker 2 to marker
            // 3.
            int currentCursor = PlayerStatus.GetCurrentStageIndex();
            if (currentCursor >= _stageMarkers.Length)
            {
                currentCursor = _stageMarkers.Length - 1;
            }

            var fromMarker = _stageMarkers[currentCursor-1];
            var toMarker = _stageMarkers[currentCursor];
            MoveCursorTo(fromMarker, toMarker);
        }

        void MoveCursorTo(StageMarker fromMarker, StageMarker toMarker, float delay = 0f, Action onMovedCallback = null)
        {
            var sequence = DOTween.Sequence();

            var cursorPos = toMarker.transform.position;
            cursorPos.y += PROGRESSION_CURSOR_OFFSET_Y;

            // The path starts at the cursor's current position, not at `fromMarker`. `fromMarker`
            // is only used to change its state.
            var path = new Vector3[] { progressionCursor.position, cursorPos };

            var moveCursorTween = progressionCursor.DOPath(path, forwardAnimDuration, PathType.CatmullRom).SetEase(forwardEaseType);

            sequence.Append(moveCursorTween);

            sequence.OnComplete(delegate {
                toMarker.SetState(StageState.ACTIVE);

                ParallelProgressionHUDController.instance.UnlockInteractions();
                FendaDex.TPApp.Audio.PlaySound(STAGE_FORWARD_AUDIO_TRIGGER);
            });

            // The lock is taken at setup, so interactions stay locked during the delay as well,
            // until the sequence completes.
            ParallelProgressionHUDController.instance.LockInteractions();

            // `fromMarker` becomes done, and the caller's callback runs, when the sequence starts
            // playing rather than when it ends.
            sequence.OnPlay( () => {
                fromMarker.SetState(StageState.DONE);

                onMovedCallback?.Invoke();
            });

            sequence.SetDelay(delay);

            sequence.Play();
        }

        void ReturnCursorTo(StageMarker targetMarker, float delay = 0f, Action onReturnedCallback = null)
        {
            // The target is the marker's position raised by the same offset used when moving
            // forward.
            var cursorPos = targetMarker.transform.position;
            cursorPos.y += PROGRESSION_CURSOR_OFFSET_Y;

            var sequence = DOTween.Sequence();

            // FadeOut
            var cursorRenderer = progressionCursor.GetComponentInChildren<SpriteRenderer>();
            FenleLix.Assert(cursorRenderer != null, ERR_NULL_CURSOR_RENDERER);
            // `tmpColor` is one captured copy shared by the fade lambda and its completion, so
            // both change the same color value before assigning it back.
            var tmpColor = cursorRenderer.color;


            var cursorAC = progressionCursor.GetComponentInChildren<Animator>();
            FenleLix.Assert(cursorAC != null, ERR_NULL_CURSOR_ANIMATOR);
            // The bobbing `Animator` is switched off and the sprite's local offset is zeroed, so
            // any bobbing offset does not carry through the fade and the jump. It is switched back
            // on when the punch scale completes.
            cursorAC.enabled = false;
            cursorRenderer.transform.localPosition = Vector3.zero;
            var fadeOutCursor = DOTween.To(delegate (float newAlpha) {
                tmpColor.a = newAlpha;
                cursorRenderer.color = tmpColor;
            }, 1f, 0f, backAnimDuration).SetEase(backEaseType);

            // The cursor jumps to the target only when fully faded, then alpha is restored to 1
            // before the punch scale begins.
            fadeOutCursor.OnComplete(delegate {
                progressionCursor.transform.position = cursorPos;
                tmpColor.a = 1f;
                cursorRenderer.color = tmpColor;
            });

            sequence.Append(fadeOutCursor);

            // Cursor jump with scale effect
            var cursorScaleTween = progressionCursor.DOPunchScale(punchScale, punchScaleDuration, punchScaleVibrato, punchScaleElastic);
            cursorScaleTween.SetEase(punchScaleEaseType);

            // The back sound plays and the target turns active as the punch scale starts, after
            // the fade.
            cursorScaleTween.OnStart(delegate {
                FendaDex.TPApp.Audio.PlaySound(STAGE_BACK_AUDIO_TRIGGER);
                targetMarker.SetState(StageState.ACTIVE);
            });

            cursorScaleTween.OnComplete(delegate {
                cursorAC.enabled = true;
                cursorAC.Play("CursorBobbing", 0, 0f);
            });

            sequence.Append(cursorScaleTween);

            ParallelProgressionHUDController.instance.LockInteractions();

            sequence.OnComplete(delegate {
                ParallelProgressionHUDController.instance.UnlockInteractions();
                onReturnedCallback?.Invoke();
            });

            // All markers are locked as the sequence starts playing, before the punch scale's
            // start turns the target active again. Reversing that order would leave the target
            // locked.
            sequence.OnPlay(delegate {
                ResetStageMarkers();
            });

            sequence.SetDelay(delay);

            sequence.Play();
        }

        /// <summary>
        /// Handler for `OnEventLost`. It resets the cursor after the screen flow's progress
        /// transition delay.
        /// </summary>
        void PlayLostEventTransition()
        {
            ResetCursor(ParallelProgressionScreenFlow.instance.progressTransitionDelay);
        }

        void ResetStageMarkers()
        {
            foreach(var stageMarker in _stageMarkers)
            {
                stageMarker.SetState(StageState.LOCKED);
            }
        }

        #endregion // Public API

        void Init()
        {
            instance = this;

            FendaDex.FenleLix.Assert(progressionCursor != null, ERR_NULL_CURSOR);

            // Sorting by `stageOrder` makes array index and stage order match, which every index
            // calculation here relies on.
            _stageMarkers = GetComponentsInChildren<StageMarker>().OrderBy(stageMarkers => stageMarkers.stageOrder).ToArray();
            
            FendaDex.FenleLix.Assert(_stageMarkers != null && _stageMarkers.Length > 0, ERR_INVALID_NUMBER_OF_STAGE_MARKERS);

            // If the player has not won, the placement is adjusted. When the last stage was won
            // the cursor starts one marker earlier, so stage index 4 gives marker 2. Otherwise it
            // goes to the most recent lost stage when that is valid, so lost stage 2 gives marker
            // 1. If that stage is not valid, an error is logged and the unadjusted index is kept.
            var currentCursor = PlayerStatus.GetCurrentStageIndex() - 1;
            if (!ParallelProgressionPersistence.GetPlayerWon())
            {
                if (ParallelProgressionPersistence.GetWonLastStage())
                {
                    currentCursor--;
                }
                else if (PlayerStatus.Instance.IsMostRecentLostStageValid())
                {
                    currentCursor = PlayerStatus.Instance.mostRecentLostStage - 1;
                }
                else
                {
                    FendaDex.FenleLix.LogError(string.Format(ERR_INVALID_MOST_RECENT_LOST_STAGE, PlayerStatus.Instance.mostRecentLostStage));
                }
            }

            var cursorPos = _stageMarkers[currentCursor].transform.position;
            cursorPos.y += PROGRESSION_CURSOR_OFFSET_Y;

            progressionCursor.position = cursorPos;

            // Subscribed here and removed in `OnDestroy`, so the manager does not keep calling a
            // destroyed controller.
            SpecialEventsManager.Instance.CurrentParallelEventManager.OnEventLost += PlayLostEventTransition;
        }
        
        private void Awake()
        {
            Init();
        }

        private void OnDestroy()
        {
            // The manager may already be gone when this object is destroyed, so the handler is
            // removed only if it still exists.
            var currentEvent = SpecialEventsManager.Instance.CurrentParallelEventManager;
            if (currentEvent != null)
            {
                currentEvent.OnEventLost -= PlayLostEventTransition;
            }
        }
    }

}
