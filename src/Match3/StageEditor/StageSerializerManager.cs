/*
 * Saves and loads Match3 stage layouts for the stage editor, moving data between the editor's UI
 * managers and StageConfig objects. SaveStage reads goals, piece probabilities, balancing values,
 * tiles, treasures and teleports from the editor singletons and writes them as JSON under
 * persistentDataPath/Stages. LoadStage does the reverse: it takes a stage from Resources first and
 * from the JSON file second, then pushes its values back into the same managers. GetStageConfig
 * resolves a stage by numeric id for other callers, and ReSaveAllStages opens and saves each
 * Resources stage in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using JsonFx.Json;
using Match3.Config;
using FendaDex;
using GarroNor = FendaDex.GarroNor;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Match3.StageEditor
{
    public class StageSerializerManager: MonoBehaviour {
        
        public StageMenu stageMenu;

        /// <summary>
        /// Set in Awake; the last instance to wake is the one kept.
        /// </summary>
        public static StageSerializerManager instance;

        public StageConfig currentStage;
        public AutomaticPlayerManager AutomaticPlayerManager;

        /// <summary>
        /// Tries three sources in order: e.g. id 12 looks for Configs/Match3/Stages/Stage12, then
        /// TestResources/Stage12, then persistentDataPath/Stages/Stage12.json, and the result is
        /// null when none of them yields a stage.
        /// </summary>
        public static StageConfig GetStageConfig(int stageId) {
            var stageName = "Stage" + stageId;
            var stage = Resources.Load<StageConfig>(Utils.MergePath("Configs/Match3/Stages", stageName));
            if (stage == null) {
                var path      = Utils.MergePath("TestResources/", stageName);
                stage         = Resources.Load<StageConfig>(path);
                if (stage == null)
                {
                    var persistentPath = Application.persistentDataPath + "/Stages/" + stageName + ".json";
                    if (File.Exists(persistentPath))
                    {
                        var sr   = new StreamReader(persistentPath);
                        var data = sr.ReadToEnd();
                        stage = JsonReader.Deserialize<StageConfig>(data);
                    }
                    else
                    {
                        stage = Resources.Load<StageConfig>(Utils.MergePath("Configs/Match3/Stages", stageName));
                    }
                }
            }
            return stage;
        }

        private void Update() {
            // Shift+S is a keyboard shortcut for saving; only the left Shift key counts.
            if (Input.GetKeyDown(KeyCode.S) && Input.GetKey(KeyCode.LeftShift)) {
                SaveStage();
            }
        }

        public void SaveStage() {
            // A failed check returns before any file, PlayerPrefs value or UI state is changed.
            if (!AssertStage()) {
                return;
            }

            // countFile adds every asset under the Resources stage folder to the top-level JSON
            // files in persistentDataPath/Stages, e.g. 10 assets and 2 files give 12, so a new
            // stage becomes Stage13. Directory.GetFiles throws if that folder does not exist.
            int countFile = Resources.LoadAll("Configs/Match3/Stages/").Length;
            countFile += Directory.GetFiles(Application.persistentDataPath + "/Stages/", "*.json", SearchOption.TopDirectoryOnly).Count();

            var customStageId = 0;
            stageMenu.dropdownMenu.RefreshShownValue();
            
            string stageName;
            // Choosing "new" in the dropdown produces a fresh numbered name; any other option
            // reuses the selected name.
            if (stageMenu.dropdownMenu.options[stageMenu.dropdownMenu.value].text.Equals("new"))
            {
                customStageId = countFile + 1;
                stageName     = "Stage" + customStageId;
            }
            else
            {
                stageName = stageMenu.dropdownMenu.options[stageMenu.dropdownMenu.value].text;
            }
            
            // A name that matches a stage asset in Resources is replaced by a fresh numbered name,
            // so the JSON file never carries the name of a stage in Resources.
            var stage      = (Resources.Load("Configs/Match3/Stages/" + stageName, typeof(StageConfig)) as StageConfig);
            if (stage != null)
            {
                customStageId = countFile + 1;
                stageName     = "Stage" + customStageId;
            }

            // A new StageConfig is always built from the UI, so no field of a previously loaded
            // stage carries over.
            stage                           = ScriptableObject.CreateInstance<StageConfig>();
            if (stage.DynamicBalancing == null) {
                stage.DynamicBalancing = new DynamicBalancingConfig();
            }
            PlayerPrefs.SetString("currentStage", stageName);
            stage.name                      = stageName;
            stage.id                        = 0;
            // Text fields are parsed with a default passed as the second argument: 1 for the move
            // count and 0 for the balancing thresholds.
            stage.numberOfMoves             = GarroNor.TryParseWithDefault.ToInt32(GoalParametersManager.instance.numberOfMoves.text, 1);
            stage.SetHardLevel(GoalParametersManager.instance.isHardLevel);
            stage.DynamicBalancing.DelayedMovesThreshold = GarroNor.TryParseWithDefault.ToInt32(BalanceParametersManager.instance.DelayMoves.text, 0);
            stage.DynamicBalancing.MovesThreshold        = GarroNor.TryParseWithDefault.ToInt32(BalanceParametersManager.instance.MovesThrehold.text, 0);
            stage.DynamicBalancing.MinimumDropProbability      = GarroNor.TryParseWithDefault.ToInt32(BalanceParametersManager.instance.MinimumDropProbability.text, 0);
            stage.SetDoubleFruit(BalanceParametersManager.instance.DoubleFruitEnabled);
            stage.SetMissingFruit(BalanceParametersManager.instance.MissingFruitEnabled);

            
            stage.collectGoals              = new List<GoalCollectPieceEntry>();
            // Collect goals whose parsed amount is 0 are left out of the stage.
            foreach (var keyValuePair in GoalParametersManager.instance.collectTile) {
                var innerText = GarroNor.TryParseWithDefault.ToInt32(keyValuePair.Value.text, 0);
                if (innerText == 0) {
                    continue;
                }
                GoalCollectPieceEntry goal = new GoalCollectPieceEntry();
                goal.pieceId = keyValuePair.Key;
                goal.amount  = innerText;
                stage.collectGoals.Add(goal); 
            }
            stage.piecesProbability         = new List<PieceProbabilityEntry>();
            foreach (var keyValuePair in ProbabilityParametersManager.instance.parameters) {
                // The slider weight is truncated to int, e.g. 3.7 becomes 3, and pieces at weight
                // 0 are not saved.
                int weightValue = (int) keyValuePair.Value.weight.value;
                if (weightValue == 0) continue;
                PieceProbabilityEntry piece = new PieceProbabilityEntry();
                piece.pieceId               = keyValuePair.Key.id;
                piece.probability           = weightValue;
                // These two fields use int.Parse, which throws on empty or non-numeric text and
                // stops the save before the file is written.
                piece.limitOnBoard          = int.Parse(keyValuePair.Value.limitOnBoard.text);
                piece.randomMultiplier          = int.Parse(keyValuePair.Value.randomMultiplier.text);
                stage.piecesProbability.Add(piece);
            }


            stage.gridTiles                 = new List<TileEntry>();

            int twigCount = 0;
            int pearlCount = 0;
            var tilesetConfig = TileEditorManager.instance.tilesetConfig;
            // Tiles are read from a flat list at index x + y × MAX_COLUMNS, the same layout
            // LoadStage writes back into.
            for (int x = 0; x < Grid.MAX_COLUMNS; ++x) {
                for (int y = 0; y < Grid.MAX_LINES; ++y) {
                    var originalTile = TileEditorManager.instance.grid.tiles[x + y * Grid.MAX_COLUMNS];
                    TileEntry tile = new TileEntry();
                    tile.piecesId  = new List<int>(4);
                    tile.x         = x;
                    tile.y         = y;
                    tile.isSpawner = originalTile.isSpawner;
                    tile.isNoDrinkSpawner = originalTile.isNoDrinkSpawner;
                    tile.isVanish  = originalTile.isVanish;
                    tile.isBubbleSpawner = originalTile.isBubbleSpawner;
                    tile.isBubbleVanish = originalTile.isBubbleVanish;
                    tile.isEmpty   = originalTile.isEmpty;
                    tile.isSpotlightVisual = originalTile.isSpotlightVisual;
                    tile.isSpotlightInput  = originalTile.isSpotlightInput;
                    var count = originalTile.objects.Count;
                    // Each object slot becomes one id, with -1 for a slot that has no piece
                    // config, so slot order inside the tile survives the round trip; LoadStage
                    // skips the -1 entries.
                    for (int i = 0; i < count; i++)
                    {
                        var o = originalTile.objects[i];
                        if (o != null && o.pieceConfig)
                        {
                            tile.piecesId.Add(o.pieceConfig.id);
                            // Twigs and pearls are counted over every placed object, including
                            // those on tiles that are later left out of gridTiles.
                            if (tilesetConfig.TwigPieces.Contains(o.pieceConfig.id))
                            {
                                twigCount++;
                            }

                            if (tilesetConfig.PearlPieces.Contains(o.pieceConfig.id))
                            {
                                pearlCount++;
                            }
                        }
                        else {
                            tile.piecesId.Add(-1);
                        }
                    }

                    // Only tiles for which ShouldSerialize returns true are stored.
                    if (tile.ShouldSerialize())
                    {
                        stage.gridTiles.Add(tile);
                    }
                }
            }
            // Twig and pearl goals typed in the editor are discarded and rebuilt from the grid
            // counts: three twig pieces on the board give one twig goal of amount 3, and no twig
            // pieces give no twig goal.
            stage.collectGoals.RemoveAll(goal => goal.pieceId == tilesetConfig.twig1Id);
            stage.collectGoals.RemoveAll(goal => goal.pieceId == tilesetConfig.PearlId);
            if (twigCount >= 1)
            {
                var goal = new GoalCollectPieceEntry();
                goal.pieceId = tilesetConfig.twig1Id;
                goal.amount  = twigCount;
                stage.collectGoals.Add(goal);
            }
            if (pearlCount >= 1)
            {
                var goal = new GoalCollectPieceEntry();
                goal.pieceId = tilesetConfig.PearlId;
                goal.amount = pearlCount;
                stage.collectGoals.Add(goal);
            }
            
            // The stage gets a new list, so later additions to or removals from the editor's list
            // do not change it.
            stage.collectTreasures = new List<TreasureEntry>(TileEditorManager.instance.treasuresList);

            // teleportEntries stays null when no teleport is placed, and LoadStage checks for null
            // before reading it.
            stage.teleportEntries = null;
            if (TileEditorManager.instance.TeleportTiles.Count > 0) {
                stage.teleportEntries = new List<TeleportEntry>();
                foreach (var teleportTile in TileEditorManager.instance.TeleportTiles) {
                    // Each entry maps the entry tile to the exit tile, stored as float grid
                    // positions.
                    stage.teleportEntries.Add(new TeleportEntry(){ teleportIn = teleportTile.Key.gridPosition.ToGridPositionF(), teleportOut = teleportTile.Value.gridPosition.ToGridPositionF()});
                }
            }

            StageIdHolder.instance.SetIdText(stage.GetGameLevelConfigId(true));
            string st = Application.persistentDataPath + "/Stages/" + stageName + ".json";
            // An existing file with the same name is deleted and then rewritten in full.
            if (File.Exists(st)) {
                File.Delete(st);
            }

            StreamWriter sw = File.CreateText((st));
            sw.Write(JsonWriter.Serialize(stage));
            sw.Close();

            // After writing, the menu reloads its file list and the newly built stage becomes
            // currentStage.
            stageMenu.UpdateFiles();
            stage.RebuildTiles();
            currentStage = stage;
        }

        /// <summary>
        /// An empty name loads the stage selected in the dropdown. The grid is cleared first, even
        /// when no stage is found.
        /// </summary>
        public void LoadStage(string stageLoadName = "") {
            TileEditorManager.instance.grid.ClearGrid();

            StageConfig stage;

            string StageFName;

            if (string.IsNullOrEmpty(stageLoadName)) {
                StageFName = stageMenu.dropdownMenu.options[stageMenu.dropdownMenu.value].text;
            }
            else {
                StageFName = stageLoadName;
            }

            PlayerPrefs.SetString("currentStage", StageFName);
            // A Resources stage takes priority over a JSON file with the same name; TestResources
            // is not searched here, unlike in GetStageConfig.
            stage = Resources.Load("Configs/Match3/Stages/" + StageFName, typeof(StageConfig)) as StageConfig;

            if (stage == null && File.Exists(Application.persistentDataPath + "/Stages/" + StageFName + ".json")) {
                var streamReader = new StreamReader(Application.persistentDataPath + "/Stages/" + StageFName + ".json");
                var data = streamReader.ReadToEnd();
                streamReader.Close();
                stage = JsonReader.Deserialize<StageConfig>(data);
            }
            if (stage != null) {
                stageMenu.SelectStage(StageFName);
                TileEditorManager.instance.grid.ClearGrid();
                var reset = ProbabilityParametersManager.instance.parameters;
                // Every probability is first set to 0, so pieces absent from this stage keep
                // nothing from the previous one; entries with unknown piece ids are skipped.
                foreach (var resetPair in reset) {
                    ProbabilityParametersManager.instance.SetProbability(resetPair.Key.id, 0);
                }

                foreach (var piece in stage.piecesProbability) {
                    if (TileEditorManager.instance.tilesetConfig.knownPieces.ContainsKey(piece.pieceId)) {
                        ProbabilityParametersManager.instance.SetProbability(piece.pieceId, piece.probability);
                        ProbabilityParametersManager.instance.SetMultiplier(piece.pieceId, piece.randomMultiplier);
                        ProbabilityParametersManager.instance.SetLimitOnBoard(piece.pieceId, piece.limitOnBoard);
                    }
                }

                GoalParametersManager.instance.SetStageMoves(stage.numberOfMoves);
                GoalParametersManager.instance.isHardLevel = stage.IsHardLevel();
                
                BalanceParametersManager.instance.SetDelayMoves(stage.DynamicBalancing.DelayedMovesThreshold);
                BalanceParametersManager.instance.SetMovesThrehold(stage.DynamicBalancing.MovesThreshold);
                BalanceParametersManager.instance.SetMinimumDropProbability(stage.DynamicBalancing.MinimumDropProbability);
                BalanceParametersManager.instance.DoubleFruitEnabled = stage.DynamicBalancing.DoubleFruitEnabled;
                BalanceParametersManager.instance.MissingFruitEnabled = stage.DynamicBalancing.MissingFruitEnabled;

                AutomaticPlayerManager.UpdateUIWithConfig(stage);

                foreach (var collectGoal in stage.collectGoals) {
                    if (TileEditorManager.instance.tilesetConfig.knownPieces.ContainsKey(collectGoal.pieceId)) {
                        GoalParametersManager.instance.collectTile[collectGoal.pieceId].text = collectGoal.amount.ToString();
                    }
                }

                PieceConfig pieceConfig = TileEditorManager.instance.tilesetConfig;
                List<GridTile> tiles = TileEditorManager.instance.grid.tiles;
                for (int j = 0; j < stage.fullGridTiles.Count; j++) {
                    var gridTile = stage.fullGridTiles[j];
                    var index = gridTile.x + gridTile.y * Grid.MAX_COLUMNS;
                    
                    // The two spawner flags are applied as mutually exclusive: isSpawner with
                    // isNoDrinkSpawner turns on only the no-drink spawn, isSpawner alone turns on
                    // only the normal spawn, and without isSpawner both are off.
                    tiles[index].TurnSpawn(gridTile.isSpawner && !gridTile.isNoDrinkSpawner);
                    tiles[index].TurnNoDrinkSpawn(gridTile.isSpawner && gridTile.isNoDrinkSpawner);
                    tiles[index].TurnVanish(gridTile.isVanish);
                    tiles[index].TurnBubbleSpawn(gridTile.isBubbleSpawner);
                    tiles[index].TurnBubbleVanish(gridTile.isBubbleVanish);
                    tiles[index].TurnEmpty(gridTile.isEmpty);
                    tiles[index].TurnSpotlightVisual(gridTile.isSpotlightVisual);
                    tiles[index].TurnSpotlightInput(gridTile.isSpotlightInput);
                    
                    // Each known id in the tile's list is passed to SetTile in order, and the tile
                    // is marked as manually placed.
                    for (int l = 0; l < stage.fullGridTiles[j].piecesId.Count; l++) {
                        int id = gridTile.piecesId[l];
                        if (id != -1) {
                            if (pieceConfig.knownPieces.ContainsKey(id)) {
                                PieceConfigEntry entry = pieceConfig.knownPieces[id];
                                tiles[index].SetTile(entry);
                                tiles[index].manuallyPlaced = true;
                            }
                        }
                    }
                }

                TreasureConfigList treasures = TileEditorManager.instance.treasureConfig;
                // The list is cleared before treasures are added back, so reloading does not
                // duplicate them. Each treasure is anchored at its first position, started with
                // its saved dimension, flip and rotation, and then added to the stage.
                TileEditorManager.instance.treasuresList.Clear();
                foreach (var treasure in stage.collectTreasures)
                {
                    var gridTile = TileEditorManager.instance.GetGridTile((int) treasure.positions[0].x, (int) treasure.positions[0].y);
                    var treasureConfig = treasures.knownTreasures[treasure.treasureConfigId];
                    TileEditorManager.instance.StartPlacingTreasure(gridTile, treasureConfig, treasure.dimension, treasure.flip, treasure.rotation);
                    TileEditorManager.instance.AddTreasureToStage();
                    
                }

                if (stage.teleportEntries != null) {
                    foreach (var teleportEntry in stage.teleportEntries) {
                        TileEditorManager.instance.SetTeleport(teleportEntry.teleportIn.ToGridPosition(), teleportEntry.teleportOut.ToGridPosition());
                    }
                }
            } else {
                // When no stage is found, probabilities are reset and then applied again from the
                // current slider weights.
                ProbabilityParametersManager.instance.ResetProbabilities();
                var reset = ProbabilityParametersManager.instance.parameters;
                foreach (var resetPair in reset) {
                    ProbabilityParametersManager.instance.SetProbability(resetPair.Key.id, (int)resetPair.Value.weight.value);
                }
            }

            if (stage != null)
            {
                StageIdHolder.instance.SetIdText(stage.GetGameLevelConfigId(false));
            }
        }

        bool AssertStage()
        {
            // Saving is refused, with an error log and editor feedback, when the grid has a
            // teleport and any tile with a bubble.
            if (TileEditorManager.instance.TeleportTiles.Count > 0) {
                if (TileEditorManager.instance.grid.tiles.Exists(tile => tile.HasBubble())) {
                    Debug.LogError("Cant create stage with bubble and teleport!");
                    TileEditorManager.instance.ErrorFeedback();
                    return false;
                }
            }

            return true;
        }
        
        void Awake()
        {
            instance = this;
        }

        public void OpenStage(string stage)
        {
            
            stageMenu.SelectStage(stage);
            LoadStage(stage);
        }

        /// <summary>
        /// For each stage asset in Resources, this opens the stage, waits until the end of the
        /// frame and then saves. Because each name matches a Resources asset, SaveStage writes each
        /// stage under a fresh numbered name.
        /// </summary>
        public IEnumerator WaitOneFrame()
        {
            var stages = Resources.LoadAll<StageConfig>("Configs/Match3/Stages/");
            foreach (var stage in stages)
            {
                OpenStage(stage.name);
                yield return new WaitForEndOfFrame();
                SaveStage();
            }
        }

        /// <summary>
        /// The loop runs as a coroutine on this MonoBehaviour, so it needs an active instance.
        /// </summary>
        public void ReSaveAllStages()
        {
            StartCoroutine(WaitOneFrame());
        }
    }
}
