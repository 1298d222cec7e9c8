/*
 * Recognises a hold on this object through TouchScript press and release gestures added in Awake.
 * A press with exactly one finger records the touch position and starts a 0.2-second timer. When
 * the timer fires, OnPress is raised and, if IsLongPressEnabled, long-press mode begins. In that
 * mode, the global touch-move events cancel everything if a second finger appears or the touch
 * drifts more than 150 units. A release always kills the timer, clears the mode and cancels both
 * gestures. Subclasses can override the press, release and cancel steps.
 */
using System;
using TouchScript;
using TouchScript.Gestures;
using UnityEngine;
using FendaDex;

namespace Valroren.CityBuilding
{
    public class LongPressGesture : MonoBehaviour
    {
        /// <summary>
        /// Compared with the distance from the recorded press position. For example, a drift of 200
        /// cancels the long press and a drift of 100 does not.
        /// </summary>
        private const float MOVEMENT_THRESHOLD = 150f;

        public Action OnPress;

        public bool IsLongPressEnabled = false;
        protected bool isLongPressing = false;

        protected PressGesture pressGesture;
        protected ReleaseGesture releaseGesture;
        protected Vector2 pressedPosition;

        private ITouchManager touchManager;

        private TPStopWatch OnPressTimer;
        /// <summary>
        /// Because release kills the timer, a touch lifted within 0.2 seconds never raises OnPress.
        /// </summary>
        private float TOUCH_TIME_THRESHOLD = 0.2f;

        protected virtual void HandleRelease()
        {
            CancelGesture();
        }

        protected virtual void HandlePress()
        {
            if (!IsValidGesture())
            {
                return;
            }

            // Index 0 is valid here because IsValidGesture has just confirmed there is exactly one
            // touch.
            pressedPosition = touchManager.ActiveTouches[0].Position;
            OnPressTimer = TPTimer.RunWithDelay(TOUCH_TIME_THRESHOLD, HandleOnPress);
        }

        protected virtual void HandleOnPress()
        {
            if (OnPress != null)
            {
                OnPress();
                // The timer has already fired, so dropping the reference keeps CancelGesture from
                // killing it.
                OnPressTimer = null;
            }

            if (!IsLongPressEnabled)
            {
                return;
            }

            isLongPressing = true;
        }

        /// <summary>
        /// Handles every touch move from the shared touch manager, not only this object's. It does
        /// nothing unless a long press is active.
        /// </summary>
        private void ValidateLongPress(object sender, TouchEventArgs touchEventArgs)
        {
            if (!isLongPressing)
            {
                return;
            }

            if (!IsValidGesture())
            {
                CancelGesture();
                return;
            }

            // Uses the first touch in the event and measures it against the position stored in
            // HandlePress.
            float diff = Vector2.Distance(touchEventArgs.Touches[0].Position, pressedPosition);
            if (diff > MOVEMENT_THRESHOLD)
            {
                CancelGesture();
            }
        }

        protected bool IsValidGesture()
        {
            return touchManager.NumberOfTouches == 1;
        }

        /// <summary>
        /// Resets both the timer and the long-press flag, then cancels both gestures so TouchScript
        /// stops tracking the current touch.
        /// </summary>
        protected virtual void CancelGesture()
        {
            if (OnPressTimer != null)
            {
                OnPressTimer.Kill();
                OnPressTimer = null;
            }

            isLongPressing = false;
            releaseGesture.Cancel();
            pressGesture.Cancel();
        }

        /// <summary>
        /// Removes the handler from the shared touch manager, which would otherwise keep calling
        /// ValidateLongPress.
        /// </summary>
        private void OnDestroy()
        {
            if (touchManager != null)
            {
                touchManager.TouchesMoved -= ValidateLongPress;
            }

            CancelGesture();
        }

        protected virtual void Awake()
        {
            pressGesture = gameObject.AddComponent<PressGesture>();
            releaseGesture = gameObject.AddComponent<ReleaseGesture>();
            // The handlers ignore the sender and arguments and are never removed. They live on
            // gesture components of this same GameObject.
            pressGesture.Pressed += (sender, args) => HandlePress();
            releaseGesture.Released += (sender, args) => HandleRelease();

            touchManager = TouchManager.Instance;
            // Without a touch manager, press and release still work, but movement is never
            // checked.
            if (touchManager == null)
            {
                FenleLix.LogError("TouchManager could not be find!");
                return;
            }

            touchManager.TouchesMoved += ValidateLongPress;
        }
    }
}
