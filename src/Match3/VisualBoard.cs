/*
 * Builds and maintains the on-screen match-3 board from the logical board. Init caches configs
 * from Match3Controller and LogicalBoard, then PopulateBoard walks every cell plus a one-cell
 * outer ring and spawns floor tiles, border art, per-layer piece objects and treasures; it also
 * prewarms pools for pieces that appear when others are destroyed. visualBoardGrid mirrors the
 * logical grid with one VisualPieceBehaviour per cell and layer, and the remove, swap and replace
 * methods keep it in step as pieces change. Taps and flicks raised by pieces either fire a booster
 * or drive a two-tap selection, and accepted swaps go to Match3Controller.BoardChangedByPlayer.
 * GetPiecePosition maps a cell and layer to a world position wherever anything is placed.
 */
using Match3;
using System;
using System.Collections.Generic;
using System.Linq;
using FendaDex;
using UnityEngine;

namespace Match3
{
    public class VisualBoard : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. PrintBorder and InstantiateBoardTile parent their objects to this
        /// instance's transform, so it must be assigned before PopulateBoard runs.
        /// </summary>
        public static VisualBoard Instance { get; private set; }

        /// <summary>
        /// Highlight object that ShowSelected places over the first tapped piece and HideSelected
        /// turns off.
        /// </summary>
        public GameObject selectedPieceAsset;
        /// <summary>
        /// Fallback prefab for any piece id missing from the piece config, such as -1 for an empty
        /// normal-layer slot when the config has no entry for it.
        /// </summary>
        public GameObject emptyPrefab;
        // contains the boards prefabs
        public GameObject gridTile1;
        /// <summary>
        /// PrintBorder chooses among these sixteen prefabs by checking which neighbouring cells are
        /// playable. One call places at most one prefab per corner of the cell, so up to four in
        /// all.
        /// </summary>
        public GameObject border1;
        public GameObject border2;
        public GameObject border3;
        public GameObject border4;
        public GameObject border5;
        public GameObject border6;
        public GameObject border7;
        public GameObject border8;
        public GameObject border9;
        public GameObject border10;
        public GameObject border11;
        public GameObject border12;
        public GameObject border13;
        public GameObject border14;
        public GameObject border15;
        public GameObject border16;
        /// <summary>
        /// Overlay spawned on tiles flagged isVanishTile, shifted by drinkTileOffset.
        /// </summary>
        public GameObject drinkTile;
        /// <summary>
        /// Overlays for the entry and exit cells listed in stageConfig.teleportEntries, also
        /// shifted by drinkTileOffset.
        /// </summary>
        public GameObject teleportInTile;
        public GameObject teleportOutTile;
        /// <summary>
        /// Loaded from LogicalBoard in Init. It must be set before PopulateBoard, because tiles,
        /// teleports and treasures all read it.
        /// </summary>
        public StageConfig stageConfig { get; private set; }

        public Vector3 drinkTileOffset;

        /// <summary>
        /// Indexed [x, y] over the playable grid only, so the outer ring that PopulateBoard visits
        /// has no entries. Each VisualTile holds one piece reference per layer, and the reference
        /// is null when that layer is empty.
        /// </summary>
        public VisualTile[,] visualBoardGrid { get; private set; }
        /// <summary>
        /// World size of one cell. GetPiecePosition and boardWidthSize scale grid coordinates by
        /// these values.
        /// </summary>
        public float cellHeight = 1f;
        public float cellWidth = 1f;
        /// <summary>
        /// Cache for boardWidthSize, where 0 means not yet computed.
        /// </summary>
        public float _boardWidthSize = 0f;
        /// <summary>
        /// Computes cellWidth times X_SIZE on the first read and caches it. Once the cache is
        /// non-zero, later changes to cellWidth are not reflected.
        /// </summary>
        public float boardWidthSize {
            get
            {
                if (_boardWidthSize == 0)
                    _boardWidthSize = cellWidth * BasePieceBoard.X_SIZE;
                return _boardWidthSize;
            }
        }
        /// <summary>
        /// The GameObject this component sits on. Spawned pieces are reparented under it.
        /// </summary>
        private GameObject _board;
        private PieceConfig _pieceConfig;
        private LogicalBoard _logicalBoard;
        /// <summary>
        /// Treasure objects in the same order as stageConfig.collectTreasures, so GetTreasure
        /// indexes by that order.
        /// </summary>
        private List<GameObject> _treasures;
        private TreasureConfigList _treasureConfig;

