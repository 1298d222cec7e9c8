/*
 * An Animator state behaviour that plays the swap of two pieces. SetupPieces must run before
 * entry; it stores the logical pieces, the piece config and a completion callback. On entry, the
 * two visual pieces follow straight paths to each other's positions, with the first raised to
 * foregroundZ. A swap effect is attached to the first piece and turned toward the second, and both
 * pieces get a scale punch. The VisualBoard entries are swapped immediately. When the sequence
 * ends, the effect is destroyed, the first piece's z is restored, the callback runs, and a
 * rainbow-with-rainbow swap plays an extra sound.
 */
using UnityEngine;
using DG.Tweening;

using FendaDex;


namespace Match3
{
    public class SwapState : StateMachineBehaviour
    {
        public Piece _p1;
        public Piece _p2;

        public float animationTime = 0.5f;
        public float scaleX;
        public float scaleY = -0.1f;
        public int punchVibrato;
        public float punchElasticity;
        public Ease punchEasing = Ease.OutQuad;
        public float movedPieceScaleFactor = 2f;
        private float foregroundZ = -0.2f;
        public GameObject swapFxPrefab;

        private VisualBoard _visualBoard;
        /// <summary>
        /// The board is looked up lazily on first use and then cached.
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

        private GameObject _animationController;
        private TweenCallback AnimationCallback;

        /// <summary>
        /// The path arrays are reused on every entry and overwritten before use.
        /// </summary>
        Vector3[] _path1 = new Vector3[2];
        Vector3[] _path2 = new Vector3[2];

        private GameObject _p1Fx;
        private GameObject _p2Fx;
        private PieceConfig _pieceConfig;

        public void SetupPieces(Piece p1, Piece p2, TweenCallback callback)
        {
            _animationController = BoardAnimationController.instance.gameObject;
            _p1 = p1;
            _p2 = p2;
            _pieceConfig = Match3Controller.instance.pieceConfig;
            AnimationCallback = callback;
        }

        private Tween ScaleAnimation(Piece p, Vector2 direction, float movedScale = 1.0f)
        {
            var pre = visualBoard.GetVisualPiece(p.x, p.y, 1);

            // For a horizontal swap (direction.y == 0), x is punched by scaleX and y by scaleY; a
            // vertical swap exchanges the axes. For example, with scaleY = -0.1 and movedScale 2,
            // a horizontal swap punches y by -0.2.
            var tween = pre.transform.DOPunchScale(new Vector3
            {
                x = direction.y == 0 ? scaleX * movedScale : scaleY * movedScale,
                y = direction.y == 0 ? scaleY * movedScale : scaleX * movedScale
            }, animationTime, punchVibrato, punchElasticity);

            tween.SetEase(punchEasing);

            return tween;
        }

        public void LoadSwapFX(Transform pieceTransform, Vector2 direction)
        {
            // The effect is parented to the piece at 0.1 along its local forward axis, so it
            // travels with the piece.
            _p1Fx = TPApp.InstanceManager.Instantiate(swapFxPrefab, pieceTransform);
            _p1Fx.transform.SetParent(pieceTransform);

            _p1Fx.transform.localPosition = Vector3.forward * 0.1f;

            // A positive x, or a zero vector, keeps the prefab's default rotation. Negative x
            // turns it 180 degrees about z, positive y 270 and negative y 90. The x test is
            // checked first.
            if (direction.x < 0)
            {
                _p1Fx.transform.Rotate(Vector3.forward * 180);
            }
            else if (direction.y > 0)
            {
                _p1Fx.transform.Rotate(Vector3.forward * 270);
            }
            else if (direction.y < 0)
            {
                _p1Fx.transform.Rotate(Vector3.forward * 90);
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Because when two rainbow pieces are swapped a few FXs with different durations are played at the same time,
            // we need this boolean in order to create a callback that is called at the end of the longest FX to play an unique sound.
            bool isDoubleRainbow = _p1.id == _pieceConfig.RainbowId && _p2.id == _pieceConfig.RainbowId;

            VisualPieceBehaviour p1 = visualBoard.GetVisualPiece(_p1.x, _p1.y, 1);
            VisualPieceBehaviour p2 = visualBoard.GetVisualPiece(_p2.x, _p2.y, 1);
            Vector3 p1p = visualBoard.GetPiecePosition(_p1);
            Vector3 p2p = visualBoard.GetPiecePosition(_p2);

            // The first piece's real z is saved for restoring later. Only path1 is set to
            // foregroundZ, so the second piece keeps its own depth throughout.
            _path1[0] = p1p; 
            float originalZ = _path1[0].z;
            _path1[0].z = foregroundZ;
            _path1[1] = p2p;
            _path1[1].z = foregroundZ;

            _path2[0] = p2p;
            _path2[1] = p1p;

            Sequence animSequence = DOTween.Sequence();

            var tweenPath1 = p1.transform.DOPath(_path1, animationTime, PathType.Linear, PathMode.Full3D);
            tweenPath1.SetEase(Ease.OutQuad);

            var tweenPath2 = p2.transform.DOPath(_path2, animationTime, PathType.Linear, PathMode.Full3D);
            tweenPath2.SetEase(Ease.OutQuad);

            Vector2 p1tp2Direction = new Vector2();
            // For example, p1 at (2,3) and p2 at (3,3) give (1,0). That is horizontal, so the
            // effect is unrotated and x is punched by scaleX.
            p1tp2Direction.x = _p2.x - _p1.x;
            p1tp2Direction.y = _p2.y - _p1.y;

            LoadSwapFX(p1.transform, p1tp2Direction);

            // Only the piece that was dragged gets movedPieceScaleFactor, which doubles its punch
            // with the default of 2.
            var p1Tween = ScaleAnimation(_p1, p1tp2Direction, movedPieceScaleFactor);

            var p2Tween = ScaleAnimation(_p2, p1tp2Direction);

            animSequence.OnComplete(new TweenCallback(() =>
            {
                TPApp.InstanceManager.Destroy(_p1Fx);
                // Path1 ends at p2's position at foregroundZ. Here z is set back to originalZ
                // while x and y are kept.
                Vector3 p1Forward = p1.transform.position;
                p1Forward.z = originalZ;
                p1.transform.position = p1Forward;
                AnimationCallback.Invoke();
                if (isDoubleRainbow)
                {
                    TPApp.Audio.PlaySound("sfx_ingame_special_pieces_combination_double_rainbow");
                }
            }));
            
            // All four tweens start at 0, so the sequence lasts animationTime, which is 0.5s by
            // default.
            animSequence.Insert(0, tweenPath1);
            animSequence.Insert(0, tweenPath2);
            animSequence.Insert(0, p1Tween);
            animSequence.Insert(0, p2Tween);
            animSequence.Play();
            
            TPApp.Audio.PlaySound("sfx_ingame_piece_swap");

            // The VisualBoard swap happens now, before the animation ends. The tweens already hold
            // the visual objects fetched before the swap.
            visualBoard.SwapPieces(_p1, _p2);
        }
    }
}
