// Stand-in for TouchScript's touch manager (input: one finger, driven by the gestures the player raises): a press begins the touch, a release ends it; disabling TouchManagerInstance blocks every gesture.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript
{
    public class TouchPoint
    {
        internal TouchPoint(int id, Vector2 position)
        {
            Id = id;
            Position = position;
            PreviousPosition = position;
        }

        public int Id { get; private set; }

        public Vector2 Position { get; internal set; }

        public Vector2 PreviousPosition { get; internal set; }
    }

    public class TouchEventArgs : EventArgs
    {
        public TouchEventArgs(IList<TouchPoint> touches)
        {
            Touches = touches;
        }

        public IList<TouchPoint> Touches { get; private set; }
    }

    public interface ITouchManager
    {
        event EventHandler<TouchEventArgs> TouchesMoved;

        IList<TouchPoint> ActiveTouches { get; }

        int NumberOfTouches { get; }
    }

    public class TouchManager : MonoBehaviour
    {
        public static readonly Vector2 INVALID_POSITION = new Vector2(float.NaN, float.NaN);

        public static ITouchManager Instance
        {
            get { return TouchManagerInstance.Instance; }
        }
    }

    public sealed class TouchManagerInstance : MonoBehaviour, ITouchManager
    {
        static TouchManagerInstance instance;
        static int nextTouchId;

        readonly List<TouchPoint> touches = new List<TouchPoint>();
        bool endAtNextFrame;

        static TouchManagerInstance()
        {
            Engine.BeforeFrame += () =>
            {
                if (instance != null && instance.endAtNextFrame)
                {
                    instance.EndTouches();
                }
            };
        }

        /// <summary>
        /// Nothing in this stub raises TouchesMoved, so a subscriber never hears of a moved touch,
        /// unlike TouchScript, whose manager raises it as touches move.
        /// </summary>
        public event EventHandler<TouchEventArgs> TouchesMoved;

        public static TouchManagerInstance Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("TouchScript");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<TouchManagerInstance>();
                }
                return instance;
            }
        }

        public IList<TouchPoint> ActiveTouches
        {
            get { return touches.AsReadOnly(); }
        }

        public int NumberOfTouches
        {
            get { return touches.Count; }
        }

        internal static bool InputEnabled
        {
            get { return instance == null || instance.enabled; }
        }

        internal void BeginTouch(Vector2 position, bool endAtNextFrame)
        {
            touches.Clear();
            touches.Add(new TouchPoint(++nextTouchId, position));
            this.endAtNextFrame = endAtNextFrame;
        }

        internal void EndTouches()
        {
            touches.Clear();
            endAtNextFrame = false;
        }
    }
}
