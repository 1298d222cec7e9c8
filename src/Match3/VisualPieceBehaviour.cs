/*
 * Gives each board piece its grid identity (x, y, layer, id) and turns TouchScript tap and flick
 * gestures into OnPieceTapped and OnPieceMoved events, which VisualBoard subscribes to when it
 * spawns the piece. Awake caches the gesture and renderer components and captures the starting
 * sprite. OnEnable hooks the gestures and restores that sprite with a white colour, and OnDisable
 * unhooks them, resets the animator and stops tweens. Piece values built from the stored
 * coordinates let the board compare taps and look up neighbours.
 */
using DG.Tweening;
using System;
using TouchScript.Gestures;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Carries the flick direction from OnFlicked to the board's PieceMovedHandler.
    /// </summary>
    public class OnPieceMovedEventArgs : EventArgs
    {
        public Direction direction;
        public OnPieceMovedEventArgs(Direction direction)
        {
          this.direction = direction;   
        }
    }

    /// <summary>
    /// Requiring the gesture components ensures that Awake's GetComponent calls find them.
    /// </summary>
    [RequireComponent(typeof(FlickGesture))]
    [RequireComponent(typeof(TapGesture))]
    public class VisualPieceBehaviour : MonoBehaviour
    {
        public int x;
        public int y;
        public int layer = (int)PieceLayers.normalPieces;
        public int id = -1;
        public SpriteRenderer pieceRenderer;
        public event EventHandler<OnPieceMovedEventArgs> OnPieceMoved;
        public event EventHandler OnPieceTapped;
        public PieceFX pieceFx;
        private FlickGesture _flickGesture;
        private TapGesture _tapGesture;
        private BoxCollider collider;
        private Sprite _defaultSprite;

        public void OnTappped(object sender, EventArgs e)
        {
            if (OnPieceTapped != null)
                OnPieceTapped(this, EventArgs.Empty);
        }

        /// <summary>
        /// Picks the dominant axis of the screen flick, and equal magnitudes count as vertical. A
        /// flick up the screen gives Direction.Up, which GetAdjacentPieceStructure maps to y - 1
        /// because grid y grows downward.
        /// </summary>
        public void OnFlicked(object sender, EventArgs e)
        {
            var delta = _flickGesture.ScreenFlickVector;
            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                if (delta.x > 0)
                {
                    if (OnPieceMoved != null)
                        OnPieceMoved(this, new OnPieceMovedEventArgs(Direction.Right));
                }
                else
                {
                    if (OnPieceMoved != null)
                        OnPieceMoved(this, new OnPieceMovedEventArgs(Direction.Left));

                }
            }
            else
            {
                if (delta.y > 0)
                {
                    if (OnPieceMoved != null)
                        OnPieceMoved(this, new OnPieceMovedEventArgs(Direction.Up));
                }
                else
                {
                    if (OnPieceMoved != null)
                        OnPieceMoved(this, new OnPieceMovedEventArgs(Direction.Down));
                }
            }
        }

        public Piece GetPieceStructure()
        {
            return new Piece(x, y, id);
        }

        /// <summary>
        /// Returns the neighbouring cell in a direction together with its logical normal-layer id.
        /// It returns null when that cell falls outside the grid, for example Left from x = 0.
        /// </summary>
        public Piece GetAdjacentPieceStructure(Direction direction)
        {
            int xToAdd = 0;
            int yToAdd = 0;
            switch (direction)
            {
                case Direction.Down:
                    yToAdd += 1;
                    break;
                case Direction.Up:
                    yToAdd -= 1;
                    break;
                case Direction.Left:
                    xToAdd -= 1;
                    break;
                case Direction.Right:
                    xToAdd += 1;
                    break;
            }

            int resultingX = x + xToAdd;
            int resultingY = y + yToAdd;
            if ((resultingX < 0 || resultingX >= BasePieceBoard.X_SIZE) || (resultingY < 0 || resultingY >= BasePieceBoard.Y_SIZE))
            {
                return null;
            }

            var idOnNewArea = LogicalBoard.Instance.GetPieceIdAtPosition(resultingX, resultingY, (int)PieceLayers.normalPieces);
            
            return new Piece(resultingX, resultingY, idOnNewArea);
        }

        /// <summary>
        /// Only normal-layer pieces get a BoxCollider added here.
        /// </summary>
        public void Init(int x, int y, int id, int layer)
        {
            this.x = x;
            this.y = y;
            this.id = id;
            this.layer = layer;

            if(layer == (int)PieceLayers.normalPieces)
                this.gameObject.AddComponent<BoxCollider>();

        }

        public void SubscribeTouchEvents()
        {
            _flickGesture.Flicked += new EventHandler<EventArgs>(OnFlicked);
            _tapGesture.Tapped += OnTappped;
        }

        public void UnsubscribeEvents()
        {
            _flickGesture.Flicked -= new EventHandler<EventArgs>(OnFlicked);
            _tapGesture.Tapped -= OnTappped;
        }

        //Implement so it's possible to compare Piece objects directly, without having to do myPiece.GetPieceStructure().Equals(otherPiece)
        public override bool Equals(object obj)
        {
            // Equality looks only at x and y, ignoring id and layer, so pieces on different layers
            // of one cell compare equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var p1 = this;
            var p2 = obj as VisualPieceBehaviour;

            return p2.x == p1.x && p2.y == p1.y;
        }

        /// <summary>
        /// Restores the look captured in Awake, undoing sprite changes such as those made by
        /// ReplaceVisualPiece, and re-enables the animator when one is present.
        /// </summary>
        private void OnEnable()
        {
            if(pieceFx != null && pieceFx.pieceAnimationController != null)
                pieceFx.pieceAnimationController.enabled = true;

            SubscribeTouchEvents();

            if(pieceRenderer != null)
            {
                pieceRenderer.color = Color.white;
                pieceRenderer.sprite = _defaultSprite;
            }
        }

        private void OnDisable()
        {
            if (pieceFx != null && pieceFx.pieceAnimationController != null)
            {
                pieceFx.ResetAnimator();
                pieceFx.pieceAnimationController.enabled = false;
            }

            // With complete: false, running tweens stop where they are instead of jumping to their
            // end.
            DOTween.Kill(this.transform, complete: false);

            UnsubscribeEvents();
        }

        /// <summary>
        /// Applies the shared flick thresholds from Match3Constants. The renderer is looked up on
        /// the root first and then in children; it may stay null, which the other methods check.
        /// </summary>
        private void Awake()
        {
            pieceFx = GetComponent<PieceFX>();
            _flickGesture = GetComponent<FlickGesture>();
            _tapGesture = GetComponent<TapGesture>();
            _flickGesture.MinDistance = Match3Constants.FLICK_GESTURE_MIN_DISTANCE;
            _flickGesture.MovementThreshold = Match3Constants.FLICK_GESTURE_THRESHOLD;
            _flickGesture.FlickTime = Match3Constants.FLICK_GESTURE_FLICK_TIME;
            pieceRenderer = GetComponent<SpriteRenderer>();
            if(pieceRenderer == null)
            {
                pieceRenderer = GetComponentInChildren<SpriteRenderer>();
            }

            if(pieceRenderer != null)
            {
                _defaultSprite = pieceRenderer.sprite;
            }
        }
    }
}