        // pieces tapped by the player
        Piece _pieceTapped1;
        /// <summary>
        /// Selection state for tap-to-swap. _pieceTapped1 holds the selected piece and
        /// _pieceTapped2 the latest second tap; ResetTappedPiece clears both.
        /// </summary>
        Piece _pieceTapped2;
        /// <summary>
        /// Places border art around a cell that is not playable, meaning a border tile or a cell in
        /// the outer ring. It checks the eight neighbours and counts one as present when it lies
        /// inside the grid and is not a border tile. Four independent choices follow, one per
        /// corner (below-right, below-left, above-right, above-left), and each places at most one
        /// prefab. Grid y grows downward on screen: hasNextRow looks at y - 1 (above) and
        /// hasLastRow at y + 1 (below), while in the diagonal flags NextRow means y + 1 and LastRow
        /// means y - 1.
        /// </summary>
        private void PrintBorder(Tile[,] logicalBoard, int x, int y)
        {
            // Layer 2 becomes the z depth of the border pieces, because GetPiecePosition uses the
            // layer as z.
            Vector3 tilePos = GetPiecePosition(x, y, 2);

            // Side neighbours also require the other coordinate to be inside the grid, so ring
            // cells in the row above or below the grid see no left or right neighbour. The
            // short-circuit keeps the array index in range.
            bool hasNextCol = y >= 0 && y < BasePieceBoard.Y_SIZE && (x < BasePieceBoard.X_SIZE - 1 && !(logicalBoard[x + 1, y].layers[1] == (int)StageTileType.borderTile));
            bool hasLastCol = y >= 0 && y < BasePieceBoard.Y_SIZE && (x > 0 && !(logicalBoard[x - 1, y].layers[1] == (int)StageTileType.borderTile));

            bool hasNextRow = x >= 0 && x < BasePieceBoard.X_SIZE && (y > 0 && !(logicalBoard[x, y - 1].layers[1] == (int)StageTileType.borderTile));
            bool hasLastRow = x >= 0 && x < BasePieceBoard.X_SIZE && (y < BasePieceBoard.Y_SIZE - 1 && !(logicalBoard[x, y + 1].layers[1] == (int)StageTileType.borderTile));

            // Diagonals need only the bounds checks on the neighbour side. For example, at ring
            // cell (-1, -1) hasNextColNextRow reads tile (0, 0), so a playable top-left tile gets
            // border2 at that corner.
            bool hasNextColNextRow = x < BasePieceBoard.X_SIZE - 1 && y < BasePieceBoard.Y_SIZE - 1 && !(logicalBoard[x + 1, y + 1].layers[1] == (int)StageTileType.borderTile);
            bool hasNextColLastRow = x < BasePieceBoard.X_SIZE - 1 && y > 0 && !(logicalBoard[x + 1, y - 1].layers[1] == (int)StageTileType.borderTile);

            bool hasLastColNextRow = x > 0 && y < BasePieceBoard.Y_SIZE - 1 && !(logicalBoard[x - 1, y + 1].layers[1] == (int)StageTileType.borderTile);
            bool hasLastColLastRow = x > 0 && y > 0 && !(logicalBoard[x - 1, y - 1].layers[1] == (int)StageTileType.borderTile);

            // séries de ifs pra printar a borda numa parte específica
            if ((hasNextCol != false && hasLastRow != false && hasNextColNextRow != false) || (hasNextCol != false && hasLastRow != false))
            {
                // Below-right corner: this branch is reached whenever both the right and the lower
                // neighbours are playable.
                TPApp.InstanceManager.Instantiate(border9, tilePos, Quaternion.identity, Instance.transform); //border9
            }
            else if ((hasNextCol == false && hasNextColNextRow != false && hasLastRow != false) || (hasNextCol == false && hasNextColNextRow == false && hasLastRow != false))
            {
                // The lower neighbour is present but the right one is not; the diagonal does not
                // matter here.
                TPApp.InstanceManager.Instantiate(border13, tilePos, Quaternion.identity, Instance.transform); //border13
            }
            else if((hasNextCol != false && hasNextColNextRow != false && hasLastRow == false) || (hasNextCol != false && hasNextColNextRow == false && hasLastRow == false))
            {
                // The right neighbour is present and the lower one is absent.
                TPApp.InstanceManager.Instantiate(border16, tilePos, Quaternion.identity, Instance.transform); //border16
            }
            else if (hasNextCol == false)
            {
                if(hasNextColNextRow != false && hasLastRow == false)
                {
                    // Neither side neighbour is present, so only a playable below-right diagonal
                    // draws a piece. Without it, nothing is placed at this corner.
                    TPApp.InstanceManager.Instantiate(border2, tilePos, Quaternion.identity, Instance.transform); //border2
                }
                
            }
            
        
            // Below-left corner, following the same scheme with the left neighbour instead of the
            // right. It places border10 when left and lower are both playable, border5 for lower
            // only, border15 for left only and border1 for the diagonal alone.
            if ((hasLastCol != false && hasLastRow != false && hasLastColNextRow != false) || (hasLastCol != false && hasLastRow != false))
            {
                TPApp.InstanceManager.Instantiate(border10, tilePos, Quaternion.identity, Instance.transform); //border10
            }
            else if ((hasLastCol == false && hasLastColNextRow != false && hasLastRow != false) || (hasLastCol == false && hasLastColNextRow == false && hasLastRow != false))
            {
                TPApp.InstanceManager.Instantiate(border5, tilePos, Quaternion.identity, Instance.transform); //border5
            }
            else if ((hasLastCol != false && hasLastColNextRow != false && hasLastRow == false) || (hasLastCol != false && hasLastColNextRow == false && hasLastRow == false))
            {
                TPApp.InstanceManager.Instantiate(border15, tilePos, Quaternion.identity, Instance.transform); //border15
            }
            else if (hasLastCol == false)
            {
                if(hasLastColNextRow != false && hasLastRow == false)
                {
                    TPApp.InstanceManager.Instantiate(border1, tilePos, Quaternion.identity, Instance.transform); //border1
                }
            }
           

            // Above-right corner: border12 when both are playable, border14 for above only,
            // border8 for right only and border3 for the diagonal alone.
            if ((hasNextCol != false && hasNextRow != false && hasNextColLastRow != false) || (hasNextCol != false && hasNextRow != false)) 
            {
                TPApp.InstanceManager.Instantiate(border12, tilePos, Quaternion.identity, Instance.transform); //border12
            }
            else if ((hasNextCol == false && hasNextColLastRow != false && hasNextRow != false) || (hasNextCol == false && hasNextColLastRow == false && hasNextRow != false))
            {
                TPApp.InstanceManager.Instantiate(border14, tilePos, Quaternion.identity, Instance.transform); //border14
            }
            else if ((hasNextCol != false && hasNextColLastRow != false && hasNextRow == false) || (hasNextCol != false && hasNextColLastRow == false && hasNextRow == false))
            {
                TPApp.InstanceManager.Instantiate(border8, tilePos, Quaternion.identity, Instance.transform); //border8
            }
            else if (hasNextCol == false)
            {
                if (hasNextColLastRow != false && hasNextRow == false)
                {
                    TPApp.InstanceManager.Instantiate(border3, tilePos, Quaternion.identity, Instance.transform); //border3
                }
            }
           
            // Above-left corner: border11 when both are playable, border6 for above only, border7
            // for left only and border4 for the diagonal alone.
            if ((hasLastCol != false && hasNextRow != false && hasLastColLastRow != false) || (hasLastCol != false && hasNextRow != false))
            {
                TPApp.InstanceManager.Instantiate(border11, tilePos, Quaternion.identity, Instance.transform); //border11
            }
            else if ((hasLastCol == false && hasLastColLastRow != false && hasNextRow != false) || (hasLastCol == false && hasLastColLastRow == false && hasNextRow != false))
            {
                TPApp.InstanceManager.Instantiate(border6, tilePos, Quaternion.identity, Instance.transform); //border6
            }
            else if ((hasLastCol != false && hasLastColLastRow != false && hasNextRow == false) || (hasLastCol != false && hasLastColLastRow == false && hasNextRow == false))
            {
                TPApp.InstanceManager.Instantiate(border7, tilePos, Quaternion.identity, Instance.transform); //border7
            }
            else if (hasLastCol == false)
            {
                if(hasLastColLastRow != false && hasNextRow == false)
                {
                    TPApp.InstanceManager.Instantiate(border4, tilePos, Quaternion.identity, Instance.transform); // border4
                }
            } 
        }

