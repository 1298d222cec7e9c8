// Stand-in for TouchScript.Gestures (input: gestures raised by the player's tap, flick and hold): each gesture's public Recognize raises it, only while its GameObject is active, the component enabled and TouchManagerInstance enabled.
using System;
using UnityEngine;

namespace TouchScript.Gestures
{
    public class GestureStateChangeEventArgs : EventArgs
    {
        public GestureStateChangeEventArgs(Gesture.GestureState state, Gesture.GestureState previousState)
        {
            State = state;
            PreviousState = previousState;
        }

        public Gesture.GestureState State { get; private set; }

        public Gesture.GestureState PreviousState { get; private set; }
    }

    public abstract class Gesture : MonoBehaviour
    {
        public enum GestureState
        {
            Possible,
            Began,
            Changed,
            Ended,
            Cancelled,
            Failed,
            Recognized = Ended
        }

        GestureState state = GestureState.Possible;
        Vector2 screenPosition = TouchManager.INVALID_POSITION;

        public event EventHandler<GestureStateChangeEventArgs> StateChanged;
        public event EventHandler<EventArgs> Cancelled;

        public GestureState State
        {
            get { return state; }
        }

        public GestureState PreviousState { get; private set; }

        public Vector2 ScreenPosition
        {
            get { return screenPosition; }
        }

        public void Cancel()
        {
            if (state == GestureState.Cancelled || state == GestureState.Ended || state == GestureState.Failed)
            {
                return;
            }
            SetState(GestureState.Cancelled);
            if (Cancelled != null)
            {
                Cancelled(this, EventArgs.Empty);
            }
            state = GestureState.Possible;
        }

        internal bool CanRecognize()
        {
            return isActiveAndEnabled && TouchManagerInstance.InputEnabled;
        }

        /// <summary>
        /// The object's position is taken through Camera.main into screen points, and with no main
        /// camera its raw world x and y are used. TouchScript instead reports the screen position
        /// of the touch points that drove the gesture.
        /// </summary>
        internal Vector2 PositionOnScreen()
        {
            var position = transform.position;
            var camera = Camera.main;
            if (camera != null)
            {
                position = camera.WorldToScreenPoint(position);
            }
            return new Vector2(position.x, position.y);
        }

        internal void RaiseRecognized(Vector2 position, Action raise)
        {
            screenPosition = position;
            PreviousState = state;
            state = GestureState.Recognized;
            raise();
            if (StateChanged != null)
            {
                StateChanged(this, new GestureStateChangeEventArgs(state, PreviousState));
            }
            state = GestureState.Possible;
        }

        void SetState(GestureState value)
        {
            PreviousState = state;
            state = value;
            if (StateChanged != null)
            {
                StateChanged(this, new GestureStateChangeEventArgs(state, PreviousState));
            }
        }
    }

    public class TapGesture : Gesture
    {
        public event EventHandler<EventArgs> Tapped;

        public void Recognize()
        {
            if (!CanRecognize())
            {
                return;
            }
            RaiseRecognized(PositionOnScreen(), () =>
            {
                if (Tapped != null)
                {
                    Tapped(this, EventArgs.Empty);
                }
            });
        }
    }

    public class FlickGesture : Gesture
    {
        [SerializeField] float flickTime = 0.1f;
        [SerializeField] float minDistance = 1f;
        [SerializeField] float movementThreshold = 0.5f;

        public event EventHandler<EventArgs> Flicked;

        public float FlickTime
        {
            get { return flickTime; }
            set { flickTime = value; }
        }

        public float MinDistance
        {
            get { return minDistance; }
            set { minDistance = value; }
        }

        public float MovementThreshold
        {
            get { return movementThreshold; }
            set { movementThreshold = value; }
        }

        public Vector2 ScreenFlickVector { get; private set; }

        public float ScreenFlickTime { get; private set; }

        public void Recognize(Vector2 screenVector)
        {
            if (!CanRecognize())
            {
                return;
            }
            // Any vector is taken as the flick. TouchScript's FlickGesture fails one shorter than
            // MinDistance or slower than FlickTime and measures ScreenFlickTime, while this stub
            // checks neither and reports FlickTime as the time taken.
            ScreenFlickVector = screenVector;
            ScreenFlickTime = flickTime;
            RaiseRecognized(PositionOnScreen() + screenVector, () =>
            {
                if (Flicked != null)
                {
                    Flicked(this, EventArgs.Empty);
                }
            });
        }
    }

    public class PressGesture : Gesture
    {
        public event EventHandler<EventArgs> Pressed;

        public void Recognize()
        {
            if (!CanRecognize())
            {
                return;
            }
            var position = PositionOnScreen();
            TouchManagerInstance.Instance.BeginTouch(position, GetComponent<ReleaseGesture>() == null);
            RaiseRecognized(position, () =>
            {
                if (Pressed != null)
                {
                    Pressed(this, EventArgs.Empty);
                }
            });
        }
    }

    public class ReleaseGesture : Gesture
    {
        public event EventHandler<EventArgs> Released;

        public void Recognize()
        {
            if (!CanRecognize())
            {
                return;
            }
            RaiseRecognized(PositionOnScreen(), () =>
            {
                if (Released != null)
                {
                    Released(this, EventArgs.Empty);
                }
            });
            TouchManagerInstance.Instance.EndTouches();
        }
    }
}
