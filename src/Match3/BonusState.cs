/*
 * Plays the end-of-level bonus animation as a state-machine behaviour. SetupBonusState must run
 * first: it stores the pieces to transform and builds a DOTween sequence whose completion calls
 * the given callback. On state entry, each transformed piece whose shown visual id differs from
 * its logical id gets an effect flown from the move counter to its cell. The start of each flight
 * plays a sound and spends one move, and its end swaps in the new visual piece. The sequence then
 * waits and finishes, firing the callback.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Match3.Config;
using FendaDex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Match3
{
    public class BonusState : StateMachineBehaviour
    {
        public GameObject bonusFx;

        public GameObject spawnFx;

        /// <summary>
        /// Height of the random arc midpoint, as a fraction of the distance from the counter to the
        /// piece.
        /// </summary>
        public float curveFactor = 0.2f;
        public float bonusFxTime = 0.7f;
        public float delayBetweenBonusFx = 0.5f;
        public float delayBeforeDestroy = 1.0f;
        
        /// <summary>
        /// Created fresh by each SetupBonusState call, and PlayBonusFx inserts into it, so setup
        /// must come before state entry.
        /// </summary>
        private Sequence bonusSequence;

        private List<Piece> _transformedPieces;
        private LogicalBoard _logicalBoard;
        private VisualBoard _visualBoard;

        public void SetupBonusState(ref List<Piece> transformedPieces, TweenCallback callback)
        {
            bonusSequence = DOTween.Sequence();
            
            bonusSequence.OnComplete(callback);

            _transformedPieces = transformedPieces;
            _logicalBoard = LogicalBoard.Instance;
            _visualBoard = VisualBoard.Instance;
        }
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            StartBonusAnimation();
        }

        void StartBonusAnimation()
        {
            int numBonus = 0;
            foreach (var bonus in _transformedPieces)
            {

                VisualPieceBehaviour visualPiece = _visualBoard.GetVisualPiece(bonus.x, bonus.y, 1);
                
                // Pieces already shown with their new id are skipped, so they neither cost a move
                // nor shift the stagger of later effects.
                if (visualPiece.id != bonus.id)
                {
                    // Stagger: the n-th effect starts at n × delayBetweenBonusFx, e.g. 0, 0.5 and
                    // 1.0 s for three effects with the default values.
                    var bonusTweener = PlayBonusFx(bonus.x, bonus.y, delayBetweenBonusFx * numBonus);

                    // A new Piece holds the coordinates and id that the completion closure uses.
                    var pieceToReplace = new Piece(bonus.x, bonus.y, bonus.id);
                    
                    bonusTweener.OnStart(() =>
                    {
                        TPApp.Audio.PlaySound("sfx_ingame_bonus_moves_left");
                        Match3Controller.instance.MoveCounter -= 1;
                    }); 
                    
                    bonusTweener.OnComplete(() =>
                    {
                        _visualBoard.ReplaceVisualPiece(pieceToReplace.x, pieceToReplace.y, pieceToReplace.id, 1);
                        var effect = TPApp.InstanceManager.Instantiate(spawnFx);
                        effect.transform.position = _visualBoard.GetPiecePosition(pieceToReplace.x, pieceToReplace.y, 1);
                    });
                    numBonus++;
                }
            }
            // With the defaults, three effects end at 1.0 + 0.7 = 1.7 s, and the interval pushes
            // completion to 2.7 s; with no effects, no interval is added and the sequence is
            // played empty.
            if (numBonus > 0 )
            {
                bonusSequence.AppendInterval(delayBeforeDestroy);
            }
            bonusSequence.Play();
        }

        private Tweener PlayBonusFx(int toX, int toY, float delay)
        {
            Vector3[] curve3pts = new Vector3[3];
            
            GameObject bonusFxGo = TPApp.InstanceManager.Instantiate(bonusFx, CounterUI.GetCounterPosition());
            
            curve3pts[0] = CounterUI.GetCounterPosition();
            curve3pts[2] = VisualBoard.Instance.GetPiecePosition(toX, toY, 1);
            curve3pts[1] = Vector3.Lerp(curve3pts[0], curve3pts[2], 0.5f);
            
            float dist = Vector3.Distance(curve3pts[0], curve3pts[2]);
            // The midpoint is raised or lowered by up to curveFactor × distance, e.g. ±2 units for
            // a 10-unit flight at 0.2, so each path bends differently.
            curve3pts[1].y += UnityEngine.Random.Range(-curveFactor * dist, curveFactor * dist);
         
            var bonusTweener = bonusFxGo.transform.DOPath(curve3pts, bonusFxTime, PathType.CatmullRom).SetEase(Ease.OutQuad);

            // Inserting at an absolute delay lets the flights overlap rather than play one after
            // another.
            bonusSequence.Insert(delay, bonusTweener);

            return bonusTweener;
        }
    }
}
