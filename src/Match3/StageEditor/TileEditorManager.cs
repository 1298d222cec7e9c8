/*
 * Holds the central state of the stage editor: the active brush or placement mode, teleport pairs,
 * placed treasures, layer visibility and focus, the spotlight step, and the random-generation
 * tables. Other editor components reach it through the static instance set in Awake. A teleport is
 * drawn in one stroke: SetTileTeleport records an entry and an exit tile, and SetPainting(false)
 * commits the pair and uses up its color. A treasure follows StartPlacingTreasure, then
 * UpdateTreasurePosition while hovering, then AddTreasureToStage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace Match3.StageEditor
{
    public class TileEditorManager : MonoBehaviour
    {
        /// <summary>
        /// Points to the same stage folder as STAGE_LOAD_PATH, given as a project asset path rather
        /// than relative to Resources.
        /// </summary>
        public const string STAGE_PATH = "Assets/Game/Resources/Configs/Match3/Stages/";
        public const string STAGE_LOAD_PATH = "Configs/Match3/Stages/";

        public AIMatch3Controller automaticPlayer;
        /// <summary>
        /// Both tables are rebuilt from scratch by UpdateRandomParameters and stay null until it
        /// first runs.
        /// </summary>
        public Dictionary<PieceConfigEntry, PieceProbabilityEntry> probabilityParameters { get; set; }
        public Dictionary<PieceConfigEntry, int> pieceProbabilities { get; set; }
        // Current tile brush, when if set to null, will set empty
        public PieceConfigEntry currentTileBrush { get; set; }
        public TreasureTileButton currentTreasure { get; set; }
        /// <summary>
        /// Maps each committed teleport entry tile to its exit tile. The pair still being drawn
        /// lives in the currentStart and currentEnd fields.
        /// </summary>
        public Dictionary<GridTile, GridTile> TeleportTiles { get; private set; }
        // Is allowed to chagne current tile by drag between tiles, true when mouse down over grid, false when leaves grid
        public bool isPainting { get; set; }
        // If the mouse is over the grid, listens the 1 key to set quad as spawn tile
        public bool isSettingSpawn { get; set; }
        public bool isSettingNoDrinkSpawn { get; set; }
        public bool isSettingBubbleSpawn { get; set; }
        public bool isSettingBubbleVanish { get; set; }
        // if the mouse is over the grid, listens to the 1 key to set a tile as vanish
        public bool isSettingVanish { get; set; }
        // if the mouse is over the grid, listens to the 1 key to set a tile as teleport in/out
        public bool isSettingTeleport { get; set; }
        // if the mouse is over the grid, listens to the 1 key to set a tile as empty
        public bool isSettingEmpty { get; set; }
        // if the mouse is over the grid, listens to the 1 key to set spotlight's state
        public bool isSpotlightVisual { get; set; }
        public bool isSpotlightInput { get; set; }

        /// <summary>
        /// Holds one flag per layer index 0 to 3, all set to true in Awake. ToggleLayerVisibility
        /// and isLayerVisible index it directly.
        /// </summary>
        private bool[] layerVisibility;
        public Toggle eraseButton;
        public Grid grid;
        public List<TreasureEntry> treasuresList;
        /// <summary>
        /// Seeds availableColors in Awake, so it has to be filled before then.
        /// </summary>
        public Color[] teleportColors;
        /// <summary>
        /// -1 means no layer is focused. The value is stored by FocusOnLayer and restored by
        /// UnfocusTeleport.
        /// </summary>
        private int currentFocusedLayer = -1;
        /// <summary>
        /// Bit index into the spotlight masks, kept at 0 or 1 by IncSpotlightStep and
        /// DecSpotlightStep.
        /// </summary>
        private int spotlightStep = 0;
        public Text SpotlightStepText;
        public PieceConfig tilesetConfig;
        public TreasureConfigList treasureConfig;

        public static TileEditorManager instance;        //singleton

        private void Awake()
        {
            instance = this;
            // defaults
            currentTileBrush = null;
            isPainting = false;
            treasuresList = new List<TreasureEntry>();
            TeleportTiles = new Dictionary<GridTile, GridTile>();
            availableColors = new LinkedList<Color>(teleportColors);

            layerVisibility = new bool[4];
            for (int i = 0; i < layerVisibility.Length; i++)
            {
                layerVisibility[i] = true;
            }
        }

        /// <summary>
        /// Clears the selection on the treasure panel and on every TileBrush in the scene before
        /// storing the new brush, so passing null leaves nothing selected. The isSetting mode flags
        /// are not touched here.
        /// </summary>
        public void SetCurrentTileBrush(PieceConfigEntry tile)
        {
            if (TreasureTilesPanel.instance != null)
            {
                TreasureTilesPanel.instance.DeselectAll();
            }

            foreach (var tileBrush in GameObject.FindObjectsOfType<TileBrush>())
            {
                tileBrush.DeselectBrush();
            }
            currentTileBrush = tile;
        }

        public void DeleselectAllBrush()
        {
            foreach (var tileBrush in GameObject.FindObjectsOfType<TileBrush>())
            {
                tileBrush.DeselectBrush();
            }
        }

        /// <summary>
        /// Releasing the mouse in teleport mode commits or discards the pair drawn during this
        /// stroke.
        /// </summary>
        public void SetPainting(bool value)
        {
            isPainting = value;
            if (!isPainting && isSettingTeleport)
            {
                CommitTeleport();
            }
        }

        /// <summary>
        /// Each Toggle method clears the brush and sets its own mode flag to true. None of them
        /// turns another mode flag off.
        /// </summary>
        public void ToggleSpawning()
        {
            SetCurrentTileBrush(null);
            isSettingSpawn = true;
        }

        public void ToggleNoDrinkSpawning()
        {
            SetCurrentTileBrush(null);
            isSettingNoDrinkSpawn = true;
        }

        public void ToggleBubbleSpawning()
        {
            SetCurrentTileBrush(null);
            isSettingBubbleSpawn = true;
        }
        
        public void ToggleBubbleVanish()
        {
            SetCurrentTileBrush(null);
            isSettingBubbleVanish = true;
        }
        
        public void ToggleVanish()
        {
            SetCurrentTileBrush(null);
            isSettingVanish = true;
        }

        public void ToggleForceEmpty()
        {
            SetCurrentTileBrush(null);
            isSettingEmpty = true;
        }

        public void ToggleTeleport()
        {
            SetCurrentTileBrush(null);
            isSettingTeleport = true;
        }

        public void ToggleSpotlightVisual()
        {
            SetCurrentTileBrush(null);
            isSpotlightVisual = true;
        }
        
        public void ToggleSpotlightInput()
        {
            SetCurrentTileBrush(null);
            isSpotlightInput = true;
        }

        public void SelectTreasure(TreasureTileButton treasureConfig)
        {
            currentTreasure = treasureConfig;
        }

        public void SetTileSpawner(GridTile tile)
        {
            // Toggles a plain spawner, but a no-drink spawner is turned into a plain one. For
            // example, isSpawner true with isNoDrinkSpawner true keeps isSpawner true and clears
            // the no-drink flag, while a plain spawner goes to false.
            tile.isSpawner = !tile.isSpawner || tile.isNoDrinkSpawner;
            tile.isNoDrinkSpawner = false;

            tile.spawnTile.SetActive(tile.isSpawner);
            tile.NoDrinkSpawnTile.SetActive(false);
        }
        
        public void SetTileNoDrinkSpawner(GridTile tile)
        {
            // isSpawner follows the new no-drink state, so a no-drink spawner is always also a
            // spawner, but only the no-drink marker is shown.
            tile.isSpawner = !tile.isNoDrinkSpawner;
            tile.isNoDrinkSpawner = !tile.isNoDrinkSpawner;

            tile.spawnTile.SetActive(false);
            tile.NoDrinkSpawnTile.SetActive(tile.isNoDrinkSpawner);
        }

        public void SetTileVanish(GridTile tile)
        {
            tile.isVanish = !tile.isVanish;
            tile.vanishTile.SetActive(tile.isVanish);
        }

        public void SetTileBubbleSpawner(GridTile tile)
        {
            tile.isBubbleSpawner = !tile.isBubbleSpawner;
            tile.bubbleSpawnTile.SetActive(tile.isBubbleSpawner);
        }
        
        public void SetTileBubbleVanish(GridTile tile)
        {
            tile.isBubbleVanish = !tile.isBubbleVanish;
            tile.bubbleVanishTile.SetActive(tile.isBubbleVanish);
        }

        public void SetTileSpotlightVisual(GridTile tile)
        {
            // isSpotlightVisual is a bit mask with one bit per step. For example, at step 1 the
            // mask is 2, so a value of 3 becomes 1 and the marker is hidden.
            var step = (1 << spotlightStep);
            tile.isSpotlightVisual ^= step; // Toggle 'spotlightStep' bit
            var currValue = (tile.isSpotlightVisual & step) == step; // Return true if 'spotlightStep' bit is 1
            tile.spotlightVisualTile.SetActive(currValue);
        }
        
        public void SetTileSpotlightInput(GridTile tile)
        {
            // Works like SetTileSpotlightVisual, on the input mask.
            var step = (1 << spotlightStep);
            tile.isSpotlightInput ^= step; // Toggle 'spotlightStep' bit
            var currValue = (tile.isSpotlightInput & step) == step; // Return true if 'spotlightStep' bit is 1
            tile.spotlightInputTile.SetActive(currValue);
        }

        /// <summary>
        /// Clicking a tile that is already a teleport (the pending entry or either end of a
        /// committed pair) only drops the pending exit, if there is one. Otherwise the first new
        /// tile in the stroke becomes the entry, and each later tile becomes the exit, replacing
        /// the previous one. The color is only read here; CommitTeleport removes it from the pool.
        /// </summary>
        public void SetTileTeleport(GridTile tile)
        {
            currentTeleportTile = tile;

            if (IsTeleportTile(currentTeleportTile))
            {
                if (currentEndTeleportTile != null)
                {
                    RemoveTeleportTile(currentEndTeleportTile);
                    currentEndTeleportTile = null;
                    currentTeleportTile = null;
                }

                return;
            }

            var teleportColor = GetTeleportColor();

            if (currentStartTeleportTile == null)
            {
                currentTeleportTile.TurnTeleportIn(teleportColor, true);
                currentStartTeleportTile = currentTeleportTile;
            }
            else
            {

                currentTeleportTile.TurnTeleportOut(teleportColor, true);
                if (currentEndTeleportTile != null)
                {
                    // The previous exit is not yet in TeleportTiles, so this call only clears its
                    // layout.
                    RemoveTeleportTile(currentEndTeleportTile);
                }
                currentEndTeleportTile = currentTeleportTile;

            }
        }

        public void SetTileForceEmpty(GridTile tile)
        {
            // Clears layer 1 whether the tile is being emptied or restored, so un-emptying does
            // not bring back the old content.
            tile.isEmpty = !tile.isEmpty;
            var isEmpty = tile.isEmpty;
            tile.ClearLayer(1);
            tile.TurnEmpty(isEmpty);
        }

        public void ToggleLayerVisibility(int layer)
        {
            // Hides or shows the gfx of every object on that layer across the grid; empty slots
            // are skipped.
            layerVisibility[layer] = !layerVisibility[layer];

            foreach (var tile in grid.tiles)
            {
                if (tile.objects[layer] != null)
                {
                    tile.objects[layer].gfx.SetActive(layerVisibility[layer]);
                }
            }
        }

        public bool isLayerVisible(int layer)
        {
            return layerVisibility[layer];
        }

        public void UpdateRandomParameters()
        {
            // Both tables are replaced, so entries that no longer qualify drop out.
            pieceProbabilities = new Dictionary<PieceConfigEntry, int>();
            probabilityParameters = new Dictionary<PieceConfigEntry, PieceProbabilityEntry>();

            foreach (var tileEntry in tilesetConfig.entries.Where(piece => piece.layer == 1))
            {
                // Only layer-1 entries are used. Among bubble entries, only the one whose id
                // equals generalBubbleId is kept.
                if (tileEntry.isBubble && tilesetConfig.generalBubbleId != tileEntry.id)
                {
                    continue;
                }
                
                var input = ProbabilityParametersManager.instance.parameters[tileEntry];
                var probParam = new PieceProbabilityEntry();
                // The weight is truncated, so a slider value of 2.7 becomes 2.
                probParam.probability = (int)input.weight.value;
                
                pieceProbabilities[tileEntry] = probParam.probability;

                // Empty fields keep the default of PieceProbabilityEntry. Unparsable text makes
                // TryParse write 0.
                if (!string.IsNullOrEmpty(input.limitOnBoard.text))
                {
                    int.TryParse(input.limitOnBoard.text, out probParam.limitOnBoard);
                }

                if (!string.IsNullOrEmpty(input.randomMultiplier.text))
                {
                    int.TryParse(input.randomMultiplier.text, out probParam.randomMultiplier);
                }

                probabilityParameters[tileEntry] = probParam;
            }
        }

        public GridTile GetGridTile(int x, int y)
        {
            // Tiles are stored row by row, so (2, 1) is index 2 + MAX_COLUMNS. x is not checked
            // against the row width.
            return grid.tiles[x + y * Grid.MAX_COLUMNS];
        }

        public void FocusOnLayer(int layer)
        {
            // Stored so that UnfocusTeleport can restore this focus later.
            currentFocusedLayer = layer;
            foreach (var tile in grid.tiles)
            {
                for (int i = 0; i < tile.objects.Count; i++)
                {
                    tile.SetLayerFocus(layer);
                }
            }
        }

        public void AddTreasureToStage()
        {
            // _treasurePosition and _dimensionTreasure come from StartPlacingTreasure and
            // UpdateTreasurePosition, so placement must have started first.
            var x = (int)_treasurePosition.x;
            var y = (int)_treasurePosition.y;

            if (treasurePlacing == null)
            {
                return;
            }

            var treasure = new TreasureEntry();
            // The center is the middle of the covered cells. For example, a 2x3 treasure at (2,3)
            // gets center (2.5, 4).
            treasure.center = new GridPositionF(x + (_dimensionTreasure.x - 1) / 2f, y + (_dimensionTreasure.y - 1) / 2f);
            treasure.flip = _flipTreasure;
            treasure.positions = new List<GridPositionF>();

            // An invalid position destroys the preview and adds nothing.
            if (!isTreasureInValidPosition())
            {
                Destroy(treasurePlacing);
                return;
            }

            //for each tile of our currently placed TreasureConfigEntries,
            // - set the treasuregameobject to the grid tile
            // - add that position to the list of positions of the entry
            for (int i = x; i < x + _dimensionTreasure.x; i++)
            {
                for (int j = y; j < y + _dimensionTreasure.y; j++)
                {
                    GridPositionF pos = new GridPositionF(i, j);
                    treasure.positions.Add(pos);

                    // Every covered tile references the same preview object, which now belongs to
                    // the grid.
                    GetGridTile(i, j).treasureTile = treasurePlacing;
                }
            }

            treasure.rotation = _rotationTreasure;
            treasure.treasureConfigId = _newTreasurePlacingId;
            treasure.dimension = new GridPositionF(_dimensionTreasure.x, _dimensionTreasure.y);
            // Cleared so that a later AddTreasureToStage call returns early until a new placement
            // starts.
            treasurePlacing = null;
            treasuresList.Add(treasure);
        }

        public void RemoveTreasureAt(GridPositionF pos)
        {
            // Removes the first treasure covering pos from the list only; the grid tiles keep
            // their treasureTile. The break is needed because the list is changed during the
            // foreach.
            foreach (var treasure in treasuresList)
            {
                if (treasure.positions.Contains(pos))
                {
                    treasuresList.Remove(treasure);
                    break;
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive, so pos (1,1) with dimension (1,1) checks cells 1 to 2 on each
        /// axis, a 2x2 area. A matching treasure is cleared from all its tiles and removed. The
        /// loop runs over a copy because the list shrinks along the way. Returns true when at least
        /// one treasure was removed.
        /// </summary>
        public bool RemoveTreasureAt(Vector2 pos, Vector2 dimension)
        {
            bool treasureDelete = false;

            var treasuresDeleteCopy = new List<TreasureEntry>(treasuresList);
            foreach (var treasure in treasuresDeleteCopy)
            {
                for (int x = (int)pos.x; x <= (pos.x + dimension.x); x++)
                {
                    for (int y = (int)pos.y; y <= (pos.y + dimension.y); y++)
                    {
                        var position = new GridPositionF(x, y);
                        if (treasure.positions.Contains(position))
                        {
                            foreach (var treaurePositions in treasure.positions)
                            {
                                GetGridTile((int)treaurePositions.x, (int)treaurePositions.y).RemoveTreasureFromTile();
                            }

                            treasureDelete = true;
                            treasuresList.Remove(treasure);
                        }
                    }
                }
            }

            return treasureDelete;
        }

        public bool isTreasureInValidPosition()
        {
            // Rejects a footprint that runs past the last column or line. For example, x = 8 with
            // width 2 needs 10 <= MAX_COLUMNS.
            if (_treasurePosition.x + _dimensionTreasure.x > Grid.MAX_COLUMNS || _treasurePosition.y + _dimensionTreasure.y > Grid.MAX_LINES)
            {
                return false;
            }

            // Rejects any overlap with a treasure already placed.
            foreach (var treasure in treasuresList)
            {
                for (int x = (int)_treasurePosition.x; x < (_treasurePosition.x + _dimensionTreasure.x); x++)
                {
                    for (int y = (int)_treasurePosition.y; y < (_treasurePosition.y + _dimensionTreasure.y); y++)
                    {
                        var position = new GridPositionF(x, y);
                        if (treasure.positions.Contains(position))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Creates a preview at 90% of the prefab's scale, mirrored on x when flip is set and
        /// rotated by rotation degrees about z. It stores the dimension, flip, rotation and config
        /// id for the calls that follow.
        /// </summary>
        public void StartPlacingTreasure(GridTile tile, TreasureConfig treasureType, GridPositionF dimension, bool flip, int rotation)
        {
            GameObject treasureCopy = Instantiate(treasureType.prefab, Vector3.zero, Quaternion.identity) as GameObject;
            Vector3 newSize = treasureCopy.transform.localScale;
            newSize *= .9f;
            treasureCopy.transform.localScale = newSize;
            if (flip)
            {
                Vector3 treasureScale = treasureCopy.transform.localScale;
                treasureScale.x = treasureScale.x * -1;
                treasureCopy.transform.localScale = treasureScale;
            }

            _dimensionTreasure = dimension;
            _flipTreasure = flip;
            _rotationTreasure = rotation;
            _newTreasurePlacingId = treasureType.id;
            treasureCopy.transform.Rotate(0f, 0f, rotation);

            treasurePlacing = treasureCopy;
            UpdateTreasurePosition(tile);
        }

        /// <summary>
        /// Parents the preview to the hovered tile and moves it half a cell per extra cell, so the
        /// sprite sits over the middle of the footprint. For example, with 100-wide cells a 3x2
        /// treasure is offset by (100, -50). cellSize.x is used for both axes, and y is negated
        /// because rows go downward.
        /// </summary>
        public void UpdateTreasurePosition(GridTile tile)
        {
            treasurePlacing.transform.SetParent(tile.transform);

            float pieceSize;
            var cellSize = instance.grid.GetComponent<GridLayoutGroup>().cellSize;
            pieceSize = cellSize.x / 2f;

            var move_x = pieceSize * (_dimensionTreasure.x - 1);
            var move_y = -pieceSize * (_dimensionTreasure.y - 1);

            _treasurePosition = new GridPositionF(tile.position.x, tile.position.y);
            treasurePlacing.transform.localPosition = new Vector3(move_x, move_y, -0.1f);

            if (!isTreasureInValidPosition())
            {
                // Tinted translucent red while the position is invalid.
                treasurePlacing.GetComponent<SpriteRenderer>().color = new Color(1f, 0.4f, 0.4f, 0.7f);
            }
            else
            {
                //que por default sea normal todos los treasures colocados
                treasurePlacing.GetComponent<SpriteRenderer>().color = UnityEngine.Color.white;
            }
        }

        public void FocusTeleport(GridTile gridTile)
        {
            // Dims every tile outside the pair to alpha 0.3 and passes 5 to SetLayerFocus. It does
            // nothing for a tile that is not a teleport.
            if (IsTeleportTile(gridTile))
            {
                var pair = GetTeleportPair(gridTile);

                foreach (var tile in grid.tiles)
                {
                    if (tile != pair.Key && tile != pair.Value)
                    {
                        tile.canvasGroup.alpha = 0.3f;
                        tile.SetLayerFocus(5);
                    }
                }
            }
        }

        public void UnfocusTeleport()
        {
            // Drops the pending exit and returns to the layer focus recorded by the last
            // FocusOnLayer or UnfocusAll call.
            if (currentEndTeleportTile != null)
            {
                RemoveTeleportTile(currentEndTeleportTile);
                currentEndTeleportTile = null;
                currentTeleportTile = null;
            }

            FocusOnLayer(currentFocusedLayer);
        }

        public void UnfocusAll()
        {
            // Resets every tile to full alpha with no layer focus.
            currentFocusedLayer = -1;
            foreach (var tile in grid.tiles)
            {
                tile.canvasGroup.alpha = 1f;
                tile.SetLayerFocus(-1);
            }
        }
        
        public void ErrorFeedback()
        {
            grid.ShowErrorFeedback();
        }

        /// <summary>
        /// Entry tile of the pair being drawn in the current stroke.
        /// </summary>
        private GridTile currentStartTeleportTile;
        /// <summary>
        /// Exit tile of the pair being drawn. It stays outside TeleportTiles until the pair is
        /// committed.
        /// </summary>
        private GridTile currentEndTeleportTile;
        /// <summary>
        /// Tile most recently passed to SetTileTeleport.
        /// </summary>
        private GridTile currentTeleportTile;
        /// <summary>
        /// Colors not yet used by a committed pair. The first element is the color of the next
        /// pair.
        /// </summary>
        private LinkedList<Color> availableColors;

        /// <summary>
        /// For a committed pair, puts the entry's color back at the front of the pool so it is
        /// reused next, clears both layouts and removes the pair. For a pending tile, only its
        /// layout is cleared. Null is ignored.
        /// </summary>
        public void RemoveTeleportTile(GridTile teleportTile)
        {
            if (teleportTile == null)
            {
                return;
            }

            var pair = GetTeleportPair(teleportTile);

            if (pair.Key != null && pair.Value != null)
            {
                var color = pair.Key.TileColor;
                if (!availableColors.Contains(color))
                {
                    availableColors.AddFirst(color);
                }

                pair.Value.RemoveTeleportLayout();
                pair.Key.RemoveTeleportLayout();
                TeleportTiles.Remove(pair.Key);
            }
            else
            {
                teleportTile.RemoveTeleportLayout();
            }
        }

        /// <summary>
        /// Builds a committed pair directly from grid positions and uses up its color. An entry
        /// tile that is already a key gets its exit replaced.
        /// </summary>
        public void SetTeleport(GridPosition inPosition, GridPosition outPosition)
        {
            var inTile = GetGridTile(inPosition.x, inPosition.y);
            var outTile = GetGridTile(outPosition.x, outPosition.y);

            var teleportColor = GetTeleportColor();

            inTile.TurnTeleportIn(teleportColor, true);
            outTile.TurnTeleportOut(teleportColor, true);

            TeleportTiles[inTile] = outTile;
            availableColors.RemoveFirst();
        }

        private bool IsTeleportTile(GridTile tile)
        {
            // && binds tighter than ||, so this is true for the pending entry, any committed entry
            // or any committed exit.
            return currentStartTeleportTile != null && currentStartTeleportTile == tile ||
                   TeleportTiles.ContainsKey(tile) || TeleportTiles.ContainsValue(tile);
        }

        /// <summary>
        /// Returns (null, null) for a tile that is in no committed pair. The exit-side lookup scans
        /// the whole dictionary.
        /// </summary>
        private KeyValuePair<GridTile, GridTile> GetTeleportPair(GridTile teleportTile)
        {
            GridTile key = null;
            GridTile value = null;

            if (TeleportTiles.ContainsKey(teleportTile))
            {
                key = teleportTile;
                value = TeleportTiles[key];
            }

            if (TeleportTiles.ContainsValue(teleportTile))
            {
                key = TeleportTiles.First(kvp => kvp.Value == teleportTile).Key;
                value = TeleportTiles[key];
            }

            return new KeyValuePair<GridTile, GridTile>(key, value);
        }

        private Color GetTeleportColor()
        {
            // When the pool is empty, adds a random opaque color. The color is only read here, not
            // removed.
            if (availableColors.Count <= 0)
            {
                availableColors.AddFirst(new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f),
                    UnityEngine.Random.Range(0f, 1f)));
            }

            return availableColors.First();
        }

        private void CommitTeleport()
        {
            // Commits only distinct entry and exit tiles, and takes their color out of the pool.
            // Otherwise all three pending tiles have their layouts cleared and the color stays in
            // the pool. Either way, the pending state is reset below.
            if (currentStartTeleportTile != null && currentEndTeleportTile != null && currentEndTeleportTile != currentStartTeleportTile)
            {
                TeleportTiles.Add(currentStartTeleportTile, currentEndTeleportTile);
                availableColors.RemoveFirst();
            }
            else
            {
                RemoveTeleportTile(currentStartTeleportTile);
                RemoveTeleportTile(currentEndTeleportTile);
                RemoveTeleportTile(currentTeleportTile);
            }

            currentStartTeleportTile = null;
            currentEndTeleportTile = null;
            currentTeleportTile = null;
        }

        public void IncSpotlightStep()
        {
            // Capped at 1, so only steps 0 and 1 exist. The label and the markers are refreshed
            // after each change.
            spotlightStep = Math.Min(spotlightStep+1, 1);
            SpotlightStepText.text = spotlightStep.ToString();
            UpdateSpotlightStatusByStep();
        }
        
        public void DecSpotlightStep()
        {
            spotlightStep = Math.Max(spotlightStep - 1, 0);
            SpotlightStepText.text = spotlightStep.ToString();
            UpdateSpotlightStatusByStep();
        }

        /// <summary>
        /// Shows on each tile the markers for the current step's bit. For example, isSpotlightInput
        /// = 2 is hidden at step 0 and shown at step 1.
        /// </summary>
        private void UpdateSpotlightStatusByStep()
        {
            foreach (var tile in grid.tiles)
            {
                var step = (1 << spotlightStep);
                var currValue = (tile.isSpotlightVisual & step) == step; // Return true if 'spotlightStep' bit is 1
                tile.spotlightVisualTile.SetActive(currValue);

                currValue = (tile.isSpotlightInput & step) == step;
                tile.spotlightInputTile.SetActive(currValue);
            }
        }

        // This is setup by inspector
        public GameObject treasurePlacing;
        /// <summary>
        /// Config id of the treasure being placed, copied into the entry when it is committed.
        /// </summary>
        public int _newTreasurePlacingId;

        /// <summary>
        /// Footprint size of the preview in cells.
        /// </summary>
        GridPositionF _dimensionTreasure;
        bool _flipTreasure;
        int _rotationTreasure;
        /// <summary>
        /// Anchor cell of the preview, the smallest x and y that the footprint covers, set by
        /// UpdateTreasurePosition.
        /// </summary>
        GridPositionF _treasurePosition;
    }
}