        /// <summary>
        /// Builds every visual object for the loaded stage. Rows and columns run from -1 up to the
        /// size inclusive, so the outer ring gets border art. Playable cells get a floor tile and
        /// border cells get border art, and every in-grid cell gets a VisualTile filled layer by
        /// layer. Pools are prewarmed and treasures spawned afterwards; the fields set in Init
        /// (_pieceConfig, stageConfig, _treasures) must already exist.
        /// </summary>
        public void PopulateBoard()
        {
            var logicalBoard = LogicalBoard.Instance.tiles;
            visualBoardGrid = new VisualTile[BasePieceBoard.X_SIZE, BasePieceBoard.Y_SIZE];
            // Counts, for each piece id on the board, how many placed pieces have a
            // replaceOnDestroy successor. PrewarmPieces uses these counts as pool sizes.
            Dictionary<int, int> piecesToReplace = new Dictionary<int, int>();
            for (int y = -1; y < BasePieceBoard.Y_SIZE + 1; y++)
            {
                for(int x = -1; x < BasePieceBoard.X_SIZE + 1; x++)
                {
                    // Ring cells outside the grid get only border art and no VisualTile.
                    if (x == -1 || x == BasePieceBoard.X_SIZE || y == -1 || y == BasePieceBoard.Y_SIZE)
                    {
                        PrintBorder(logicalBoard, x, y);
                    }
                    else
                    {
                        if (logicalBoard[x, y].layers[1] != (int)StageTileType.borderTile)
                        {
                            var currentTile = logicalBoard[x, y];
                            InstantiateBoardTile(currentTile);
                        }
                        else
                        {
                            PrintBorder(logicalBoard, x, y);
                        }
                        // Border cells also receive a VisualTile, so no in-grid cell of
                        // visualBoardGrid is null.
                        visualBoardGrid[x, y] = new VisualTile();
                        // Each cell has four layers. Empty (-1) slots are skipped on every layer
                        // except normalPieces, where an empty slot still gets an object through
                        // InstantiatePiece.
                        for (int layer = 0; layer < 4; layer++)
                        {
                            int currentLayer = logicalBoard[x, y].layers[layer];
                            if(currentLayer == -1 && layer != (int)PieceLayers.normalPieces)
                            {
                                continue;
                            }
                            if (currentLayer != -1)
                            {
                                var pieceConfigEntry = _pieceConfig.knownPieces[currentLayer];
                                // For example, three tiles holding id 5 with replaceOnDestroy set
                                // leave piecesToReplace[5] = 3.
                                if(pieceConfigEntry.replaceOnDestroy != -1)
                                {
                                    if(!piecesToReplace.ContainsKey(currentLayer))
                                    {
                                        piecesToReplace.Add(currentLayer, 1);
                                    }
                                    else
                                    {
                                        piecesToReplace[currentLayer]++;
                                    }
                                }
                            }
                            if(currentLayer != 1)
                                InstantiatePiece(x, y, currentLayer, layer);
                        }
                    }
                    
                }
            }

            PrewarmPieces(ref piecesToReplace);
            InstantiateTreasures();
        }

