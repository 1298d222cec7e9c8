/*
 * Plays the bump animation for a swap between two board pieces: each movable piece nudges a
 * quarter of the way toward the other and returns while its scale is punched, with every tween
 * starting together in one DOTween sequence. SetupDoubleSwap must run before the animator enters
 * this state, since OnStateEnter reads the two pieces and the callback it stores. When only the
 * first piece can move, only that piece animates. When the first cannot, no tweens are added and
 * only the callback and the swap sound are set up.
 */
using DG.Tweening;
using UnityEngine;
using FendaDex;

namespace Match3
{
    public class DoubleSwapState : StateMachineBehaviour
    {
        /// <summary>
        /// Length in seconds of both the nudge path and the scale punch, so the two finish
        /// together.
        /// </summary>
        public float animationTime = 0.5f;
        /// <summary>
        /// Punch amounts for the axis of movement and the axis across it; HalfSwapScaleAnimation
        /// chooses which of the two goes on x and which on y.
        /// </summary>
        public float scaleX = -0.2f;
        public float scaleY = -0.1f;
        public int punchVibrato;
        public float punchElasticity;
        public Ease punchEasing = Ease.OutQuad;

        public Piece _p1;
        public Piece _p2;

        private VisualBoard _visualBoard;
        private GameObject _animationController;
        private TweenCallback AnimationCallback;
        private Vector3[] _path1 = new Vector3[3];
        private Vector3[] _path2 = new Vector3[3];
        /// <summary>
        /// Grid offset from the first piece to the second; a y of zero marks a horizontal swap for
        /// the scale punch.
        /// </summary>
        private Vector2 movementDirection = Vector2.zero;


        /// <summary>
        /// Resolves the board singleton on first use and caches it.
        /// </summary>
        private VisualBoard visualBoard
        {
            get
            {
                if (_visualBoard == null)
                {
                    _visualBoard = VisualBoard.Instance;
                }
                return _visualBoard;
            }
        }

        public void SetupDoubleSwap(Piece p1, Piece p2, TweenCallback callback)
        {
            _animationController = BoardAnimationController.instance.gameObject;

            _p1 = p1;
            _p2 = p2;
            AnimationCallback = callback;
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            Sequence doubleSwap = DOTween.Sequence();

            // The first piece must be movable for anything to animate; the second piece is checked
            // only after the first passes.
            if (IsPieceMovable(_p1))
            {
                if (IsPieceMovable(_p2))
                {
                    // Both tweens are inserted at time zero, so the two pieces move toward each
                    // other at the same moment.
                    doubleSwap.Insert(0, HalfSwapPosAnimation(_p1, _p2));
                    doubleSwap.Insert(0, HalfSwapPosAnimation(_p2, _p1));

                    // Example: swapping (2,3) with (3,3) gives (1,0), a horizontal swap.
                    movementDirection.x = (_p2.x - _p1.x);
                    movementDirection.y = (_p2.y - _p1.y);

                    doubleSwap.Insert(0, HalfSwapScaleAnimation(_p1, movementDirection));
                    doubleSwap.Insert(0, HalfSwapScaleAnimation(_p2, movementDirection));
                }
                else
                {
                    doubleSwap.Insert(0, HalfSwapPosAnimation(_p1, _p2));
                    doubleSwap.Insert(0, HalfSwapScaleAnimation(_p1, movementDirection));
                }
            }

            // The stored callback becomes the sequence's completion handler in every branch.
            doubleSwap.OnComplete(AnimationCallback);
            doubleSwap.Play();
            TPApp.Audio.PlaySound("sfx_ingame_piece_swap_failed");
        }

        /// <summary>
        /// A piece moves only if its id is in the piece config, that config marks it swappable, and
        /// no chain sits on its cell in the logical board.
        /// </summary>
        private bool IsPieceMovable(Piece p)
        {
            return (Match3Controller.instance.pieceConfig.knownPieces.ContainsKey(p.id) &&
                    Match3Controller.instance.pieceConfig.knownPieces[p.id].swappable &&
                    !PieceHasChain(p));
        }

        private bool PieceHasChain(Piece p)
        {
            // -1 from the Chain layer means the cell holds no chain.
            return LogicalBoard.Instance.GetPieceIdAtPosition(p.x, p.y, (int)BoardLayer.Chain) != -1;
        }

        Tween FullSwapAnimation(Piece p1, Piece p2)
        {

            VisualPieceBehaviour target = visualBoard.GetVisualPiece(p1.x, p1.y, (int)BoardLayer.Piece);
            Vector3 oldPosition = visualBoard.GetPiecePosition(p1);
            Vector3 newPosition = visualBoard.GetPiecePosition(p2);

            _path1[0] = oldPosition;
            _path1[1] = newPosition;
            _path1[2] = oldPosition;

            var tween = target.transform.DOPath(_path1, animationTime, PathType.Linear, PathMode.Full3D);
            tween.SetEase(Ease.OutQuad);

            return tween;
        }

        /// <summary>
        /// Builds an out-and-back path: the old position, a point a quarter of the way toward the
        /// other piece, then the old position again. Example: from (0,0) toward (1,0) the turn
        /// point is (0,0) - (-1,0)/4 = (0.25,0).
        /// </summary>
        Tween HalfSwapPosAnimation(Piece p1, Piece p2)
        {
            VisualPieceBehaviour target = visualBoard.GetVisualPiece(p1.x, p1.y, (int)BoardLayer.Piece);
            Vector3 oldPosition = visualBoard.GetPiecePosition(p1);
            Vector3 newPosition = visualBoard.GetPiecePosition(p2);

            _path1[0] = oldPosition;
            _path1[1] = oldPosition - (oldPosition - newPosition) / 4;
            _path1[2] = oldPosition;

            var tween = target.transform.DOPath(_path1, animationTime, PathType.Linear, PathMode.Full3D);
            tween.SetEase(Ease.OutQuad);

            return tween;
        }

        Tween HalfSwapScaleAnimation(Piece p, Vector2 direction)
        {
            VisualPieceBehaviour target = visualBoard.GetVisualPiece(p.x, p.y, (int)BoardLayer.Piece);


            Tween tween;

            Vector3 punch;
            punch = new Vector3();

            // A zero y offset means the pieces share a row, so scaleX goes on x; otherwise the
            // amounts are swapped so the squash follows the vertical move.
            if (direction.y == 0)
            {

                punch.x = scaleX;
                punch.y = scaleY;

                tween = target.transform.DOPunchScale(punch, animationTime, punchVibrato, punchElasticity);

            }
            else
            {
                punch.x = scaleY;
                punch.y = scaleX;

                tween = target.transform.DOPunchScale(punch, animationTime, punchVibrato, punchElasticity);
            }

            tween.SetEase(punchEasing);

            return tween;
        }
    }
}
