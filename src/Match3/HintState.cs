/*
 * Shows a looping hint for a possible move. A piece from a random stored hint nudges toward its
 * swap direction, wobbles between two offsets and returns, and this repeats until the animator
 * leaves the state. On exit the piece is put back and the sequence is killed.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    public class HintState : StateMachineBehaviour
    {
        private List<MatchHint> _matchHints;
        private Sequence _sequence;

        public float delay = 0.5f;
        public float inDuration = 0.4f;
        public Ease inEaseType = Ease.InQuad;
        public float inDirectionMultiplier = 0.155f;

        public float midDuration = 0.4f;
        public Ease midEaseType = Ease.Linear;
        public float midDirectionMultiplier = 0.05f;
        public float outDuration = 0.4f;
        public Ease outEaseType = Ease.OutQuad;

        /// <summary>
        /// Copies the hints into a list owned by this behaviour and reuses that list after the
        /// first call, so later changes to the caller's list do not affect the hint shown.
        /// </summary>
        public void SetupHintState(ref List<MatchHint> hints)
        {
            if (_matchHints == null)
            {
                _matchHints = new List<MatchHint>(hints);
            }
            else
            {
                _matchHints.Clear();
                _matchHints.AddRange(hints);
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Random.Range with ints excludes the maximum, so any index in the list can be picked;
            // the list must hold at least one hint.
            MatchHint hint = _matchHints[Random.Range(0, _matchHints.Count)];

            // The piece is fetched from layer 1, while its base position is read for layer 0.
            VisualPieceBehaviour target = VisualBoard.Instance.GetVisualPiece(hint.pieceToSwap.x, hint.pieceToSwap.y, 1);

            Vector3 oldPosition = VisualBoard.Instance.GetPiecePosition(target.x, target.y, 0);
            Vector3 newPosition = oldPosition;
            Vector3 midPosition = oldPosition;

            // Example: Right with the defaults moves the piece to x + 0.155 and wobbles back to x
            // + 0.05. An unlisted direction leaves all three positions equal, so the piece stays
            // still.
            switch (hint.direction)
            {
                case Direction.Left:
                    newPosition += Vector3.left * inDirectionMultiplier;
                    midPosition += Vector3.left * midDirectionMultiplier;
                    break;
                case Direction.Right:
                    newPosition += Vector3.right * inDirectionMultiplier;
                    midPosition += Vector3.right * midDirectionMultiplier;
                    break;
                case Direction.Up:
                    newPosition += Vector3.up * inDirectionMultiplier;
                    midPosition += Vector3.up * midDirectionMultiplier;
                    break;
                case Direction.Down:
                    newPosition += Vector3.down * inDirectionMultiplier;
                    midPosition += Vector3.down * midDirectionMultiplier;
                    break;
                default:
                    break;
            }

            _sequence = DOTween.Sequence();

            var inTween = target.transform.DOMove(newPosition, inDuration);
            inTween.SetEase(inEaseType);
            inTween.SetDelay(delay);

            var pingPongTween = target.transform.DOPath(new Vector3[]
            {
                newPosition,
                midPosition,
                newPosition
            },
            midDuration,
            PathType.Linear)
            .SetEase(midEaseType);

            var outTween = target.transform.DOMove(oldPosition, outDuration);
            outTween.SetEase(outEaseType);

            _sequence.Append(inTween);
            _sequence.Append(pingPongTween);
            _sequence.Append(outTween);
            // -1 repeats the in, wobble and out steps forever.
            _sequence.SetLoops(-1);

            _sequence.Play();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Rewinding before killing returns the piece to where the sequence began.
            _sequence.Rewind();
            _sequence.Kill();
            base.OnStateExit(animator, stateInfo, layerIndex);
        }
    }
}
