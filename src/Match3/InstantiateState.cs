/*
 * Creates the visual pieces from the list passed to SetupInstantiation when the animator enters
 * the state, and plays a creation sound for special pieces. The list is dropped on exit, so a
 * re-entry without a new setup creates nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using FendaDex;
using DG.Tweening;

namespace Match3
{
    public class InstantiateState : StateMachineBehaviour
    {
        private List<Piece> _instantiatePieces;
        private VisualBoard _visualBoard;
        private Match3Controller _match3Controller;
        private PieceConfig _pieceConfig;

        /// <summary>
        /// Looks up the controller singleton once and caches it.
        /// </summary>
        public Match3Controller Match3Controller
        {
            get
            {
                if (_match3Controller == null)
                {
                    _match3Controller = Match3Controller.instance;
                }
                return _match3Controller;
            }
        }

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

        public void SetupInstantiation(ref List<Piece> instantiatePieces)
        {
            // Keeps the caller's list itself rather than a copy, so changes made to that list
            // before entry are seen here.
            _instantiatePieces = instantiatePieces;
            _pieceConfig = Match3Controller.pieceConfig;
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (_instantiatePieces != null)
            {
                foreach (var piece in _instantiatePieces)
                {
                    int layer = (int)BoardLayer.Piece;
                    // Id -1 keeps the default Piece layer; any other id takes the layer from its
                    // config.
                    if (piece.id != -1)
                    {
                        layer = _pieceConfig.knownPieces[piece.id].layer;
                    }
                    visualBoard.InstantiatePiece(piece.x, piece.y, piece.id, layer);

                    // Ids missing from the config play no sound.
                    if (!_pieceConfig.knownPieces.ContainsKey(piece.id))
                    {
                        continue;
                    }

                    // Area, Line and Collumn, and Rainbow pieces each have a creation sound; other
                    // destroy methods play none.
                    switch (_pieceConfig.knownPieces[piece.id].destroyMethod)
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
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _instantiatePieces = null;
        }
    }
}
