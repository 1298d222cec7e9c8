/*
 * An Animator state behaviour that animates a board shuffle. SetupShuffleState must be called
 * before the state is entered; it stores a copy of the pair list and the completion callback. On
 * entry, each pair's two visual pieces are swapped on the board. Each piece then gets a path to
 * the other's cell and a grow-then-shrink scale. All tweens start together at initialDelay inside
 * one sequence, which plays the shuffle sound when it starts and invokes the callback when it
 * ends.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Match3
{
    public class ShuffleState : StateMachineBehaviour
    {
        public float initialDelay = 1.0f;
        public float tweenDuration = 1.2f;
        public float scaleMultiplier = 1.2f;
        public Ease scaleInEaseType = Ease.InQuad;
        public Ease scaleOutEaseType = Ease.OutQuad;
        public Ease easeType;

        private const int Z_INDEX_WHILE_MOVING = -2;

        private List<ShuffleInfo> _shuffleData;
        private TweenCallback _callback;


        public void SetupShuffleState(ref List<ShuffleInfo> data, TweenCallback callback)
        {
            // The internal list is reused across shuffles. Its contents are copied, so later
            // changes to the caller's list do not alter a pending shuffle.
            if (_shuffleData == null)
            {
                _shuffleData = new List<ShuffleInfo>(data);
            }
            else
            {
                _shuffleData.Clear();
                _shuffleData.AddRange(data);
            }

            _callback = callback;
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            VisualBoard board = VisualBoard.Instance;

            Sequence tweenSequence = DOTween.Sequence();
            tweenSequence.OnPlay(() =>
            {
            	FendaDex.TPApp.Audio.PlaySound("sfx_ingame_shuffle");
            });
            tweenSequence.OnComplete(_callback);

            foreach (ShuffleInfo pieceInfo in _shuffleData)
            {
                // The visual pieces are fetched before SwapPieces, so p1 and p2 are the objects
                // that sat at each position before the swap.
                VisualPieceBehaviour p1 = board.GetVisualPiece(pieceInfo.p1.x, pieceInfo.p1.y);
                VisualPieceBehaviour p2 = board.GetVisualPiece(pieceInfo.p2.x, pieceInfo.p2.y);

                board.SwapPieces(pieceInfo.p1, pieceInfo.p2);

                Vector3 p1Position = board.GetPiecePosition(pieceInfo.p1.x, pieceInfo.p1.y);
                Vector3 p2Position = board.GetPiecePosition(pieceInfo.p2.x, pieceInfo.p2.y);

                // p1 first moves to z -2 at its own cell, then travels to p2's cell and ends at
                // that position's own z. p2 does the same in reverse.
                Vector3[] p1Path = new[]
                {
                    new Vector3(p1Position.x, p1Position.y, Z_INDEX_WHILE_MOVING),
                    p2Position
                };

                var p1Tween = p1.transform.DOPath(p1Path, tweenDuration, PathType.Linear, PathMode.Full3D);
                p1Tween.SetEase(easeType);

                Vector3[] p2Path = new[]
                {
                    new Vector3(p2Position.x, p2Position.y, Z_INDEX_WHILE_MOVING),
                    p1Position
                };
                var p2Tween = p2.transform.DOPath(p2Path, tweenDuration, PathType.Linear, PathMode.Full3D);
                p2Tween.SetEase(easeType);

                Vector3 p1Scale = p1.transform.localScale;
                // The piece grows over the first half of tweenDuration, and OnComplete starts a
                // separate shrink for the second half. With the defaults, it reaches 1.2x after
                // 0.6s and is back after 1.2s. The shrink tween is not part of the sequence.
                var p1ScaleTween = p1.transform.DOScale(p1Scale * scaleMultiplier, tweenDuration / 2.0f);
                p1ScaleTween.SetEase(scaleInEaseType);
                p1ScaleTween.OnComplete(
                    () =>
                    {
                        var scaleDown = p1.transform.DOScale(p1Scale, tweenDuration / 2.0f);
                        scaleDown.SetEase(scaleOutEaseType);
                        scaleDown.Play();
                    });

                Vector3 p2Scale = p2.transform.localScale;
                var p2ScaleTween = p2.transform.DOScale(p2Scale * scaleMultiplier, tweenDuration / 2.0f);
                p2ScaleTween.SetEase(scaleInEaseType);
                p2ScaleTween.OnComplete(
                    () =>
                    {
                        var scaleDown = p2.transform.DOScale(p2Scale, tweenDuration / 2.0f);
                        scaleDown.SetEase(scaleOutEaseType);
                        scaleDown.Play();
                    });

                // Every pair is inserted at the same time, so all pieces move at once. The
                // sequence length is initialDelay plus tweenDuration, which is 1.0 + 1.2 = 2.2s
                // with the defaults.
                tweenSequence.Insert(initialDelay, p1Tween);
                tweenSequence.Insert(initialDelay, p2Tween);
                tweenSequence.Insert(initialDelay, p1ScaleTween);
                tweenSequence.Insert(initialDelay, p2ScaleTween);
            }

            tweenSequence.Play();
        }
    }
}