        /// <summary>
        /// Places a placeholder with id -1 on every cell whose logical normal-layer id is -1.
        /// InstantiatePiece first removes any placeholder already in that slot, so repeated calls
        /// do not stack placeholders.
        /// </summary>
        public void FillEmptyTiles()
        {
            for (int x = 0; x < BasePieceBoard.X_SIZE; x++)
            {
                for (int y = 0; y < BasePieceBoard.Y_SIZE; y++)
                {
                    if (LogicalBoard.Instance.GetPieceIdAtPosition(x, y, (int)PieceLayers.normalPieces) == -1)
                    {
                        InstantiatePiece(x, y, -1);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the object for one cell and layer, registers it in visualBoardGrid and returns
        /// its component. Only an existing placeholder (id -1) in the slot is removed first; a
        /// caller placing over a real piece must remove it beforehand, or the old reference is
        /// simply overwritten. Ids absent from the piece config use emptyPrefab and count as not
        /// swappable.
        /// </summary>
        public VisualPieceBehaviour InstantiatePiece(int x, int y, int pieceId, int layer = (int)PieceLayers.normalPieces)
        {
            VisualPieceBehaviour pieceOnPosition = visualBoardGrid[x, y].layers[layer];
            if (pieceOnPosition != null && pieceOnPosition.id == -1)
            {
                RemoveVisualPiece(pieceOnPosition);
            }
            bool swappable = false;
            GameObject piecePrefab = emptyPrefab;
            if (_pieceConfig.knownPieces.ContainsKey(pieceId))
            {
                var pieceConfig = _pieceConfig.knownPieces[pieceId];
                swappable = pieceConfig.swappable;
                piecePrefab = pieceConfig.prefab;
            }

            var pos = GetPiecePosition(x, y, layer);

            // The object is spawned without a parent and reparented under _board afterwards. Its
            // position is assigned again after reparenting, so it ends at the world position from
            // GetPiecePosition.
            var obj = TPApp.InstanceManager.Instantiate(piecePrefab, pos, Quaternion.identity, null);
            var pieceComponent = obj.GetComponent<VisualPieceBehaviour>();
            // Prefabs that lack the component get one added, so every spawned piece can raise tap
            // events.
            if (pieceComponent == null)
                pieceComponent = obj.AddComponent<VisualPieceBehaviour>();
            pieceComponent.Init(x, y, pieceId, layer);
            // Only swappable pieces react to flicks. Every piece reports taps, and
            // PieceTappedHandler decides which taps count.
            if (swappable)
                pieceComponent.OnPieceMoved += PieceMovedHandler;
            pieceComponent.OnPieceTapped += PieceTappedHandler;
            obj.transform.SetParent(_board.transform);

            visualBoardGrid[x, y].layers[layer] = pieceComponent;

            obj.transform.position = pos;

            return pieceComponent;
        }

        /// <summary>
        /// Spawns one object per stageConfig.collectTreasures entry at its center cell on the fx
        /// layer. The entry's horizontal flip applies only when the prefab root has a
        /// SpriteRenderer, and its rotation is applied about z in degrees. Objects are appended to
        /// _treasures, so that list must exist before this runs.
        /// </summary>
        public void InstantiateTreasures()
        {
            foreach(var treasure in stageConfig.collectTreasures)
            {
                var position = GetPiecePosition(treasure.center.x, treasure.center.y, (int)PieceLayers.fx);

                var config = _treasureConfig.knownTreasures[treasure.treasureConfigId];

                var obj = TPApp.InstanceManager.Instantiate(config.prefab, position, Quaternion.identity, null);
                var spriteRenderer = obj.GetComponent<SpriteRenderer>();

                if (spriteRenderer != null)
                {
                    spriteRenderer.flipX = treasure.flip;
                }
                obj.transform.Rotate(0f, 0f, treasure.rotation);
                _treasures.Add(obj);
            }
        }

        /// <summary>
        /// The index follows the order of stageConfig.collectTreasures and must be below the number
        /// of spawned treasures.
        /// </summary>
        public GameObject GetTreasure(int discoveredTreasure)
        {
            return _treasures[discoveredTreasure];
        }

        /// <summary>
        /// Looks up the piece at a cell and layer and removes it. An empty slot comes back null and
        /// is ignored by the overload below.
        /// </summary>
        public void RemoveVisualPiece(int x, int y, int layer = (int)PieceLayers.normalPieces, bool shouldDestroy = true)
        {
            var piece = GetVisualPiece(x, y, layer);

            RemoveVisualPiece(piece, shouldDestroy);
        }

        /// <summary>
        /// Detaches a piece from the board. For swappable pieces with a configured id, the board's
        /// handlers are removed; running tweens on the renderer are then completed, and the object
        /// is destroyed through InstanceManager when shouldDestroy is true. The grid slot is
        /// cleared in every case, so with shouldDestroy false the object stays in the scene but is
        /// no longer tracked.
        /// </summary>
        public void RemoveVisualPiece(VisualPieceBehaviour pieceToDestroy, bool shouldDestroy = true)
        {
            if (pieceToDestroy == null)
                return;

            // Coordinates come from the piece itself, so they must match the slot it occupies;
            // otherwise a different slot is cleared.
            int x = pieceToDestroy.x;
            int y = pieceToDestroy.y;
            int layer = pieceToDestroy.layer;
            if (pieceToDestroy.id != -1)
            {
                var pieceConfigEntry = _pieceConfig.knownPieces[pieceToDestroy.id];
                if (pieceConfigEntry.swappable)
                {
                    pieceToDestroy.OnPieceMoved -= PieceMovedHandler;
                    pieceToDestroy.OnPieceTapped -= PieceTappedHandler;
                }
            }

            //NECESSARY BECAUSE OF DORTWEEN
            if (pieceToDestroy.pieceRenderer != null)
                DG.Tweening.DOTween.Kill(pieceToDestroy.pieceRenderer.transform, complete: true);
            
            if(shouldDestroy)
                TPApp.InstanceManager.Destroy(pieceToDestroy.gameObject);
            visualBoardGrid[x, y].layers[layer] = null;
        }

        /// <summary>
        /// Removes and destroys each listed piece at its recorded position and layer.
        /// </summary>
        public void DestroyMultiplePieces(List<DestroyedPiece> toDestroy)
        {
            for (int i = 0; i < toDestroy.Count; i++)
            {
                RemoveVisualPiece(toDestroy[i].piece.x, toDestroy[i].piece.y, toDestroy[i].layer, shouldDestroy: true);
            }
        }

        /// <summary>
        /// There is no bounds check here: x and y must be inside the grid, and layer must be within
        /// the cell's layer array.
        /// </summary>
        public VisualPieceBehaviour GetVisualPiece(int x, int y, int layer = (int)PieceLayers.normalPieces)
        {
            return visualBoardGrid[x, y].layers[layer];
        }

        /// <summary>
        /// Mirrors a swap on the normal layer. It hides the selection highlight, exchanges the two
        /// grid entries and rewrites each component's x and y to its new cell. Either side may be
        /// empty (null), in which case only the other entry moves. Real pieces keep their current
        /// world position; only placeholders with id -1 have their transform set here.
        /// </summary>
        public void SwapPieces(Piece p1, Piece p2)
        {
            HideSelected();

            var visualBehaviourP1 = GetVisualPiece(p1.x, p1.y);
            var visualBehaviourP2 = GetVisualPiece(p2.x, p2.y);

            if (visualBehaviourP1 != null)
            {
                visualBehaviourP1.x = p2.x;
                visualBehaviourP1.y = p2.y;
            }
            if (visualBehaviourP2 != null)
            {
                visualBehaviourP2.x = p1.x;
                visualBehaviourP2.y = p1.y;
            }
            var temp = visualBehaviourP1;
            visualBoardGrid[p1.x, p1.y].layers[(int)PieceLayers.normalPieces] = visualBehaviourP2;
            visualBoardGrid[p2.x, p2.y].layers[(int)PieceLayers.normalPieces] = temp;

            if (visualBehaviourP1 != null && visualBehaviourP1.id == -1)
            {
                visualBehaviourP1.transform.position = GetPiecePosition(p1);
            }

            if (visualBehaviourP2 != null && visualBehaviourP2.id == -1)
            {
                visualBehaviourP2.transform.position = GetPiecePosition(p2);
            }
        }

        /// <summary>
        /// Wraps grid positions in Piece values with id -2, since only x and y are read.
        /// </summary>
        public void SwapPieces(GridPosition p1, GridPosition p2)
        {
            SwapPieces(new Piece(p1.x, p1.y, -2), new Piece(p2.x, p2.y, -2));
        }

        /// <summary>
        /// Turns an existing piece into another kind in place. The same object keeps its components
        /// and handlers but takes the new id and the sprite of the new prefab's SpriteRenderer,
        /// found with GetComponentInChildren and falling back to GetComponent. A creation sound is
        /// chosen by the new kind's destroy method. Returns false and changes nothing when the slot
        /// is empty.
        /// </summary>
        public bool ReplaceVisualPiece(int x, int y, int newPieceId, int layer = (int)PieceLayers.normalPieces)
        {
            var pieceToRemove = GetVisualPiece(x, y, layer);
            if (pieceToRemove == null)
            {
                Debug.LogWarning("DestroyState: can't replace a null piece!");
                return false;
            }
            var prefab = _pieceConfig.knownPieces[newPieceId].prefab.GetComponentInChildren<SpriteRenderer>();
            if(prefab == null)
            {
                prefab = _pieceConfig.knownPieces[newPieceId].prefab.GetComponent<SpriteRenderer>();
            }
            pieceToRemove.id = newPieceId;
            pieceToRemove.pieceRenderer.sprite = prefab.sprite;
            var pieceDestroyMethod = _pieceConfig.knownPieces[newPieceId].destroyMethod;

            // Line and Collumn share the striped sound, and other destroy methods play no sound.
            switch (pieceDestroyMethod)
            {
                case DestroyMethod.Area:
                    TPApp.Audio.PlaySound("sfx_ingame_special_pieces_explosive_jam_create", true, -1);
                    break;
                case DestroyMethod.Line:
                case DestroyMethod.Collumn:
                    TPApp.Audio.PlaySound("sfx_ingame_special_pieces_stripped_fruit_create", true, -1);
                    break;
                case DestroyMethod.Rainbow:
                    TPApp.Audio.PlaySound("sfx_ingame_special_pieces_rainbow_create", true, -1);
                    break;
                default:
                    break;
            }
            
            return true;
        }

        public Vector3 GetPiecePosition(Piece p)
        {
            return GetPiecePosition(p.x, p.y);
        }

        public Vector3 GetPiecePosition(GridPosition pos, int layer = (int)PieceLayers.normalPieces)
        {
            return GetPiecePosition(pos.x, pos.y, layer);
        }

        /// <summary>
        /// Maps a grid cell to world space centred on this transform: x grows to the right, y grows
        /// downward, and the layer becomes z. For example, with an 8 by 8 grid and cells of size 1,
        /// center_x = -4 and center_y = 4, so cell (0, 0) lands at (-3.5, 3.5) and (7, 7) at (3.5,
        /// -3.5), each offset by transform.position. Float inputs allow positions between cells.
        /// </summary>
        public Vector3 GetPiecePosition(float x, float y, int layer = (int)PieceLayers.normalPieces)
        {
            Vector3 pos = Vector3.zero;
            float center_x = -BasePieceBoard.X_SIZE / 2f * cellWidth;
            float center_y = BasePieceBoard.Y_SIZE / 2f * cellHeight;

            pos.x = center_x + x * cellWidth + cellWidth / 2 + transform.position.x;
            pos.y = center_y - y * cellHeight - cellHeight / 2 + transform.position.y;
            pos.z = layer;
            return pos;
        }

        /// <summary>
        /// Clears the two-tap selection and hides the highlight. It is called when a selection
        /// completes, is cancelled, gives way to a booster or is overridden by a flick.
        /// </summary>
        public void ResetTappedPiece()
        {
            _pieceTapped1 = _pieceTapped2 = null;
            HideSelected();
        }

        /// <summary>
        /// Spawns the floor tile for a playable cell under this board and adds the drink overlay
        /// for vanish tiles. A teleport overlay is added when the cell is an entry or exit in
        /// stageConfig.teleportEntries; a cell listed as both gets only the entry overlay.
        /// </summary>
        private void InstantiateBoardTile(Tile tile)
        {
            var pos = GetPiecePosition(tile.x, tile.y);
            var tileInstance = TPApp.InstanceManager.Instantiate(gridTile1, pos, Quaternion.identity, Instance.transform);
            
            if(tile.isVanishTile)
            {
                var drinkTileInstance = TPApp.InstanceManager.Instantiate(drinkTile, pos + drinkTileOffset, Quaternion.identity, Instance.transform);

            }

            if(stageConfig.teleportEntries != null)
            {
                if (stageConfig.teleportEntries.Any(stageTile => stageTile.teleportIn.x == tile.x && stageTile.teleportIn.y == tile.y))
                {
                    var teleportInInstance = TPApp.InstanceManager.Instantiate(teleportInTile, pos + drinkTileOffset, Quaternion.identity, Instance.transform);

                }
                else if (stageConfig.teleportEntries.Any(stageTile => stageTile.teleportOut.x == tile.x && stageTile.teleportOut.y == tile.y))
                {
                    var teleportOutInstance = TPApp.InstanceManager.Instantiate(teleportOutTile, pos + drinkTileOffset, Quaternion.identity, Instance.transform);
                }
            }
        }

        /// <summary>
        /// Pre-fills InstanceManager pools for pieces that will replace destroyed ones, following
        /// replaceOnDestroy chains. Each key prewarms its replacement prefab with the key's count,
        /// plus the replacement's destroy FX unless that FX opts out. If the replacement has its
        /// own successor and is not yet a key, it is appended to both the dictionary and the list
        /// with the same count, so the loop continues down the chain. Example: four of A, with A→B
        /// and B→C, pools B four times, adds B with 4, then pools C four times.
        /// </summary>
        private void PrewarmPieces(ref Dictionary<int, int> piecesToReplace)
        {

            // The keys are copied into a list so entries can be appended while looping by index;
            // adding to the dictionary while enumerating it would throw.
            var pieces = new List<int>(piecesToReplace.Keys);
            for (int i = 0; i < pieces.Count; i++)
            {
                var pieceKey = pieces[i];
                var currentPieceConfig = _pieceConfig.knownPieces[pieceKey];

                var replacementPieceConfig = _pieceConfig.knownPieces[currentPieceConfig.replaceOnDestroy];
                
                int amount = piecesToReplace[pieceKey];
                Utils.DebugLog(replacementPieceConfig.prefab);
                TPApp.InstanceManager.PrewarmPool(replacementPieceConfig.prefab, amount);

                var pieceFx = replacementPieceConfig.prefab.GetComponent<PieceFX>();
                if(pieceFx != null && !pieceFx.ignoreInstantiateFX)
                {
                    TPApp.InstanceManager.PrewarmPool(pieceFx.fxOnDestroy.gameObject, amount);
                }

                int nextPieceAfterThisId = replacementPieceConfig.replaceOnDestroy; 
                // An id that is already a key keeps its own board count and is not increased by
                // the chain.
                if(nextPieceAfterThisId != -1 && !piecesToReplace.ContainsKey(currentPieceConfig.replaceOnDestroy))
                {
                    piecesToReplace.Add(currentPieceConfig.replaceOnDestroy, amount);
                    pieces.Add(currentPieceConfig.replaceOnDestroy);
                }
            }
        }


        /// <summary>
        /// Plays the selection sound and moves the highlight over the given piece's cell.
        /// </summary>
        private void ShowSelected(Piece p)
        {
            TPApp.Audio.PlaySound("sfx_ingame_select_piece", true, -1);

            selectedPieceAsset.SetActive(true);
            selectedPieceAsset.transform.position = GetPiecePosition(p);

        }

        private void HideSelected()
        {
            selectedPieceAsset.SetActive(false);
        }

        /// <summary>
        /// Handles a tap on any piece. Taps on pieces the logical board refuses to select are
        /// ignored, and with an in-game booster selected the tap fires that booster on the cell and
        /// clears the selection. Otherwise a first tap on a swappable piece selects it. A second
        /// tap then deselects if it hits the same piece, requests a swap if it hits an orthogonal
        /// neighbour, and otherwise moves the selection to the tapped piece.
        /// </summary>
        private void PieceTappedHandler(object piece, EventArgs args)
        {
            var visualPiece = piece as VisualPieceBehaviour;
            // Each tap resets the hint animation first, even when the tap is then ignored.
            BoardAnimationController.instance.TriggerIdleFromHint();
            
            if (_logicalBoard.CanSelectPiece(visualPiece.GetPieceStructure()) == false)
            {
                return;
            }

            BoosterInfo.InGameBoosters boosterSelected = BoosterController.Instance.GetSelectedInGameBooster();

            if (boosterSelected != BoosterInfo.InGameBoosters.NONE)
            {
                var tappedPosition = new GridPosition(visualPiece.x, visualPiece.y);
                BoosterController.Instance.ActivateInGameBooster(boosterSelected, tappedPosition);

                ResetTappedPiece();
                return;
            }

            // Neither an empty placeholder (id -1) nor a piece whose config is not swappable can
            // start a selection.
            if (_pieceTapped1 == null && visualPiece.id != -1)
            {
                var pieceConfigEntry = _pieceConfig.knownPieces[visualPiece.id];
                if(!pieceConfigEntry.swappable)
                {
                    return;
                }
                _pieceTapped1 = visualPiece.GetPieceStructure();
                ShowSelected(_pieceTapped1);
            }
            else if (_pieceTapped1 != null)
            {
                _pieceTapped2 = visualPiece.GetPieceStructure();
                int xDiff = Math.Abs(_pieceTapped1.x - _pieceTapped2.x);
                int yDiff = Math.Abs(_pieceTapped1.y - _pieceTapped2.y);
                if (_pieceTapped2.Equals(_pieceTapped1))
                {
                    ResetTappedPiece();
                }
                else if (xDiff <= 1 && yDiff <= 1 && ((xDiff == 0) ^ (yDiff == 0)))
                {
                    // The test accepts exactly one axis differing by one. For example, (2, 3) and
                    // (3, 3) give xDiff 1 and yDiff 0 and swap, while (2, 3) and (3, 4) give 1 and
                    // 1 and fall through to reselection.
                    Match3Controller.instance.BoardChangedByPlayer(_pieceTapped1, _pieceTapped2);

                    ResetTappedPiece();
                }
                else if (_pieceTapped1 != _pieceTapped2)
                {
                    _pieceTapped1 = _pieceTapped2;
                    ShowSelected(_pieceTapped2);
                }
            }
        }

        /// <summary>
        /// Handles a flick on a swappable piece. Any tap selection is dropped, and a swap is
        /// requested with the neighbouring cell in the flick direction. A flick off the edge of the
        /// grid has no neighbour and is ignored.
        /// </summary>
        private void PieceMovedHandler(object piece, OnPieceMovedEventArgs args)
        {
            var visualPiece = piece as VisualPieceBehaviour;

            ResetTappedPiece();
            Piece mov = visualPiece.GetPieceStructure();
            Piece dest = visualPiece.GetAdjacentPieceStructure(args.direction);
            if (dest ==  null)
            {
                return;
            }
            Match3Controller.instance.BoardChangedByPlayer(mov, dest);
        }

        /// <summary>
        /// Publishes this instance for static access; the tile and border spawning in PopulateBoard
        /// relies on it.
        /// </summary>
        void Awake()
        {
            Instance = this;
      
        }

        /// <summary>
        /// Must run after Match3Controller and LogicalBoard are ready. It caches their configs and
        /// the stage, creates the treasure list, and only then builds the board, because
        /// PopulateBoard reads all of them.
        /// </summary>
        public void Init()
        {
            _board = this.gameObject;
            _pieceConfig = Match3Controller.instance.pieceConfig;
            _treasureConfig = Match3Controller.instance.treasureConfig;
            _treasures = new List<GameObject>();
            _logicalBoard = LogicalBoard.Instance;
            stageConfig = _logicalBoard.GetLoadedStageConfig();
            PopulateBoard();
        }
    }
}
