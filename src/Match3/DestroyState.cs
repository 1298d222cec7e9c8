/*
 * Plays the visual side of removing pieces from the match-3 board while an Animator state is
 * active. SetupDestroy stores the destroyed pieces, the discovered treasures, the combo step and a
 * completion callback, and OnStateEnter then builds one DOTween master sequence from them and
 * plays it. Each destroyed piece goes to a rainbow, collect-to-goal or default animation, and each
 * of these inserts its tweens into the master sequence at its delay steps times
 * animationDestroyDelay. Grass delays gathered during that pass set the timing of the treasure
 * reveals that follow, so treasures are handled after the piece loop. Collect, coin and treasure
 * animations run outside the master sequence and are counted in _activeAnimations, which
 * IsAnyAnimationRunning exposes.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using FendaDex;
using Valroren.RemoteConfig;

namespace Match3
{
    /// <summary>
    /// Attached to an Animator state; Unity calls OnStateEnter when the animator enters that state,
    /// so SetupDestroy has to run before the transition or the fields it fills are still unset.
    /// </summary>
    public class DestroyState : StateMachineBehaviour
    {
        [Header("Destroy Effects")]
        public VisualFxController destroyFx;
        public LightingFxController boltFx;
        public BombFxController bombFx;
        /// <summary>
        /// easeTypeDestroyScale drives both the grow step of the default animation and the first
        /// scale-up step of every collect flight.
        /// </summary>
        public Ease easeTypeDestroyScale, easeTypeScale, easeTypeShrink, easeTypeCollapse;

        [Header("Default Piece Destruction")]
        public float shrinkTime = 0.3f; // Tempo da animacao que encolhe a peça.
        public float scaleTime = 0.2f; // Tempo da animacao de agigantar a peça.
        public float shrinkAfterScaleDelay = 0.1f; // Espera antes de aniquilar a peça depois de agigantar a peça.
        /// <summary>
        /// Multiplier on the piece's current local scale for the grow step, so 1.2 on a scale of 1
        /// grows it to 1.2 before it shrinks to zero.
        /// </summary>
        public float scale = 1.2f;
        /// <summary>
        /// Every delay in this class is an integer step count multiplied by this value, so a piece
        /// with delay 3 starts 0.3 seconds into the master sequence with the default value.
        /// </summary>
        public float animationDestroyDelay = 0.1f; // Delay que distancia a animacao de cada peça.
        /// <summary>
        /// Added on top of the step delay only for pieces whose triggerType is Seahorse.
        /// </summary>
        public float destroyedBySeahorseDelay = 0.1f;

        [Header("Punch Scale")]
        public Vector3 punchScaleOnDestroy;
        public float punchDuration;
        public int punchVibrato;
        public float punchElastic;
        public Ease easeTypePunch;

        [Header("Collapse Animation")]
        public float animationCollapseTime = 0.25f;

        /// <summary>
        /// Flight time for the reference distance; each collect and coin flight scales it by its
        /// own distance, see CollectPieceAnimation.
        /// </summary>
        public float collectTime = 1.3f;
        /// <summary>
        /// Scale factors apply to the scale at build time, so the scale-down ends at 80 percent of
        /// the starting scale, not of the enlarged one; collectGlowTime is how long the
        /// onDestroySprite stays before the saved sprite is put back.
        /// </summary>
        public float collectScaleUp = 1.1f, collectScaleDown = 0.8f, collectGlowTime = 0.5f;
        [Header("Collect")]
        public GameObject collectParticles;
        public Ease easeCollect = Ease.InQuad, easeScaleUp = Ease.InQuad, easeScaleDown = Ease.OutQuad;
        /// <summary>
        /// Fraction of the coin flight distance used as the largest vertical offset of the path's
        /// middle point.
        /// </summary>
        public float curveFactor = 0.2f;

        [Header("CollectCoin")]
        public GameObject collectCoinFx;

        [Header("CollectBubble")]
        public float collectBubbleDelay = 0.2f;
        public float collectBubbleScaleUp = 1.1f, collectBubbleScaleDown = 0.45f;
        /// <summary>
        /// Pause before a pearl's collect flight starts, added after its destroy trigger fires.
        /// </summary>
        public float collectPearlDelay = 0.5f;

        [Header("Bubble Animations")]
        public GameObject fakeBubble;

        [Header("Treasure Animation")]
        public float treasureFinalScale;
        public Vector3 treasurePunchScaleOnDestroy;
        public float treasurePunchDuration;
        public int treasurePunchVibrato;
        public float treasurePunchElastic;

        [Header("Rainbow Animation")]
        public GameObject transformPieceFx;

        private VisualBoard _visualBoard;
        /// <summary>
        /// Resolved from VisualBoard.Instance on first access and cached; later reads reuse the
        /// cached reference.
        /// </summary>
        private VisualBoard visualBoard
        {
            get
            {
                if (_visualBoard == null)
                    _visualBoard = VisualBoard.Instance;
                return _visualBoard;
            }
        }
        private TweenCallback _animationCallback;
        private List<DestroyedPiece> _toDestroy;
        private List<int> _discoveredTreasures;
        private PieceConfig _piecesConfig;
        private Match3Controller _match3Controller;
        /// <summary>
        /// Counts animations started outside _destroySequence (collect flights, coin flights,
        /// treasures); raised when each is set up and lowered in its completion callback.
        /// </summary>
        private int _activeAnimations;
        /// <summary>
        /// Combo step of this cascade; picks the match sound in DefaultDestroyAnimation, and only
        /// step 1 passes true as the second sound argument.
        /// </summary>
        private int _sequenceCounter;
        /// <summary>
        /// Rebuilt on every state entry; its completion invokes the callback stored by
        /// SetupDestroy.
        /// </summary>
        private Sequence _destroySequence;
        private const string DESTROY_TRIGGER = "destroy";

        /// <summary>
        /// Board cell to delay step of grass pieces destroyed this pass, filled in OnStateEnter and
        /// read by DestroyTreasure.
        /// </summary>
        private Dictionary<GridPosition, int> _grassPiecesDelay;

        /// <summary>
        /// The two lists are stored by reference, not copied, so changes the caller makes before
        /// the state is entered are seen by OnStateEnter; the grass delay map is replaced here, so
        /// each call starts a fresh pass.
        /// </summary>
        public void SetupDestroy(ref List<DestroyedPiece> toDestroy, ref List<int> discoveredTreasures, int comboSequenceCounter, TweenCallback callback)
        {
            _piecesConfig = Match3Controller.instance.pieceConfig;
            _match3Controller = Match3Controller.instance;
            _toDestroy = toDestroy;
            _discoveredTreasures = discoveredTreasures;
            _grassPiecesDelay = new Dictionary<GridPosition, int>();
            _sequenceCounter = comboSequenceCounter;
            _animationCallback = callback;
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // A new master sequence per entry; every piece and treasure below inserts into it in
            // this same call, and the insert positions, not the order of insertion, set when each
            // part runs.
            _destroySequence = DOTween.Sequence();
            _destroySequence.OnComplete(_animationCallback);

            for (int i = 0; i < _toDestroy.Count; i++)
            {
                DestroyedPiece destroyed = _toDestroy[i];
                VisualPieceBehaviour visualPiece = visualBoard.GetVisualPiece(destroyed.piece.x, destroyed.piece.y, destroyed.layer);

                if (visualPiece == null)
                {
                    FendaDex.FenleLix.LogError($"DestroyState: visualPiece is null");
                }
                if (visualPiece.pieceFx == null)
                {
                    FendaDex.FenleLix.LogError($"DestroyState: pieceFx is null");
                }

                // The rainbow check comes first even for goal pieces, since
                // RainbowDestroyAnimation itself picks collect or default afterwards; otherwise
                // collectable goal pieces fly to the goal UI and all others use the default
                // animation.
                if (WasDestroyedByRainbow(destroyed))
                {
                    RainbowDestroyAnimation(destroyed);
                }
                else if (GoalsManager.instance.IsAGoal(destroyed.piece.id) && visualPiece.pieceFx.collectable)
                {
                    CollectPieceAnimation(destroyed);
                }
                else
                {
                    DefaultDestroyAnimation(destroyed);
                }

                // Grass on layer 2 records its delay step so a treasure under it can wait for it;
                // a later entry for the same cell overwrites the earlier one.
                if (destroyed.layer == 2)
                {
                    GridPosition position = new GridPosition(destroyed.piece.x, destroyed.piece.y);
                    _grassPiecesDelay[position] = destroyed.delay;
                }
            }

            // Runs after the loop so _grassPiecesDelay holds every grass delay of this pass before
            // any treasure reads it.
            foreach (int treasureId in _discoveredTreasures)
            {
                DestroyTreasure(_visualBoard.GetTreasure(treasureId), treasureId);
            }

            _destroySequence.Play();
        }

        /// <summary>
        /// True while any collect, coin or treasure animation is still running; these are not part
        /// of _destroySequence, so its completion callback can fire before they end.
        /// </summary>
        public bool IsAnyAnimationRunning()
        {
            return _activeAnimations > 0;
        }

        /// <summary>
        /// Builds one sequence for this piece and inserts it into the master sequence at the
        /// piece's delay; layer-1 pieces with a collapse target leave early for CollapseAnimation
        /// instead.
        /// </summary>
        private void DefaultDestroyAnimation(DestroyedPiece destroyed)
        {
            if (destroyed == null)
            {
                FenleLix.LogError("DestroyState: destroyed piece is null!");
                return;
            }

            VisualPieceBehaviour visualPiece = visualBoard.GetVisualPiece(destroyed.piece.x, destroyed.piece.y, destroyed.layer);

            if (visualPiece == null)
            {
                FenleLix.LogError("DestroyState: visual piece is null");
                return;
            }

            PieceConfigEntry source = _piecesConfig.knownPieces[visualPiece.id];
            string sound = null;

            // Plain bubbles play their remove sound and destroy trigger at build time rather than
            // at the piece's delay, unless bubbles themselves are a goal of the level.
            if (source.isBubble && !GoalsManager.instance.IsAGoal(_piecesConfig.generalBubbleId))
            {
                TPApp.Audio.PlaySound("sfx_ingame_obstacle_remove_bubble");
                visualPiece.pieceFx.SetAnimationTrigger(DESTROY_TRIGGER);
            }

            // A piece with both collapse coordinates set on layer 1 slides into that cell; -1 in
            // either coordinate means no collapse target.
            if (destroyed.collapseX != -1 && destroyed.collapseY != -1 && destroyed.layer == 1)
            {
                CollapseAnimation(destroyed);
                return;
            }

            Sequence destroySeq = DOTween.Sequence();

            // Pearls get their trigger and damage sound at time 0 of their own sequence, which is
            // the piece's delay in the master sequence.
            if (_piecesConfig.PearlPieces.Contains(visualPiece.id))
            {
                destroySeq.InsertCallback(0.0f, () =>
                {
                    visualPiece.pieceFx.SetAnimationTrigger(DESTROY_TRIGGER);
                    TPApp.Audio.PlaySound("sfx_ingame_obstacle_damage_pearl");
                });
            }

            if (_piecesConfig.BasicPieces.Contains(visualPiece.id))
            {
                // Combo step picks the match sound: 1 plays the plain match, 2 to 6 play
                // sequence_01 to sequence_05, and 0, negative values or 7 and up fall to
                // sequence_06; for example step 3 gives sequence_02.
                switch (_sequenceCounter)
                {
                    case 1:
                        sound = "sfx_ingame_piece_match";
                        break;
                    case 2:
                        sound = "sfx_ingame_piece_match_sequence_01";
                        break;
                    case 3:
                        sound = "sfx_ingame_piece_match_sequence_02";
                        break;
                    case 4:
                        sound = "sfx_ingame_piece_match_sequence_03";
                        break;
                    case 5:
                        sound = "sfx_ingame_piece_match_sequence_04";
                        break;
                    case 6:
                        sound = "sfx_ingame_piece_match_sequence_05";
                        break;
                    default:
                        sound = "sfx_ingame_piece_match_sequence_06";
                        break;
                }
            }
            else
            {
                if (visualPiece.id == -1)
                {
                    FenleLix.LogError("DestroyState: VisualPiece is an Empty Tile");
                }

                // Non-basic pieces use their configured destroySFXTrigger when one is set, but
                // special pieces get no sound from this branch.
                if (!source.special)
                {
                    string soundTrigger = visualPiece.pieceFx.destroySFXTrigger;
                    if (!string.IsNullOrEmpty(soundTrigger))
                    {
                        sound = soundTrigger;
                    }
                }
            }

            Tween anim;

            // Three paths: animated pieces either grow and shrink or punch, and non-animated ones
            // only play effects and may be swapped for their replaceOnDestroy piece.
            if (visualPiece.pieceFx.animateOnDestroy == true)
            {
                if (visualPiece.pieceFx.punchDestroy == false)
                {
                    // With shouldScale the piece takes scaleTime plus shrinkAfterScaleDelay plus
                    // shrinkTime, 0.2 + 0.1 + 0.3 = 0.6 seconds with defaults; the destroy effect
                    // then runs in the grow callback only if an onDestroySprite is set, while
                    // without shouldScale the shrink callback runs it.
                    if (visualPiece.pieceFx.shouldScale)
                    {
                        anim = visualPiece.transform.DOScale(visualPiece.transform.localScale * scale, scaleTime);
                        anim.SetEase(easeTypeDestroyScale);

                        if (visualPiece.pieceFx.onDestroySprite != null)
                        {
                            anim.OnPlay(() =>
                            {
                                visualPiece.pieceRenderer.sprite = visualPiece.pieceFx.onDestroySprite;
                                PlayDestroyFx(destroyed, visualPiece);
                            });
                        }

                        destroySeq.Append(anim);
                        destroySeq.AppendInterval(shrinkAfterScaleDelay);
                    }

                    // Shrinking to zero makes the piece vanish in place, and the match sound is
                    // played from this tween's start so it lines up with the vanish.
                    anim = visualPiece.transform.DOScale(Vector3.zero, shrinkTime);
                    anim.SetEase(easeTypeShrink);
                    anim.OnPlay(() =>
                    {
                        if (sound != null)
                        {
                            bool canPlay = _sequenceCounter == 1;
                            TPApp.Audio.PlaySound(sound, canPlay);
                        }

                        if (!visualPiece.pieceFx.shouldScale)
                        {
                            PlayDestroyFx(destroyed, visualPiece);
                        }
                    });
                    destroySeq.Append(anim);
                }
                else
                {
                    // Punch pieces bounce by punchScaleOnDestroy around their scale instead of
                    // shrinking, and play effects and sound when the punch starts.
                    anim = visualPiece.transform.DOPunchScale(punchScaleOnDestroy, punchDuration, punchVibrato, punchElastic);
                    anim.SetEase(easeTypePunch);
                    anim.OnPlay(() =>
                    {
                        PlayDestroyFx(destroyed, visualPiece);

                        if (!string.IsNullOrEmpty(sound))
                        {
                            TPApp.Audio.PlaySound(sound);
                        }
                    });
                    destroySeq.Append(anim);
                }

                destroySeq.OnPlay(() =>
                {
                    visualPiece.pieceFx.DeactivatePiece();
                });

            }
            else
            {
                destroySeq.OnPlay(() =>
                {
                    PlayDestroyFx(destroyed, visualPiece);

                    // Empty tiles carry id -1 and have no config entry, so the replacement lookup
                    // is skipped for them; a replaceOnDestroy of -1 means the piece has no
                    // replacement.
                    if (destroyed.piece.id != -1)
                    {
                        int replaceOnDestroyId = _piecesConfig.knownPieces[destroyed.piece.id].replaceOnDestroy;

                        if (replaceOnDestroyId != -1)
                        {
                            if (sound != null)
                            {
                                TPApp.Audio.PlaySound(sound);
                            }

                            ReplaceVisualPiece(destroyed.piece.x, destroyed.piece.y, replaceOnDestroyId, destroyed.layer);
                        }
                    }
                });
            }

            // Kills any tween still targeting the piece's transform once its sequence ends, which
            // includes endless loops started elsewhere such as the rainbow pulse.
            destroySeq.OnComplete(() =>
            {
                visualPiece.transform.DOKill();
            });

            // Once every goal is done, special pieces also send a coin to the coin counter when
            // their sequence starts.
            if (_match3Controller.isAllGoalsCompleted)
            {
                if (_piecesConfig.isSpecial(destroyed.piece.id))
                {
                    destroySeq.OnPlay(() =>
                    {
                        CollectCoinAnimation(visualBoard.GetPiecePosition(destroyed.piece));
                    });
                }
            }

            // Delay is the larger of the two step counts converted to seconds; delay 3,
            // rainbowDelay 0 and a seahorse trigger give 3 × 0.1 + 0.1 = 0.4 seconds with the
            // default values.
            int delay = Mathf.Max(destroyed.rainbowDelay, destroyed.delay);
            float seahorseDelay;
            if (destroyed.triggerType == DestroyTriggerType.Seahorse)
            {
                seahorseDelay = destroyedBySeahorseDelay;
            }
            else
            {
                seahorseDelay = 0f;
            }
            _destroySequence.Insert(delay * animationDestroyDelay + seahorseDelay, destroySeq);
        }

        /// <summary>
        /// Slides a layer-1 piece to its collapse cell while fading it out, both over
        /// animationCollapseTime from time 0 of the master sequence, so the piece's delay is not
        /// applied; only the piece's own fxOnDestroy plays, not the shared destroyFx.
        /// </summary>
        private void CollapseAnimation(DestroyedPiece destroyed)
        {
            if (destroyed.layer != 1)
            {
                DefaultDestroyAnimation(destroyed);
                return;
            }

            VisualPieceBehaviour visualPiece = visualBoard.GetVisualPiece(destroyed.piece.x, destroyed.piece.y, 1);

            if (visualPiece.pieceFx != null && visualPiece.pieceFx.onDestroySprite != null)
            {
                visualPiece.pieceRenderer.sprite = visualPiece.pieceFx.onDestroySprite;
            }

            Vector3 targetPosition = visualBoard.GetPiecePosition(destroyed.collapseX, destroyed.collapseY, 1);

            Tween animMove = visualPiece.transform.DOMove(targetPosition, animationCollapseTime);
            Tween animFade = visualPiece.pieceRenderer.DOFade(0f, animationCollapseTime);

            animMove.SetEase(easeTypeCollapse);
            animFade.SetEase(easeTypeCollapse);

            animMove.OnPlay(() =>
            {
                PlayDestroyFx(destroyed, visualPiece, false);
            });

            _destroySequence.Insert(0f, animMove);
            _destroySequence.Insert(0f, animFade);
        }

        //Apenas chamar para coletar peça que deve sobreviver, ou seja, um goal
        private void CollectPieceAnimation(DestroyedPiece piece)
        {
            PieceConfigEntry source = _piecesConfig.knownPieces[piece.piece.id];
            VisualPieceBehaviour visualPiece = visualBoard.GetVisualPiece(piece.piece.x, piece.piece.y, piece.layer);

            if (visualPiece == null)
            {
                return;
            }
            // Holds this piece's whole collect animation; it is not inserted into the master
            // sequence but started by a callback at the piece's delay, so it can keep running
            // after the master completes.
            Sequence collectSequence = DOTween.Sequence();

            if (source.vanish == false)
            {
                collectSequence.OnPlay(() =>
                {
                    TPApp.Audio.PlaySound("sfx_ingame_piece_match");
                });
            }

            Vector3 initialPosition = _visualBoard.GetPiecePosition(piece.piece.x, piece.piece.y, -5);
            Vector3 targetPosition = GoalsUIController.instance.GetGoalsUIPosition(piece.matchableId);
            //The initial normalization allow us to change the curve speed gradually, relative to the target position
            float initialPositionNormalization = Vector3.Distance(_visualBoard.GetPiecePosition(10, 8, -5), targetPosition);
            float distanceNormalization = Vector3.Distance(initialPosition, targetPosition);
            // With collectTime 1.3, a piece half as far from its goal icon as the reference cell
            // flies for 0.65 seconds, and a piece farther away than the reference flies longer.
            float pathTime = collectTime * (distanceNormalization / initialPositionNormalization);
            float delay = Mathf.Max(piece.delay, piece.rainbowDelay) * animationDestroyDelay;
            bool defaultFadeOut = true;
            float totalElapsedTime = 0;

            // Bubbles always send a fake bubble to the bubble goal icon; the piece itself also
            // flies only if its own matchable id is a goal, otherwise it gets the default
            // animation and no flight below.
            if (source.isBubble)
            {
                if (!GoalsManager.instance.IsAGoal(source.matchableId))
                {
                    //If its just a bubble, not a special, we fadeout the piece instead of performing the collect animation
                    DefaultDestroyAnimation(piece);
                    defaultFadeOut = false;
                }

                //Inserting the bubble collect animation
                Sequence bubbleSeq = CreateCollectBubbleSequence(visualPiece, pathTime);
                collectSequence.Insert(0f, bubbleSeq);
                // These offsets push back the piece's own flight inside the collect sequence: a
                // bubble adds collectBubbleDelay and a pearl adds collectPearlDelay, 0.2 + 0.5 =
                // 0.7 seconds with defaults when both apply.
                totalElapsedTime += collectBubbleDelay;
            }

            if (_piecesConfig.PearlPieces.Contains(source.id))
            {
                // The pearl trigger and sound fire when the animation is built, not at the piece's
                // delay.
                visualPiece.pieceFx.SetAnimationTrigger(DESTROY_TRIGGER);
                TPApp.Audio.PlaySound("sfx_ingame_obstacle_damage_pearl");
                totalElapsedTime += collectPearlDelay;
            }

            if (defaultFadeOut)
            {
                //Collect the piece, add the animation and at the end of it, destroy the piece
                Sequence pieceSeq = CreateCollectSequence(visualPiece.transform, pathTime, targetPosition, collectScaleUp, collectScaleDown);
                collectSequence.Insert(totalElapsedTime, pieceSeq);
                // Removed from the board's bookkeeping now so the board no longer tracks the
                // flying piece; the object itself is destroyed only when its flight ends.
                visualBoard.RemoveVisualPiece(visualPiece, false);
                // Saved before the glow swap so it can be restored collectGlowTime seconds after
                // the delay.
                Sprite defaultSprite = visualPiece.pieceRenderer.sprite;

                GameObject particles = null;
                // Particles are created at the delay and parented to the piece so they travel with
                // it; the closure shares this variable with the completion callback that destroys
                // them.
                _destroySequence.InsertCallback(delay, () =>
                {
                    particles = TPApp.InstanceManager.Instantiate(collectParticles, visualPiece.transform, false);
                    visualPiece.pieceRenderer.sprite = visualPiece.pieceFx.onDestroySprite;

                    // Pieces with the Default method skip the destroy effect here, while pieces
                    // with another method still fire their area or bolt effects.
                    if (piece.destroyMethod != DestroyMethod.Default)
                    {
                        PlayDestroyFx(piece, visualPiece);
                    }
                });
                pieceSeq.OnComplete(() =>
                {
                    TPApp.Audio.PlaySound(visualPiece.pieceFx.collectSFXTrigger);
                    TPApp.InstanceManager.Destroy(particles);
                    TPApp.InstanceManager.Destroy(visualPiece.gameObject);
                });

                _destroySequence.InsertCallback(delay + collectGlowTime, () =>
                {
                    visualPiece.pieceRenderer.sprite = defaultSprite;
                });
            }

            // Counted until the collect sequence ends, which covers both the bubble flight and the
            // piece flight inserted into it.
            _activeAnimations++;
            collectSequence.OnComplete(() =>
            {
                _activeAnimations--;
            });
            _destroySequence.InsertCallback(delay, () =>
            {
                collectSequence.Play();
            });

        }

        /// <summary>
        /// Hides the real piece with the hide trigger and flies a spawned fake bubble from the
        /// piece's spot to the bubble goal icon; the fake bubble and its particles are destroyed on
        /// arrival, and the caller decides when the returned sequence plays.
        /// </summary>
        private Sequence CreateCollectBubbleSequence(VisualPieceBehaviour visualPiece, float pathTime)
        {
            visualPiece.pieceFx.SetAnimationTrigger("hide");

            Vector3 targetBubblePosition = GoalsUIController.instance.GetGoalsUIPosition(_piecesConfig.generalBubbleId);

            GameObject bubble = TPApp.InstanceManager.Instantiate(fakeBubble, visualPiece.transform.position);
            if(bubble == null){
                FenleLix.LogError($"DestroyState: bubble is null");
            }
            Sequence bubbleSeq = CreateCollectSequence(bubble.transform, pathTime, targetBubblePosition, collectBubbleScaleUp, collectBubbleScaleDown);

            GameObject particles = null;
            bubbleSeq.OnStart(() =>
            {
                particles = TPApp.InstanceManager.Instantiate(collectParticles, bubble.transform, false);
            });

            bubbleSeq.OnComplete(() =>
            {
                TPApp.Audio.PlaySound("sfx_ingame_objective_piece_collect");
                TPApp.InstanceManager.Destroy(bubble.gameObject);
                TPApp.InstanceManager.Destroy(particles);
            });
            return bubbleSeq;
        }

        /// <summary>
        /// The scale steps run one after the other while the path runs from time 0 across all of
        /// pathTime, so the shrink ends when the object arrives; pathTime 0.65 with scaleTime 0.2
        /// gives a 0.2 second grow then a 0.45 second shrink.
        /// </summary>
        private Sequence CreateCollectSequence(Transform obj, float pathTime, Vector3 targetPos, float scaleUpFactor, float scaleDownFactor)
        {
            Sequence collectSequence = DOTween.Sequence();
            Vector3 initialPos = obj.position;

            Tween scaleUp = obj.DOScale(obj.transform.localScale * scaleUpFactor, scaleTime);
            scaleUp.SetEase(easeTypeDestroyScale);
            collectSequence.Append(scaleUp);

            // Both scale targets come from the scale at build time, so the shrink target does not
            // compound with the grow.
            Tween scaleDown = obj.DOScale(obj.transform.localScale * scaleDownFactor, pathTime - scaleTime);
            scaleDown.SetEase(easeScaleDown);
            collectSequence.Append(scaleDown);

            Vector3[] path = new Vector3[2];
            path[0] = initialPos;
            // The end point keeps the UI target's x and y but always uses z = -5.
            path[1] = new Vector3(targetPos.x, targetPos.y, -5f);

            Tween movePath = obj.transform.DOPath(path, pathTime, PathType.Linear, PathMode.Sidescroller2D, resolution: 10);
            collectSequence.Insert(0f, movePath);

            return collectSequence;
        }

        /// <summary>
        /// Flies a coin effect on a curved path from the piece to the coin counter and adds the
        /// configured bonus when it lands; it runs on its own, outside the master sequence.
        /// </summary>
        private void CollectCoinAnimation(Vector3 fromPosition)
        {
            Sequence collectCoinSequence = DOTween.Sequence();
            Vector3[] path = new Vector3[3];
            GameObject coinFx = TPApp.InstanceManager.Instantiate(collectCoinFx, fromPosition, Quaternion.identity);

            path[0] = fromPosition;
            path[2] = GoalsUIController.instance.GetCoinUIPosition();
            path[1] = Vector3.Lerp(path[0], path[2], 0.5f);

            float distance = Vector3.Distance(path[0], path[2]);
            Vector3 randomized = path[1];
            // The midpoint moves up or down at random by up to curveFactor times the distance,
            // about ±2 units for a 10-unit flight with 0.2, which bends the CatmullRom curve.
            randomized.y += UnityEngine.Random.Range(-curveFactor * distance, curveFactor * distance);
            path[1] = randomized;

            float initialNormalizedDistance = Vector3.Distance(VisualBoard.Instance.GetPiecePosition(10, 8, -5), path[2]);
            // Duration is scaled the same way as collect flights, relative to the same reference
            // cell.
            float normalizedTime = collectTime * (distance / initialNormalizedDistance);

            Tween mov = coinFx.transform.DOPath(path, normalizedTime, PathType.CatmullRom, PathMode.Full3D, resolution: 10);
            mov.SetEase(Ease.OutQuad);

            // Read when the coin starts flying and cast to int when it lands, so any fractional
            // part of the amount is dropped.
            double amount = ValrorenEconomyRemoteConfig.GetMatch3RemoteConfig().bonusCoinAmountBySpecialPiece;

            _activeAnimations++;
            mov.OnComplete(() =>
            {
                GoalsUIController.instance.IncreaseCoinCollectGoal((int)amount);
                _activeAnimations--;
                TPApp.Audio.PlaySound("sfx_ingame_bonus_collect_coin");
                TPApp.InstanceManager.Destroy(coinFx);
            });
            mov.Play();
        }

        /// <summary>
        /// Reveals a treasure once the grass above it is gone: it waits for the largest delay step
        /// among the grass cells it covers, then moves, unrotates and grows, punches its rotation
        /// and fades out before being destroyed.
        /// </summary>
        private void DestroyTreasure(GameObject treasure, int treasureId)
        {
            TreasureEntry treasureEntry = visualBoard.stageConfig.collectTreasures[treasureId];

            int delay = 0;
            int currentDelay;
            GridPosition treasurePosition = new GridPosition();
            // A treasure over cells with grass delays 2 and 5 waits 5 steps, 0.5 seconds with
            // defaults; cells with no grass destroyed this pass add nothing, and if none match it
            // starts at once.
            for (int i = 0; i < treasureEntry.positions.Count; i++)
            {
                treasurePosition.x = (int)treasureEntry.positions[i].x;
                treasurePosition.y = (int)treasureEntry.positions[i].y;

                if (_grassPiecesDelay.TryGetValue(treasurePosition, out currentDelay))
                {
                    delay = Mathf.Max(delay, currentDelay);
                }
            }

            Sequence treasureSequence = DOTween.Sequence();
            Vector3 treasureInitialScale = treasure.transform.localScale * treasureFinalScale;
            SpriteRenderer treasureSprite = treasure.GetComponent<SpriteRenderer>();
            // Fades only the alpha of the sprite colour, keeping its tint, over 0.5 seconds.
            Tween treasureFadeOut = DOTween.ToAlpha(() => treasureSprite.color,
                                                x => treasureSprite.color = x,
                                                0f, 0.5f);

            treasureFadeOut.OnComplete(() =>
            {
                _activeAnimations--;
                TPApp.InstanceManager.Destroy(treasure);
            });

            Tween treasureMove = treasure.transform.DOLocalMoveZ(-5f, 0.5f, false).SetDelay(delay * animationDestroyDelay);
            Tween treasureRotDefault = treasure.transform.DORotate(new Vector3(0f, 0f, 0f), 0.5f, RotateMode.Fast).SetDelay(delay * animationDestroyDelay);
            // treasurePunchScaleOnDestroy is used here as the rotation punch, per axis.
            Tween treasureRot = treasure.transform.DOPunchRotation(treasurePunchScaleOnDestroy, treasurePunchDuration, treasurePunchVibrato, treasurePunchElastic);
            // The tail runs as a chain of callbacks: the scale finishing plays the punch rotation,
            // that finishing plays the fade, and the fade's end destroys the treasure and releases
            // the _activeAnimations count taken below.
            treasureRot.OnComplete(() =>
            {
                treasureFadeOut.Play();
            });

            Tween treasureScale = treasure.transform.DOScale(treasureInitialScale, 1.5f).SetDelay(delay * animationDestroyDelay);
            treasureScale.SetEase(Ease.InOutBack);

            treasureScale.OnPlay(() =>
            {
                TPApp.Audio.PlaySound("sfx_ingame_objective_seahorse_collect");
            });

            treasureScale.OnComplete(() =>
            {
                treasureRot.Play();
            });

            treasureSequence.Insert(0f, treasureMove);
            treasureSequence.Insert(0f, treasureScale);
            treasureSequence.Insert(0f, treasureRotDefault);

            _activeAnimations++;
            treasureSequence.Play();
        }

        /// <summary>
        /// Times a rainbow hit in steps around the piece's delay: the rainbow piece is activated 10
        /// steps earlier, the bolt between them starts 4 steps earlier and the bump comes at the
        /// delay itself; delay 12 with 0.1 gives 0.2, 0.8 and 1.2 seconds. The piece then gets its
        /// collect or default animation as usual.
        /// </summary>
        private void RainbowDestroyAnimation(DestroyedPiece destroyed)
        {
            VisualPieceBehaviour rainbow = visualBoard.GetVisualPiece(destroyed.triggerPiece.piece.x,
                                                                        destroyed.triggerPiece.piece.y, 1);
            VisualPieceBehaviour visualPiece = visualBoard.GetVisualPiece(destroyed.piece.x, destroyed.piece.y, destroyed.layer);

            Vector3 initialPos = visualBoard.GetPiecePosition(destroyed.piece.x, destroyed.piece.y, 1);
            Vector3 triggerPos = visualBoard.GetPiecePosition(destroyed.triggerPiece.piece.x, destroyed.triggerPiece.piece.y, 1);
            Tween colorBump = visualPiece.transform.DOPunchScale(new Vector3(0.4f, 0.4f, 0f), 0.5f, 5, 1f);

            PlaySingleBoltFx(visualPiece.pieceFx.pieceMainColor, initialPos, triggerPos, destroyed.delay - 4);
            _destroySequence.Insert(destroyed.delay * animationDestroyDelay, colorBump);
            TPTimer.RunWithDelay(visualBoard, (destroyed.delay - 10) * animationDestroyDelay, () =>
            {
                rainbow.pieceFx.ActivatePiece();
            });
            colorBump.OnStart(() =>
            {
                // If the board shows a different piece than the logical one, the visual is swapped
                // to the logical id when the bump starts.
                if (visualPiece.id != destroyed.piece.id)
                {
                    ReplaceVisualPiece(destroyed.piece.x, destroyed.piece.y, destroyed.piece.id, destroyed.layer);
                }
                // The pulse loops with no end of its own; it stops when tweens on the transform
                // are killed, as DefaultDestroyAnimation's completion does.
                visualPiece.transform.DOBlendableScaleBy(new Vector3(0.15f, 0.15f, 0f), 0.2f).SetLoops(-1, LoopType.Yoyo).Play();
            });

            if (GoalsManager.instance.IsAGoal(destroyed.piece.id) && visualPiece.pieceFx.collectable)
            {
                CollectPieceAnimation(destroyed);
            }
            else
            {
                DefaultDestroyAnimation(destroyed);
            }
        }

        // Plays the FX for when the match is destroyed, like the bomb FX and the bolts for special pieces.
        private void PlayDestroyFx(DestroyedPiece destroyed, VisualPieceBehaviour visualPiece, bool playDefaultFx = true, int delay = 0)
        {
            // The piece's own fxOnDestroy takes precedence over the shared destroyFx, and the
            // shared one is skipped when playDefaultFx is false.
            Vector3 initialPos = visualBoard.GetPiecePosition(destroyed.piece.x, destroyed.piece.y, 1);

            if (visualPiece.pieceFx.fxOnDestroy != null)
            {
                PlayDefaultDestroyFx(visualPiece, visualPiece.pieceFx.fxOnDestroy);
            }
            else if (playDefaultFx)
            {

                PlayDefaultDestroyFx(visualPiece, destroyFx);
            }

            // Combination bits are handled first and then cleared on the destroyed piece, so the
            // later checks no longer see them and a second call for the same piece does not repeat
            // the cross.
            if (destroyed.CheckDestroyMethodBits(DestroyMethod.Line | DestroyMethod.Collumn))
            {
                PlayAreaCrossFx(visualPiece);
                destroyed.RemoveDestroyMethodBits(DestroyMethod.Line | DestroyMethod.Collumn);
            }

            if (destroyed.CheckDestroyMethodBits(DestroyMethod.Area | DestroyMethod.Line))
            {
                // Area with Line gives a three-wide cross: radius 1 covers the neighbouring column
                // and row on each side, with the horizontal bolts 25 steps after the vertical
                // ones, 2.5 seconds at 0.1.
                PlayAreaCrossFx(visualPiece, 0, 25, 1);
                destroyed.RemoveDestroyMethodBits(DestroyMethod.Area | DestroyMethod.Line);
            }

            // Only one single effect plays, checked in the order Area, Line, Collumn.
            if (destroyed.CheckDestroyMethodBits(DestroyMethod.Area))
            {
                PlayBombFx(visualPiece.transform.position, destroyed);
            }
            else if (destroyed.CheckDestroyMethodBits(DestroyMethod.Line))
            {
                // Bolt ends sit one cell beyond each edge, at -1 and width + 1, so the bolt
                // crosses the whole row.
                Vector3 endPos1 = visualBoard.GetPiecePosition(-1, destroyed.piece.y, 1);
                Vector3 endPos2 = visualBoard.GetPiecePosition(Match3Constants.BOARD_WIDTH + 1, destroyed.piece.y, 1);

                PlayBoltFx(visualPiece.pieceFx.pieceMainColor, initialPos, endPos1, endPos2, delay);
            }
            else if (destroyed.CheckDestroyMethodBits(DestroyMethod.Collumn))
            {
                Vector3 endPos1 = visualBoard.GetPiecePosition(destroyed.piece.x, -1, 1);
                Vector3 endPos2 = visualBoard.GetPiecePosition(destroyed.piece.x, Match3Constants.BOARD_HEIGHT + 1, 1);

                PlayBoltFx(visualPiece.pieceFx.pieceMainColor, initialPos, endPos1, endPos2, delay);
            }
        }

        /// <summary>
        /// Spawns a copy of the given effect at the piece, shifted by -2 on z with Translate, and
        /// feeds it the piece's fragment texture or, without one, its main colour.
        /// </summary>
        private void PlayDefaultDestroyFx(VisualPieceBehaviour visualPiece, VisualFxController fx)
        {
            VisualFxController destroyFx = TPApp.InstanceManager.InstantiateAs<VisualFxController>(fx.gameObject);
            destroyFx.transform.position = visualPiece.transform.position;
            destroyFx.transform.Translate(0, 0, -2);

            if (visualPiece.pieceFx.pieceFragmentTexture != null)
            {
                destroyFx.SetParticleTexture(visualPiece.pieceFx.pieceFragmentTexture);
            }
            else
            {
                destroyFx.SetParticleColor(visualPiece.pieceFx.pieceMainColor);
            }
        }

        /// <summary>
        /// The explosion sound depends on what triggered the piece: a player match plays the jam
        /// match sound, a chain from another Area piece plays the double explosion sound, and other
        /// triggers play none.
        /// </summary>
        private void PlayBombFx(Vector3 pos, DestroyedPiece destroyed)
        {
            GameObject bombFxInstance = TPApp.InstanceManager.Instantiate(bombFx.gameObject);

            if (destroyed.triggerType == DestroyTriggerType.Player)
            {
                TPApp.Audio.PlaySound("sfx_ingame_special_pieces_explosive_jam_match", false);
            }
            else
            {
                DestroyedPiece triggerPiece = destroyed.triggerPiece;
                if (triggerPiece != null)
                {
                    if (triggerPiece.destroyMethod == DestroyMethod.Area)
                    {
                        TPApp.Audio.PlaySound("sfx_ingame_special_pieces_combination_double_explosive_jam");
                    }
                }
            }
            bombFxInstance.transform.position = pos;
        }

        /// <summary>
        /// delay is in steps; the sound and the bolt both start after delay × animationDestroyDelay
        /// seconds.
        /// </summary>
        private void PlayBoltFx(Color color, Vector3 centerPos, Vector3 endPos1, Vector3 endPos2, float delay)
        {
            LightingFxController boltFxInstance = TPApp.InstanceManager.InstantiateAs<LightingFxController>(boltFx.gameObject);

            TPTimer.RunWithDelay(visualBoard, delay * animationDestroyDelay, () =>
            {
                TPApp.Audio.PlaySound("sfx_ingame_special_pieces_stripped_fruit_match");
            });
            boltFxInstance.PlayBolt(color, centerPos, endPos1, endPos2, delay * animationDestroyDelay);
        }

        private void PlaySingleBoltFx(Color color, Vector3 centerPos, Vector3 endPos, float delay = 0)
        {
            LightingFxController boltFxInstance = TPApp.InstanceManager.InstantiateAs<LightingFxController>(boltFx.gameObject);

            TPTimer.RunWithDelay(visualBoard, delay * animationDestroyDelay, () =>
            {
                TPApp.Audio.PlaySound("sfx_ingame_special_pieces_rainbow_lightning");
            });
            boltFxInstance.PlaySingleBolt(color, centerPos, endPos, delay * animationDestroyDelay);
        }

        /// <summary>
        /// Draws vertical bolts through each column from x - radius to x + radius, then horizontal
        /// bolts through each row from y - radius to y + radius after a further delayBetweenFx
        /// steps, skipping cells outside the board; radius 1 at x = 0 skips column -1 and draws two
        /// vertical bolts.
        /// </summary>
        private void PlayAreaCrossFx(VisualPieceBehaviour visualPiece, int delay = 0, float delayBetweenFx = 0, int radius = 0)
        {
            TPTimer.RunWithDelay(visualBoard, delay * animationDestroyDelay, () =>
            {
                TPApp.Audio.PlaySound("sfx_ingame_special_pieces_stripped_fruit_match");
            });

            for (int x = visualPiece.x - radius; x <= visualPiece.x + radius; x++)
            {
                if (!IsOutOfBounds(x, visualPiece.y))
                {
                    Vector3 initialPos = visualBoard.GetPiecePosition(x, visualPiece.y, 1);
                    Vector3 startPos = visualBoard.GetPiecePosition(x, -1, 1);
                    Vector3 endPos = visualBoard.GetPiecePosition(x, Match3Constants.BOARD_HEIGHT + 1, 1);

                    PlayBoltFx(visualPiece.pieceFx.pieceMainColor, initialPos, startPos, endPos, delay);
                }
            }

            TPTimer.RunWithDelay(visualBoard, delayBetweenFx * animationDestroyDelay, () =>
            {
                TPApp.Audio.PlaySound("sfx_ingame_special_pieces_stripped_fruit_match");
            });
            for (int y = visualPiece.y - radius; y <= visualPiece.y + radius; y++)
            {
                if (!IsOutOfBounds(visualPiece.x, y))
                {
                    Vector3 initialPos = visualBoard.GetPiecePosition(visualPiece.x, y, 1);
                    Vector3 startPos = visualBoard.GetPiecePosition(-1, y, 1);
                    Vector3 endPos = visualBoard.GetPiecePosition(Match3Constants.BOARD_WIDTH + 1, y, 1);

                    PlayBoltFx(visualPiece.pieceFx.pieceMainColor, initialPos, startPos, endPos, delay + delayBetweenFx);
                }
            }
        }

        private void PlayTransformPieceFx(Vector3 position)
        {
            GameObject transformPieceFxInstance = TPApp.InstanceManager.Instantiate(transformPieceFx);
            transformPieceFxInstance.transform.position = position;
        }

        /// <summary>
        /// The effect and creation sound play only when the board reports that the swap happened;
        /// the sound follows the new piece's destroy method, and other methods play none.
        /// </summary>
        private void ReplaceVisualPiece(int x, int y, int newPieceId, int layer)
        {
            bool replaced = visualBoard.ReplaceVisualPiece(x, y, newPieceId, layer);

            if (replaced)
            {
                PlayTransformPieceFx(visualBoard.GetPiecePosition(x, y, 1));

                switch (_piecesConfig.knownPieces[newPieceId].destroyMethod)
                {
                    case DestroyMethod.Area:
                        TPApp.Audio.PlaySound("sfx_ingame_special_pieces_explosive_jam_create");
                        break;
                    case DestroyMethod.Line:
                    case DestroyMethod.Collumn:
                        TPApp.Audio.PlaySound("sfx_ingame_special_pieces_stripped_fruit_create");
                        break;
                    case DestroyMethod.Rainbow:
                        TPApp.Audio.PlaySound("sfx_ingame_special_pieces_rainbow_create");
                        break;
                }
            }
        }

        /// <summary>
        /// Valid cells are 0 to BOARD_WIDTH - 1 and 0 to BOARD_HEIGHT - 1, so the -1 and +1
        /// positions used for bolt ends count as outside.
        /// </summary>
        private bool IsOutOfBounds(int x, int y)
        {
            return x < 0 || x >= Match3Constants.BOARD_WIDTH || y < 0 || y >= Match3Constants.BOARD_HEIGHT;
        }

        /// <summary>
        /// A piece counts as hit by a rainbow only when its trigger is a rainbow piece, it is not a
        /// rainbow itself and its rainbowDelay is positive; a rainbow hitting a rainbow takes the
        /// other paths.
        /// </summary>
        private bool WasDestroyedByRainbow(DestroyedPiece destroyedPiece)
        {
            return destroyedPiece.triggerPiece != null &&
                destroyedPiece.triggerPiece.piece.id == _piecesConfig.RainbowId &&
                destroyedPiece.piece.id != _piecesConfig.RainbowId &&
                destroyedPiece.rainbowDelay > 0;
        }
    }
}
