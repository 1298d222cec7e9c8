/*
 * An Animator state behaviour that animates bubble pieces before the board returns to idle.
 * SetupPreIdle caches the boards, the data and the callback, and clears the position map. On
 * entry, one sequence is built in a fixed order. MoveBubbles tweens each moved bubble into its
 * target cell, swaps the visual pieces and records where each displaced piece started.
 * SpawnBubbles schedules replacement pieces for spawned bubbles. InsertSwappedPiecesTweens slides
 * each displaced piece from its start cell into its current cell. The callback runs when the
 * sequence completes.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Match3;
using FendaDex;

public class PreIdleState : StateMachineBehaviour
{
    private Sequence _animationSequence;
    private TweenCallback _animationCallback;
    private PreIdleData _animationData;

    /// <summary>
    /// The key is the cell a displaced piece occupies after the bubble moves; the value is the cell
    /// that piece started in.
    /// </summary>
    private Dictionary<GridPosition, GridPosition> _actualToInitialPositions;

    private VisualBoard _visualBoard;
    private LogicalBoard _logicalBoard;

    private const string SPAWN_ANIMATION_TRIGGER = "spawn";
    private const string MOVING_UP_ANIMATION_TRIGGER = "movingUp";
    private const string IDLE_ANIMATION_TRIGGER = "idle";
    private const string CLOSE_TO_GAMEOVER_ANIMATION_TRIGGER = "closer";

    [Header("Bubble Swap")]
    public float swapTime = 0.5f;
    public float delayByY = 0.05f;
    public Ease swapEaseType = Ease.OutQuad;

    [Header("Bubble Spawn")]
    public float spawnDelay = 0.5f;


    public void SetupPreIdle(ref PreIdleData data, TweenCallback callback)
    {
        _visualBoard = VisualBoard.Instance;
        _logicalBoard = LogicalBoard.Instance;

        _animationCallback = callback;
        _animationData = data;

        if (_actualToInitialPositions == null)
        {
            _actualToInitialPositions = new Dictionary<GridPosition, GridPosition>();
        }
        // The map is cleared on every setup, so entries from an earlier run never leak into this
        // one.
        _actualToInitialPositions.Clear();
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        _animationSequence = DOTween.Sequence();

        // The order matters: MoveBubbles fills the map that SpawnBubbles and
        // InsertSwappedPiecesTweens read.
        MoveBubbles();
        SpawnBubbles();
        InsertSwappedPiecesTweens();

        _animationSequence.OnComplete(_animationCallback);

        _animationSequence.Play();
    }

    private void SpawnBubbles()
    {
        FenleLix.Assert(_animationData.spawnedBubbles != null);

        var spawnedBubbles = _animationData.spawnedBubbles;
        for (int i = 0; i < spawnedBubbles.Count; i++)
        {
            Piece spawnedPiece = spawnedBubbles[i];
            float insertDelay = spawnDelay;

            GridPosition startPos = new GridPosition(spawnedPiece.x, spawnedPiece.y);

            if (_actualToInitialPositions.ContainsKey(startPos))
            {
                // For example, a piece that started in row 4 with the defaults gives 4 * 0.05 *
                // 0.5 = 0.1. Max with spawnDelay then yields 0.5, so a spawn never comes before
                // spawnDelay.
                insertDelay = Mathf.Max(_actualToInitialPositions[startPos].y * delayByY * swapTime, spawnDelay);
            }
            _animationSequence.InsertCallback(insertDelay,
                () => {

                    TPApp.Audio.PlaySound("sfx_ingame_obstacle_move_bubble");

                    // The visual piece at the spawn cell is replaced by a new one with the spawned
                    // id, which plays the spawn trigger.
                    _visualBoard.RemoveVisualPiece(spawnedPiece.x, spawnedPiece.y, 1);
                    VisualPieceBehaviour newPiece = _visualBoard.InstantiatePiece(spawnedPiece.x, spawnedPiece.y, spawnedPiece.id, 1);

                    newPiece.pieceFx.SetAnimationTrigger(SPAWN_ANIMATION_TRIGGER);
                    return;
                });
        }
    }

    private void MoveBubbles()
    {
        FenleLix.Assert(_animationData.movedBubbles != null);

        var movedBubbles = _animationData.movedBubbles;
        for (int m = 0; m < movedBubbles.Count; m++)
        {
            SwapPair swapInfo = movedBubbles[m];
            VisualPieceBehaviour sourcePiece = _visualBoard.GetVisualPiece(swapInfo.from.x, swapInfo.from.y, 1);

            Vector3 startPos = _visualBoard.GetPiecePosition(swapInfo.from);
            Vector3 endPos = _visualBoard.GetPiecePosition(swapInfo.to);

            Vector3[] path = new Vector3[] { startPos, endPos };

            var swapTween = sourcePiece.transform.DOPath(path, swapTime, PathType.Linear, PathMode.Full3D);
            swapTween.SetEase(swapEaseType);

            // Moves are staggered by source row. For example, row 3 starts at 3 * 0.05 = 0.15s.
            float insertDelay = delayByY * swapInfo.from.y;
            _animationSequence.Insert(insertDelay, swapTween);

            _animationSequence.InsertCallback(insertDelay,
                () => {
                    TPApp.Audio.PlaySound("sfx_ingame_obstacle_move_bubble");
                    return;
                });


            // The trigger is set while the sequence is being built, not when the tween starts.
            sourcePiece.pieceFx.SetAnimationTrigger(MOVING_UP_ANIMATION_TRIGGER);

            _visualBoard.SwapPieces(swapInfo.from, swapInfo.to);
            var toTile = _logicalBoard.GetTileAtPosition(swapInfo.to.x, swapInfo.to.y);
            if (toTile.isBubbleVanishTile)
            {
                sourcePiece.pieceFx.SetAnimationTrigger(CLOSE_TO_GAMEOVER_ANIMATION_TRIGGER);
            }
            // The piece at the target cell ends up at the source cell. If that piece was already
            // displaced, its original start cell is carried over and its old key removed. For
            // example, a bubble moves (2,1) to (2,2), which records (2,1) with start (2,2). A
            // later move from (2,0) to (2,1) then records (2,0) with start (2,2).
            GridPosition initialPosition = swapInfo.to;
            if (_actualToInitialPositions.ContainsKey(swapInfo.to))
            {
                initialPosition = _actualToInitialPositions[swapInfo.to];
                _actualToInitialPositions.Remove(swapInfo.to);
            }
            // Add throws if swapInfo.from already has an entry, so a source cell must not hold a
            // tracked displaced piece at this point.
            _actualToInitialPositions.Add(swapInfo.from, initialPosition);
        }
    }

    private void InsertSwappedPiecesTweens()
    {
        foreach (var key in _actualToInitialPositions.Keys)
        {
            GridPosition initialPosition = _actualToInitialPositions[key];
            Vector3 actualPos = _visualBoard.GetPiecePosition(key);
            Vector3 endPos = _visualBoard.GetPiecePosition(initialPosition);

            Vector3[] path = new[] { endPos, actualPos };
            // Both ends are forced to z 1.5. The path runs from the start cell to the current
            // cell, so the piece seems to slide back from where it was.
            path[0].z = 1.5f;
            path[1].z = 1.5f;

            VisualPieceBehaviour piece = _visualBoard.GetVisualPiece(key.x, key.y, 1);

			int offsetY = key.y - initialPosition.y;
            // The duration is swapTime per row between the two cells. For example, 3 rows with
            // swapTime 0.5 take 1.5s.
            var moveBackTween = piece.transform.DOPath(path, swapTime * offsetY, PathType.Linear, PathMode.Full3D);
            moveBackTween.SetEase(swapEaseType);
            moveBackTween.OnComplete(() =>
            {
                // The position is snapped to actualPos at the end, which restores that cell's own
                // z after travelling at 1.5.
                piece.transform.position = actualPos;
            });

            // The slide is staggered by the row the piece started in, using the same delayByY
            // spacing as the bubble moves.
            _animationSequence.Insert(delayByY * initialPosition.y, moveBackTween);
        }
    }
}
