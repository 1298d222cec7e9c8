/*
 * Animates pieces falling after the logical board has resolved gravity. On entry it first
 * rearranges and creates visual pieces so each one sits at its logical end cell. It then turns
 * every path held by GravityController into a sequence inserted at time zero of one shared
 * sequence, which calls the stored callback when it ends. Paths that pass through teleports are
 * split into segments; each segment except the last is moved by a temporary copy of the piece, and
 * the last moves the real piece. SetupGravity must be called before each entry.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using FendaDex;
using System.Linq;

namespace Match3
{
    public class GravityState : StateMachineBehaviour
    {
        /// <summary>
        /// Seconds of extra start delay per path tick, so paths with a higher tick start later.
        /// </summary>
        public float delay = 0;
        [Header("Gravity")]
        public float fallAnimationTime = 0.1f;
        public float spawnAnimationTime = 0.1f;
        public Ease fallEaseType;
        public Ease spawnEaseType;

        [Header("Piece Vibrations and Bounces")]
        public int rigidPieceVibrato = 4;
        public float rigidPieceScaleX = 0.1f;
        public float rigidPieceScaleY = -0.1f;
        public float fruitBounceTime = 0.5f;
        public int fruitVibrato = 8;
        public float fruitScaleX = 0.1f;
        public float fruitScaleY = -0.1f;


        [Header("Bubble GameOver")]
        public float bubbleDestroyTime;


        private VisualBoard _visualBoard;
        private TweenCallback AnimationCallback;
        private GravityController _gravityController;
        private LogicalBoard _logicalBoard;
        private PieceConfig _piecesConfig;
        /// <summary>
        /// Shared by OnStateEnter, CreatePathTween and PopBubbles; every path's sequence is
        /// inserted at time zero, so paths run in parallel.
        /// </summary>
        private Sequence _gravitySequence;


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

        /// <summary>
        /// Caches the singletons used by every later step and stores the callback run when all
        /// falls finish.
        /// </summary>
        public void SetupGravity(TweenCallback callback)
        {
            _gravityController = GravityController.instance;
            _logicalBoard = LogicalBoard.Instance;
            _piecesConfig = _logicalBoard.piecesConfig;
            _visualBoard = VisualBoard.Instance;

            AnimationCallback = callback;
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Fill VisualBoard NullPieces spaces with previous piece references
            UpdateVisualBoardPiecesReferences();

            //Getting the path created on the gravity controller and add tween animation to it

            _gravitySequence = DOTween.Sequence();

            // Each path was moved to its end cell by the reference update above, so
            // CreatePathTween finds the piece there.
            foreach (var item in _gravityController.path)
            {
                CreatePathTween(item.Value);
            }


            _gravitySequence.OnComplete(() => AnimationCallback());

            _gravitySequence.Play();
            
            // Bubble pops are added after Play and are placed at the sequence's current end.
            if(Match3Controller.instance.ShouldUpdateBubble())
            {
            PopBubbles();
            }

        }

        /// <summary>
        /// Moves visual pieces to match the logical result before any animation, in repeated passes
        /// over a copy of the paths. A path is handled once its end cell has no visual piece or one
        /// with id -1. If a spawner sits directly above its start, a new visual piece for the
        /// logical tile's Piece layer is created at the end cell but placed at the start's world
        /// position. Otherwise, for a start inside the board, the start and end visual pieces are
        /// swapped. Paths whose end is still occupied wait for a later pass.
        /// </summary>
        private void UpdateVisualBoardPiecesReferences()
        {
            // Copied so that handled paths can be removed without touching the controller's
            // dictionary.
            var remainingPath = new Dictionary<GridPosition, GravityPath>(_gravityController.path);
            while (remainingPath.Any())
            {
                var fetchingPiece = new List<GridPosition>();

                foreach (var pair in remainingPath)
                {
                    var startPosition = pair.Value.GetStartPosition();
                    var endPosition = pair.Value.GetEndPosition();

                    if (visualBoard.GetVisualPiece(endPosition.x, endPosition.y, (int)BoardLayer.Piece) != null)
                    {
                        if (visualBoard.GetVisualPiece(endPosition.x, endPosition.y, (int)BoardLayer.Piece).id != -1)
                        {
                            continue;
                        }
                    }


                    // The bounds check comes first so IsSpawner is never asked about a row above
                    // the top.
                    if (startPosition.y + 1 < Match3Constants.BOARD_HEIGHT && _logicalBoard.IsSpawner(startPosition.x, startPosition.y + 1))
                    {
                        var layer = _logicalBoard.tiles[endPosition.x, endPosition.y].layers[(int)BoardLayer.Piece];
                        var visualPiece = visualBoard.InstantiatePiece(endPosition.x, endPosition.y, layer, 1);
                        visualPiece.gameObject.transform.position = visualBoard.GetPiecePosition(startPosition.x, startPosition.y, (int)BoardLayer.Piece);

                        fetchingPiece.Add(pair.Key);
                    }
                    else
                    {
                        if (startPosition.y >= 0)
                        {
                            visualBoard.SwapPieces(new Piece(startPosition.x, startPosition.y), new Piece(endPosition.x, endPosition.y));
                            fetchingPiece.Add(pair.Key);
                        }
                    }
                }

                // Removal happens after the loop because a dictionary cannot change while it is
                // enumerated.
                foreach (var position in fetchingPiece)
                {
                    remainingPath.Remove(position);
                }
            }
        }

        /// <summary>
        /// Builds one path's fall. The teleport points split the positions into segments [start,
        /// end), and each segment becomes a local sequence. Each later segment is inserted 0.25s
        /// before the path sequence's current end, so the segments overlap slightly.
        /// </summary>
        private void CreatePathTween(GravityPath gravityPath)
        {

            VisualPieceBehaviour currentVisualPiece = visualBoard.GetVisualPiece(gravityPath.GetEndPosition().x, gravityPath.GetEndPosition().y, (int)BoardLayer.Piece);
            FenleLix.Assert(currentVisualPiece != null, $"GravityState: null piece at ({gravityPath.GetStartPosition().x},{gravityPath.GetStartPosition().y})");

            var prefab = _logicalBoard.piecesConfig.entries.First(pieceConfig => pieceConfig.id == currentVisualPiece.id).prefab;

            GameObject pieceToMove = currentVisualPiece.gameObject;

            var sequence = DOTween.Sequence();

            // Adding the position count as a final point makes the loop cover the last segment.
            // Example: 5 positions with teleport point 2 give [2,5]; segment 0 yields p0, p1 and
            // p1 + 0.4 in y, and segment 1 yields p2, p2, p3, p4.
            gravityPath.teleportPoints.Add(gravityPath.positions.Count);

            int start = 0;
            for (int i = 0; i < gravityPath.teleportPoints.Count; i++)
            {
                var localSequence = DOTween.Sequence();

                bool isFirstTeleportPoint = i <= 0;

                var positionsToDofall = new List<GridPositionF>();

                int end = gravityPath.teleportPoints[i];

                for (int j = start; j < end; j++)
                {
                    var position = gravityPath.positions[j];

                    // A segment after the first repeats its first point. Each segment except the
                    // last ends with a point 0.4 higher in y, where the copy shrinks away.
                    var isFirstTeleport = (j != 0) && (j == start);
                    var shouldAddOffsetPosition = ((j == (end - 1)) && (end != gravityPath.positions.Count));
                    if (isFirstTeleport)
                    {
                        positionsToDofall.Add(position.ToGridPositionF());
                    }

                    positionsToDofall.Add(position.ToGridPositionF());

                    if (shouldAddOffsetPosition)
                    {
                        var offset = 0.4f;
                        var offsetPosition = new GridPositionF(position.x, position.y + offset);
                        positionsToDofall.Add(offsetPosition);

                    }
                }

                start = gravityPath.teleportPoints[i];
                // Segments before the last move a fresh instance of the piece's prefab, which is
                // later shrunk and destroyed; only the final segment moves the real visual piece.
                if (start != gravityPath.positions.Count)
                {
                    pieceToMove = TPApp.InstanceManager.Instantiate(prefab);


                }
                else
                {
                    pieceToMove = currentVisualPiece.gameObject;
                }

                // A copy leaving a teleport-out cell starts 0.4 lower in y than its first point.
                var shouldUseEntranceTPPoint = IsTeleporting(positionsToDofall[0]) && !isFirstTeleportPoint;

                if (shouldUseEntranceTPPoint)
                {
                    var offset = 0.4f;
                    pieceToMove.transform.position = visualBoard.GetPiecePosition(positionsToDofall[0].x, positionsToDofall[0].y - offset, (int)BoardLayer.Piece);
                }
                else
                {
                    pieceToMove.transform.position = visualBoard.GetPiecePosition(positionsToDofall[0].x, positionsToDofall[0].y, (int)BoardLayer.Piece);
                }

                var filledPath = ConvertoPathToVisualPositions(positionsToDofall);

                // Example: 3 points at 0.1s take 3 × 0.1 + 0.1 = 0.4s.
                float animationDuration = filledPath.Count * fallAnimationTime + fallAnimationTime;

                var moveTween = pieceToMove.transform.DOPath(filledPath.ToArray(), animationDuration, PathType.Linear, PathMode.Full3D);

                moveTween.SetEase(fallEaseType);

                localSequence.Insert(0, moveTween);

                if (start != gravityPath.positions.Count)
                {
                    // The delay (n − 1) × t + t equals n × t, so with 3 points at 0.1s the copy
                    // shrinks from 0.3s to 0.4s, ending together with its move.
                    var scaleTween = pieceToMove.transform.DOScale(Vector3.zero, 0.1f).SetDelay((filledPath.Count - 1) * fallAnimationTime + fallAnimationTime);

                    localSequence.Insert(0, scaleTween);

                    // pieceToMove is reassigned on every iteration, so this local copy makes each
                    // completion destroy the copy made for its own segment.
                    var capturedPiece = pieceToMove;
                    localSequence.OnComplete(() => { TPApp.InstanceManager.Destroy(capturedPiece); });
                }

                // Pieces coming out of a spawner or a teleport start at zero scale and grow to
                // full size over 0.2s.
                if (IsSpawning(positionsToDofall[0]) || (i > 0 && IsTeleporting(positionsToDofall[0])))
                {
                    pieceToMove.transform.localScale = Vector3.zero;

                    var spawnAnimation = pieceToMove.transform.DOScale(Vector3.one, 0.2f);
                    localSequence.Insert(0, spawnAnimation);
                }

                var dependency = 0f;
                if (!isFirstTeleportPoint)
                {
                    // Subtracting 0.25s from the sequence's current duration makes this segment
                    // begin slightly before the previous one finishes.
                    dependency = sequence.Duration(true) - 0.25f;
                }

                sequence.Insert(dependency, localSequence);
            }
            // Example: tick 3 with a delay of 0.05 starts this path 0.15s later.
            sequence.SetDelay(gravityPath.tick * delay);

            // The bounce is built here, but its Play call and the falling sound run only when the
            // fall completes.
            var bounceTween = BounceTween(currentVisualPiece);

            // A piece that lands as a bubble has its effect reset to idle.
            var willBeBubble = _piecesConfig.knownPieces[currentVisualPiece.id].isBubble;
            if (willBeBubble)
            {
                ResetBubbles(currentVisualPiece);

            }

            _gravitySequence.Insert(0, sequence);

            sequence.OnComplete(() =>
            {
                bounceTween.Play();
                TPApp.Audio.PlaySound("sfx_ingame_pieces_falling", false);
            });
        }

        /// <summary>
        /// Juice and coconut pieces get the rigid punch for a fixed 0.5s; every other piece gets
        /// the fruit punch over fruitBounceTime. The punch acts on the renderer's transform, not on
        /// the root transform that the path moves.
        /// </summary>
        private Tween BounceTween(VisualPieceBehaviour currentVisualPiece)
        {
            Tween tween;
            bool specialPiece = currentVisualPiece.id == _piecesConfig.JuiceId || currentVisualPiece.id == _piecesConfig.CoconutId;
            if (specialPiece)
            {
                tween = currentVisualPiece.pieceRenderer.transform.DOPunchScale(new Vector3(rigidPieceScaleX, rigidPieceScaleY, 0), 0.5f, rigidPieceVibrato, 1);
            }
            else
            {
                tween = currentVisualPiece.pieceRenderer.transform.DOPunchScale(new Vector3(fruitScaleX, fruitScaleY, 0), fruitBounceTime, fruitVibrato, 1);
            }

            return tween;
        }

        /// <summary>
        /// Maps each fractional grid point, including the 0.4 offsets, to a world position on the
        /// Piece layer.
        /// </summary>
        private List<Vector3> ConvertoPathToVisualPositions(List<GridPositionF> path)
        {
            List<Vector3> filledPath = new List<Vector3>();
            for (int i = 0; i < path.Count; i++)
            {
                var pathiOriginGrid = path[i];
                filledPath.Add(visualBoard.GetPiecePosition(pathiOriginGrid.x, pathiOriginGrid.y, (int)BoardLayer.Piece));
            }
            return filledPath;
        }


        /// <summary>
        /// True when the cell directly above is a spawner; coordinates are truncated, so a y of 2.6
        /// checks row 3.
        /// </summary>
        private bool IsSpawning(GridPositionF startPathPosition)
        {
            return startPathPosition.y + 1 < Match3Constants.BOARD_HEIGHT && _logicalBoard.IsSpawner((int)startPathPosition.x, (((int)startPathPosition.y) + 1));
        }


        /// <summary>
        /// Asks the gravity controller whether the cell, with its coordinates truncated to ints, is
        /// a teleport-out cell.
        /// </summary>
        private bool IsTeleporting(GridPositionF startPathPosition)
        {
            return _gravityController.IsTeleportOut((int)startPathPosition.x, (int)startPathPosition.y);
        }

        public void ResetBubbles(VisualPieceBehaviour piece)
        {
            piece.pieceFx.SetAnimationTrigger("idle");
        }

        /// <summary>
        /// For each bubble sitting on a vanish point, schedules a destroy trigger at the moment the
        /// falls end, measured before any interval is appended. Cells with id -1 are skipped, and
        /// the interval is appended once no matter how many bubbles pop.
        /// </summary>
        public void PopBubbles()
        {
            var bubbleVanish = _logicalBoard.bubbleVanishPoints;
            var gravityDuration = _gravitySequence.Duration(true);

            var hasBubbles = false;

            for (int i = 0; i < bubbleVanish.Count; i++)
            {
                var position = bubbleVanish[i];
                var id = _logicalBoard.GetPieceIdAtPosition(position, (int)BoardLayer.Piece);

                if (id == -1) continue;

                var pieceConfig = _piecesConfig.knownPieces[id];

                if (pieceConfig.isBubble)
                {
                    var piece = _visualBoard.GetVisualPiece(position.x, position.y, (int)BoardLayer.Piece);

                    FenleLix.Assert(piece != null, "Assertion Failed!");

                    _gravitySequence.InsertCallback(gravityDuration, () =>
                    {
                        piece.pieceFx.SetAnimationTrigger("destroy");
                    });

                    hasBubbles = true;
                }
            }

            if (hasBubbles)
            {
                _gravitySequence.AppendInterval(bubbleDestroyTime);
            }
        }
    }
}
