/*
 * Represents one cell of the stage editor board. It keeps the pieces painted on each layer in
 * objects, indexed by layer number, and the special markers as flags, each paired with an overlay
 * object that it shows or hides. Paint reads the active mode from TileEditorManager and either
 * edits this tile itself or passes the tile to the manager, which holds cross-tile state such as
 * teleport pairs and the treasure list. The tile does not store its coordinates; it derives them
 * each time from its index in the Grid's tile list.
 */
using UnityEngine;
using FendaDex;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;

namespace Match3.StageEditor
{
    /// <summary>
    /// Holds one layer's content: the piece config and the object instantiated from its prefab.
    /// EraseTileByLayer and ClearLayer null the whole entry instead of leaving an empty one behind.
    /// </summary>
    [System.Serializable]
    public class LayerObject
    {
        /// <summary>
        /// Piece config for the object on the given layer on grid.
        /// </summary>
        public PieceConfigEntry pieceConfig;
        /// <summary>
        /// Sprite for object occupying the given layer on grid.
        /// </summary>
        public GameObject gfx;
    }


    /// <summary>
    /// The objects list must already have one slot per layer, because SetTile and ClearLayer index
    /// it by layer number and never add slots.
    /// </summary>
    public class GridTile : MonoBehaviour
    {
        #region Serialized Variables
        public CanvasGroup canvasGroup;

        public List<LayerObject> objects;

        public bool isSpawner;
        /// <summary>
        /// TurnNoDrinkSpawn(true) also sets isSpawner, and every TurnSpawn call, whether on or off,
        /// resets this flag.
        /// </summary>
        public bool isNoDrinkSpawner;
        public bool isVanish;

        public bool isBubbleSpawner;
        public bool isBubbleVanish;

        public bool isEmpty;
        /// <summary>
        /// Both spotlight values are int masks. Only bit 0 shows an overlay, so a value of 2 is
        /// kept but leaves the overlay hidden.
        /// </summary>
        public int isSpotlightVisual;
        public int isSpotlightInput;

        /// <summary>
        /// Set when a piece brush paints this tile, which makes Grid.ShuffleGrid skip it. ClearTile
        /// clears it, and so does EraseTileByLayer once no layer holds a graphic.
        /// </summary>
        public bool manuallyPlaced;

        public GameObject spawnTile;
        public GameObject NoDrinkSpawnTile;
        public GameObject vanishTile;
        public GameObject bubbleSpawnTile;
        public GameObject bubbleVanishTile;
        public GameObject emptyTile;
        public TeleportTile teleportTile;
        public GameObject spotlightVisualTile;
        public GameObject spotlightInputTile;
        public GameObject treasureTile;
        #endregion

        #region Public Variables
        public bool active = true;
        #endregion

        #region Properties
        /// <summary>
        /// Found by a linear search on every call. For example, index 20 with 11 columns gives x 9,
        /// y 1. A tile that is not in the list gets index -1, which gives x -1, y 0.
        /// </summary>
        public Vector2 position
        {
            get
            {
                Vector2 pos = new Vector2();
                int i = TileEditorManager.instance.grid.tiles.IndexOf(this);
                pos.y = i / Grid.MAX_COLUMNS;
                pos.x = i % Grid.MAX_COLUMNS;
                return pos;
            }
        }

        public GridPosition gridPosition
        {
            get
            {
                var position = this.position;
                return new GridPosition((int)position.x, (int)position.y);
            }
        }

        public Color TileColor
        {
            get
            {
                return tileImage.color;
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// True while another layer has focus and this tile's other layers are dimmed. While it is
        /// true, EraseTileByLayer removes no layer.
        /// </summary>
        bool _isAlpha = false;
        private Image tileImage;
        #endregion

        #region Class Methods
        void Awake()
        {
            tileImage = this.GetComponent<Image>();
            this.canvasGroup = this.GetComponent<CanvasGroup>();
        }

        public void Paint()
        {
            // Attachs a layer to this tile
            if (TileEditorManager.instance.isPainting)
            {
                // The checks run in a fixed priority: a selected treasure first, then spawn,
                // no-drink spawn, vanish and empty modes, then a piece brush, then bubble,
                // teleport and spotlight modes. With no mode active, one layer is erased.
                if (TileEditorManager.instance.currentTreasure != null)
                {
                    var currentTreasure = TileEditorManager.instance.currentTreasure;
                    InsertTreasure(currentTreasure.treasureConfig, currentTreasure.GetDimension(), currentTreasure.isFlipped(), currentTreasure.GetRotation());
                }
                else if (TileEditorManager.instance.isSettingSpawn)
                {
                    TileEditorManager.instance.SetTileSpawner(this);
                }
                else if (TileEditorManager.instance.isSettingNoDrinkSpawn)
                {
                    TileEditorManager.instance.SetTileNoDrinkSpawner(this);
                }
                else if (TileEditorManager.instance.isSettingVanish)
                {
                    TileEditorManager.instance.SetTileVanish(this);
                }
                else if (TileEditorManager.instance.isSettingEmpty)
                {
                    TileEditorManager.instance.SetTileForceEmpty(this);
                }
                else if (TileEditorManager.instance.currentTileBrush != null)
                {
                    // Marking the tile keeps Grid.ShuffleGrid from overwriting a piece the user
                    // placed by hand.
                    manuallyPlaced = true;
                    SetTile(TileEditorManager.instance.currentTileBrush);
                }
                else if(TileEditorManager.instance.isSettingBubbleSpawn)
                {
                    TileEditorManager.instance.SetTileBubbleSpawner(this);
                }
                else if (TileEditorManager.instance.isSettingBubbleVanish)
                {
                    TileEditorManager.instance.SetTileBubbleVanish(this);
                }
                else if (TileEditorManager.instance.isSettingTeleport)
                {
                    TileEditorManager.instance.SetTileTeleport(this);
                }
                else if(TileEditorManager.instance.isSpotlightVisual)
                {
                    TileEditorManager.instance.SetTileSpotlightVisual(this);
                }
                else if(TileEditorManager.instance.isSpotlightInput)
                {
                    TileEditorManager.instance.SetTileSpotlightInput(this);
                }
                else
                {
                    // Clears ALL layers

                    EraseTileByLayer();
                }
            }
            else if (TileEditorManager.instance.isSettingTeleport)
            {
                // When not painting, teleport mode does not edit the tile; it only focuses the
                // teleport on this tile.
                TileEditorManager.instance.FocusTeleport(this);
            }

        }

        public void EraseTileByLayer()
        {
            // Erases the top-most layer starting from UI
            bool erased = false;
            // Walks objects from index 0 upward and destroys the first layer whose graphic exists
            // and is active, so each call removes at most one layer. Hidden layers are skipped,
            // and nothing is removed while _isAlpha is set.
            for (int i = 0; i < this.objects.Count; i++)
            {
                if (this.objects[i] != null && this.objects[i].gfx != null && this.objects[i].gfx.activeSelf && !_isAlpha)
                {
                    Destroy(this.objects[i].gfx);
                    this.objects[i].gfx = null;
                    this.objects[i].pieceConfig = null;
                    this.objects[i] = null;

                    erased = true;
                    break;
                }
            }

            // The treasure is removed only by a call that found no visible layer to erase.
            if (!erased && treasureTile != null)
                RemoveTreasureFromStage();

            // Hidden graphics still count here. Only when no layer holds any graphic does the tile
            // become open to shuffling again.
            if (objects.Count(piece => piece != null && piece.gfx != null) == 0)
                manuallyPlaced = false;
        }

        /// <summary>
        /// Inserts a tile on the stage editor for last treasure
        /// </summary>
        /// <param name="treasureType"> treasure to be inserted in </param>
        /// <param name="dimension"> dimension of goal, to be used by its controller </param>
        public void InsertTreasure(TreasureConfig treasureType, GridPositionF dimension, bool flip, int rotation)
        {
            // Ignored when no treasure is selected. The first click starts placement at this tile,
            // and later clicks during that placement only move it here.
            if (TileEditorManager.instance.currentTreasure == null)
                return;

            //if trying to add another goal while selecting a position
            if (TileEditorManager.instance.treasurePlacing != null)
            {
                TileEditorManager.instance.UpdateTreasurePosition(this);
            }
            else
            {
                TileEditorManager.instance.StartPlacingTreasure(this, treasureType, dimension, flip, rotation);
            }
        }

        /// <summary>
        /// Adds a Treasure to stage config in the treasure list
        /// </summary>
        public void AddTreasureInStage()
        {
            var currentTreasure = TileEditorManager.instance.currentTreasure;

            if (currentTreasure == null)
                return;

            // This tile is not passed on; AddTreasureToStage is called with no arguments.
            TileEditorManager.instance.AddTreasureToStage();
        }

        /// <summary>
        /// Removes the treasure graphic from this tile
        /// </summary>
        public void RemoveTreasureFromTile()
        {
            if (treasureTile != null)
            {
                Destroy(treasureTile);
                treasureTile = null;
            }
        }

        /// <summary>
        /// Remove a Treasure from stage config in the treasure list
        /// </summary>
        public void RemoveTreasureFromStage()
        {
            RemoveTreasureFromTile();
            // The manager looks up the treasure by this tile's derived coordinates, converted to a
            // GridPositionF.
            TileEditorManager.instance.RemoveTreasureAt(new GridPositionF(position.x, position.y));
        }

        public void SetTile(PieceConfigEntry tile)
        {
            // An existing layer entry is reused, but its old graphic is destroyed first so a
            // repainted layer never holds two objects.
            if (objects[tile.layer] != null)
            {
                Destroy(objects[tile.layer].gfx);
            }
            else
            {
                objects[tile.layer] = new LayerObject();
            }

            objects[tile.layer].pieceConfig = tile;
            objects[tile.layer].gfx = Instantiate(tile.prefab, Vector3.zero, Quaternion.identity, transform);
            // Each layer gets its own depth, z equal to the layer minus 10. For example, layer 0
            // sits at z -10 and layer 3 at z -7. The scale of 50 is applied to every prefab.
            objects[tile.layer].gfx.transform.localPosition = new Vector3(0, 0, tile.layer - 10);
            objects[tile.layer].gfx.transform.localScale = new Vector3(50, 50, 1);
            // A new graphic follows the current layer visibility setting, and that setting also
            // decides whether EraseTileByLayer can remove it.
            objects[tile.layer].gfx.SetActive(TileEditorManager.instance.isLayerVisible(tile.layer));

            // Putting a piece on the main layer removes the empty marker from the tile.
            if (tile.layer == PieceConfigs.LAYER_MAIN)
                TurnEmpty(false);
        }

        public void ClearLayer(int layer)
        {
            // Does nothing for an empty slot. It does not touch manuallyPlaced, so
            // Grid.ShuffleGrid can use it on tiles not painted by hand.
            if (objects[layer] != null)
            {
                Destroy(objects[layer].gfx);
                objects[layer].pieceConfig = null;
                objects[layer] = null;
            }
        }

        public void ClearTile()
        {
            // Clears all layers
            for (int i = 0; i < objects.Count; i++)
            {
                ClearLayer(i);
            }

            // Clears all special toggles
            TurnSpawn(false);
            TurnNoDrinkSpawn(false);
            TurnVanish(false);
            TurnEmpty(false);
            TurnBubbleSpawn(false);
            TurnBubbleVanish(false);
            TurnSpotlightVisual(0);
            TurnSpotlightInput(0);
            // Runs even when this tile shows no treasure graphic, so the manager is always asked
            // to drop any treasure at this position. RemoveTeleport likewise notifies the manager.
            RemoveTreasureFromStage();
            RemoveTeleport();

            // Avoid ClearTile to be overwritten from shuffle
            manuallyPlaced = false;
        }

        public void SetLayerFocus(int layer)
        {
            // Layer -1 restores full opacity on every layer. Any other value dims every layer
            // except that one to 30% alpha.
            if (layer == -1)
                _isAlpha = false;
            for (int i = 0; i < objects.Count; i++)
            {
                //Skip the focused layer
                if (i == layer)
                    continue;

                var obj = objects[i];

                // Check if we have a valid instantiated object
                if (obj == null)
                    continue;

                if (obj.gfx == null)
                    continue;

                float alpha = layer == -1 ? 1f : 0.3f;

                SpriteRenderer spriteRenderer = obj.gfx.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    Color color = spriteRenderer.color;
                    color.a = alpha;
                    spriteRenderer.color = color;
                }

                // GetComponentsInChildren also returns the root's own renderer, so the root gets
                // the same alpha a second time.
                if (obj.gfx.transform.childCount > 0)
                {
                    foreach (SpriteRenderer childRenderer in obj.gfx.GetComponentsInChildren<SpriteRenderer>())
                    {
                        Color childColor = childRenderer.color;
                        childColor.a = alpha;
                        childRenderer.color = childColor;
                    }
                }

                // _isAlpha changes only when at least one other layer holds a graphic. For layer
                // -1 it is also cleared before the loop, which covers tiles with nothing to
                // restore.
                _isAlpha = (layer != -1);
            }
        }

        public void TurnSpawn(bool status = true)
        {
            this.isSpawner = status;
            this.isNoDrinkSpawner = false;
            this.spawnTile.SetActive(status);
        }

        public void TurnNoDrinkSpawn(bool status = true)
        {
            // Turning the no-drink spawner on also makes the tile a spawner. Turning it off leaves
            // isSpawner as it was.
            if (status)
                isSpawner = true;

            this.isNoDrinkSpawner = status;
            this.NoDrinkSpawnTile.SetActive(status);
        }

        public void TurnVanish(bool status = true)
        {
            this.isVanish = status;
            this.vanishTile.SetActive(status);
        }

        public void TurnBubbleSpawn(bool status = true)
        {
            this.isBubbleSpawner = status;
            this.bubbleSpawnTile.SetActive(status);
        }

        public void TurnBubbleVanish(bool status = true)
        {
            this.isBubbleVanish = status;
            this.bubbleVanishTile.SetActive(status);
        }
        
        public void TurnSpotlightVisual(int status)
        {
            //Mask
            isSpotlightVisual = status;
            // Only bit 0 controls the overlay: values 1 or 3 show it, and 0 or 2 hide it. The full
            // value is kept either way.
            spotlightVisualTile.SetActive((isSpotlightVisual & 1) == 1);
        }

        public void TurnSpotlightInput(int status)
        {
            //Mask
            isSpotlightInput = status;
            // Uses the same bit-0 rule as TurnSpotlightVisual.
            spotlightInputTile.SetActive((isSpotlightInput & 1) == 1);
        }

        public void TurnTeleportIn(Color color, bool status = true)
        {
            if (status)
            {
                teleportTile.EnableTeleport(TeleportTile.TeleportType.In);
                // The tile background takes the color passed in. The off path ignores that color
                // and resets the background to white.
                this.tileImage.color = color;
            }
            else
            {
                RemoveTeleportLayout();
            }
        }

        public void TurnTeleportOut(Color color, bool status = true)
        {
            if (status)
            {
                teleportTile.EnableTeleport(TeleportTile.TeleportType.Out);
                this.tileImage.color = color;
            }
            else
            {
                RemoveTeleportLayout();
            }
        }

        public void RemoveTeleportLayout()
        {
            teleportTile.DisableTeleport();
            this.tileImage.color = Color.white;
        }

        public void RemoveTeleport()
        {
            // Unlike RemoveTeleportLayout, this also tells the manager to drop the teleport for
            // this tile before the visuals are reset.
            TileEditorManager.instance.RemoveTeleportTile(this);
            RemoveTeleportLayout();
        }

        public void TurnEmpty(bool status = true)
        {
            this.isEmpty = status;
            emptyTile.SetActive(status);
        }

        public void SetTileColor(Color color)
        {
            tileImage.color = color;
        }

        /// <summary>
        /// Returns true if there is a bubble on this tile
        /// </summary>
        /// <returns></returns>
        public bool HasBubble()
        {
            // True for a bubble spawner even when no bubble piece is placed, or for any layer
            // whose piece config is marked as a bubble.
            return isBubbleSpawner ||
                   objects.Exists(obj => obj != null && obj.pieceConfig != null && obj.pieceConfig.isBubble == true);
        }
        #endregion


    }
}
