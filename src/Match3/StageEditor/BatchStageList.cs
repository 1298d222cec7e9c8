/*
 * Builds the batch-test stage picker. Every StageConfig under Resources becomes a clickable tile,
 * and clicking one adds an editable copy to the chosen panel. The chosen list can be written to a
 * CSV file in a relative SavedBatches folder and read back. A dropdown lists those files after a
 * leading "New" entry. Saving refreshes the dropdown and selects the written file, and the
 * dropdown's change event rebuilds the chosen panel from the file named in BatchToLoadFileName.
 * Awake does the first load and wires the search field and dropdown, so the serialized references
 * must be set before it runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Match3.StageEditor;
using FendaDex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Match3.StageEditor
{
    public class BatchStageList : MonoBehaviour
    {
        public BatchAutomaticPlayerManager BatchManager;
        public GameObject TileStagePrefab;
        public GameObject TileStageSelectedPrefab;
        public CanvasGroup CollectPanel;
        /// <summary>
        /// Parent of the chosen-stage tiles: saving reads the BatchSelectedStage children from
        /// here, and loading clears this panel and refills it.
        /// </summary>
        public Transform CollectPanelChoosen;
        public InputField SearchField;
        /// <summary>
        /// Its text, not the dropdown index, decides which file LoadBatch reads and whether
        /// SaveCurrentBatch overwrites a file; the literal "New" means no file.
        /// </summary>
        public Text BatchToLoadFileName;
        public Dropdown SavedBatchesDropdown;
        /// <summary>
        /// Relative path, so it resolves against the process working directory rather than
        /// persistentDataPath.
        /// </summary>
        private const string SAVED_BATCHES_DIRECTORY = "SavedBatches";

        /// <summary>
        /// Catalogue tiles kept so FilterStages can show or hide them; null until LoadStages runs.
        /// </summary>
        private List<GameObject> stages;

        public void LoadStages()
        {
            var allStages = Resources.LoadAll<StageConfig>("Configs/Match3/Stages/");

            Directory.CreateDirectory(Application.persistentDataPath + "/Stages/");
            var arquivos = Directory.GetFiles(Application.persistentDataPath + "/Stages/", "*.json", SearchOption.TopDirectoryOnly).Select(f => Path.GetFileName(f).Split('.')[0]).ToArray();

            stages = new List<GameObject>();
            foreach (var stage in allStages)
            {
                var go = TPApp.InstanceManager.Instantiate(TileStagePrefab, CollectPanel.transform, false);
                go.GetComponentInChildren<Text>().text = stage.name;
                go.name = stage.name;
                // The lambda captures the foreach variable, which C# 5 and later gives a fresh
                // copy per iteration, so each tile selects its own config.
                go.GetComponent<Button>().onClick.AddListener(() => { this.StageSelected(stage); });
                stages.Add(go);
            }

            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Every click adds a new tile, so the same stage can appear several times in a batch.
        /// Moves and dynamic-balancing values come from the config, while attempts, intelligence,
        /// profile and the ten-more-moves flag keep the prefab's values.
        /// </summary>
        public void StageSelected(StageConfig stage)
        {
            BatchSelectedStage stageObject = TPApp.InstanceManager.InstantiateAs<BatchSelectedStage>(TileStageSelectedPrefab, CollectPanelChoosen, false);
            stageObject.StageConfig = stage;
            stageObject.NumberOfMoves = stage.numberOfMoves;
            stageObject.GetComponentInChildren<Text>().text = stage.name;

            stageObject.DelayMoves = stage.DynamicBalancing.DelayedMovesThreshold;
            stageObject.DoubleFruit = stage.DynamicBalancing.DoubleFruitEnabled;
            stageObject.MissingFruit = stage.DynamicBalancing.MissingFruitEnabled;
            stageObject.ThresholdMoves = stage.DynamicBalancing.MovesThreshold;
            stageObject.MinimumProbability = stage.DynamicBalancing.MinimumDropProbability;

            Canvas.ForceUpdateCanvases();
        }

        public void SetPanelLock(bool state)
        {
            CollectPanel.interactable = state;
        }

        void FilterStages(string filter)
        {
            foreach (var stage in stages)
            {
                // Contains is a case-sensitive substring match, so the filter "stage" hides
                // "Stage_01"; an empty filter shows every tile.
                stage.SetActive(stage.name.Contains(filter));
            }
        }

        private void Awake()
        {
            LoadStages();
            Canvas.ForceUpdateCanvases();
            // Wired after LoadStages because FilterStages walks the stages list that LoadStages
            // creates.
            SearchField.onValueChanged.AddListener(FilterStages);
            LoadSavedBatches();
            SavedBatchesDropdown.onValueChanged.AddListener(LoadBatch);
        }

        private void OnDestroy()
        {
            SavedBatchesDropdown.onValueChanged.RemoveAllListeners();
        }

        /// <summary>
        /// Probes saved_batch_0.csv, saved_batch_1.csv and so on, and returns the first name that
        /// does not exist. With 0 and 2 present it returns SavedBatches/saved_batch_1.csv, so gaps
        /// are reused.
        /// </summary>
        private string GetNewFilePath()
        {
            var attempt = 0;
            var fileName = "saved_batch_" + attempt;

            if (!Directory.Exists(SAVED_BATCHES_DIRECTORY))
            {
                Directory.CreateDirectory(SAVED_BATCHES_DIRECTORY);
            }

            var filePath = SAVED_BATCHES_DIRECTORY + Path.DirectorySeparatorChar + fileName + ".csv";
            while (File.Exists(filePath))
            {
                attempt++;
                fileName = "saved_batch_" + attempt;
                filePath = SAVED_BATCHES_DIRECTORY + Path.DirectorySeparatorChar + fileName + ".csv";
            }

            return filePath;
        }

        /// <summary>
        /// Index 0 is always "New", and files follow in Directory.GetFiles order with the folder
        /// prefix removed, matching the names SaveCurrentBatch and LoadBatch rebuild paths from.
        /// When the folder is missing, the dropdown is left as it is.
        /// </summary>
        private void LoadSavedBatches()
        {
            if (Directory.Exists(SAVED_BATCHES_DIRECTORY))
            {
                SavedBatchesDropdown.ClearOptions();
                var allBatchFiles = Directory.GetFiles(SAVED_BATCHES_DIRECTORY);
                var dropdownSavedBatchesOptions = new List<string>();
                dropdownSavedBatchesOptions.Add("New");
                foreach (var filePath in allBatchFiles)
                {
                    var fileName = filePath.Replace(SAVED_BATCHES_DIRECTORY + Path.DirectorySeparatorChar, string.Empty);
                    dropdownSavedBatchesOptions.Add(fileName);
                }

                SavedBatchesDropdown.AddOptions(dropdownSavedBatchesOptions);
            }
        }

        /// <summary>
        /// Picks the first option whose text matches exactly and leaves the selection alone if none
        /// does. Changing the index fires onValueChanged and so runs LoadBatch.
        /// </summary>
        public void SelectBatchInDropdown(string batchFilename)
        {
            for (var i = 0; i < SavedBatchesDropdown.options.Count; i++)
            {
                Dropdown.OptionData option = SavedBatchesDropdown.options[i];
                if (option.text.Equals(batchFilename))
                {
                    SavedBatchesDropdown.value = i;
                    break;
                }
            }
        }

        public void SaveCurrentBatch()
        {
            if (!Directory.Exists(SAVED_BATCHES_DIRECTORY))
            {
                Directory.CreateDirectory(SAVED_BATCHES_DIRECTORY);
            }

            // A fresh name is computed first and kept only when the caption reads "New"; otherwise
            // the selected file is rewritten in place.
            var path = GetNewFilePath();
            if (!BatchToLoadFileName.text.Equals("New"))
            {
                path = SAVED_BATCHES_DIRECTORY + Path.DirectorySeparatorChar + BatchToLoadFileName.text;
            }
            
            if (File.Exists(path))
            {
                // The writer below opens in append mode, so without this delete the new rows would
                // follow the old ones.
                File.Delete(path);
            }
            
            var writer = new StreamWriter(path, true);
            // Column order here is what LoadStageTile reads by index. Original number of moves
            // (column 2) is written for reference and ignored on load.
            writer.Write("Stage name, Number of attempts, Original number of moves, Number of moves to test, Player inteligence, Player profile, " +
                         "Double fruit, Missing fruit, 10 more moves, Moves threshold, Delayed moves, Min spawn prob\n");
            // Returns tiles in hierarchy order and skips inactive ones by default, so the file
            // keeps the panel order.
            var stages = CollectPanelChoosen.GetComponentsInChildren(typeof(BatchSelectedStage));
            foreach (var selectedStage in stages)
            {
                var stage = (BatchSelectedStage) selectedStage;
                writer.Write(stage.StageConfig.name + ", ");
                writer.Write(stage.NumberofAttempts + ", ");
                writer.Write(stage.StageConfig.numberOfMoves + ", ");
                writer.Write(stage.NumberOfMoves + ", ");
                // Invariant culture keeps a dot as the decimal separator; a comma would split the
                // field when the row is loaded.
                writer.Write(stage.IntelligenceSliderValue.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", ");
                writer.Write(stage.PlayerProfile + ", ");
                // Booleans are written as True or False, which bool.TryParse reads back.
                writer.Write(stage.DoubleFruit + ", ");
                writer.Write(stage.MissingFruit + ", ");
                writer.Write(stage.TenMoreMoves + ", ");
                writer.Write(stage.ThresholdMoves + ", ");
                writer.Write(stage.DelayMoves + ", ");
                writer.Write(stage.MinimumProbability + "\n");

            }

            // Close flushes the buffered text before the dropdown is rebuilt and the file may be
            // read again.
            writer.Close();
            LoadSavedBatches();
            // If this changes the index, LoadBatch runs and rebuilds the panel from the file just
            // written.
            SelectBatchInDropdown(path.Replace(SAVED_BATCHES_DIRECTORY + Path.DirectorySeparatorChar, string.Empty));
        }

        /// <summary>
        /// Clears the chosen panel and the manager's stages first, so choosing "New" leaves an
        /// empty batch. Destroy is deferred to the end of the frame, so old tiles still exist while
        /// new ones are added.
        /// </summary>
        public void LoadBatch(int value)
        {
            foreach (Transform batchStageObj in CollectPanelChoosen.transform)
            {
                Destroy(batchStageObj.gameObject);
            }
            
            BatchManager.RemoveAllStages();
            
            var path = string.Empty;
            if (BatchToLoadFileName.text.Equals("New"))
            {
                return;
            }
            
            // The path is rebuilt from the caption text, so that text must equal a file name in
            // the folder.
            path = SAVED_BATCHES_DIRECTORY + Path.DirectorySeparatorChar + BatchToLoadFileName.text;
            
            var loadLines = File.ReadAllLines(path);
            var lines = new List<string>(loadLines);

            // A zero-line file has no header to skip and is reported instead.
            if (lines.Count <= 0)
            {
                FenleLix.LogError($"BatchStageList: Empty file");
                return;
            }
            
            // skip file header
            lines.RemoveAt(0);
            foreach (var line in lines)
            {
                LoadStageTile(line);
            }
        }

        /// <summary>
        /// Expects at least twelve comma-separated fields in SaveCurrentBatch's order. Every parse
        /// runs and the results are ANDed, so one bad field rejects the whole row with a single
        /// error. Fields after ", " keep a leading space, which the int, float and bool parsers
        /// accept; the profile is trimmed below. Example: "Stage_01, 3, 20, 25, 0.5, Casual, True,
        /// False, False, 5, 2, 10" gives 3 attempts, 25 moves, intelligence 0.5 and profile
        /// "Casual", and 20 is skipped.
        /// </summary>
        private void LoadStageTile(string csvLine)
        {
            var props = csvLine.Split(',');
            var name = props[0];

            var attempt = 0;
            var moves = 0;
            var intelligence = 0f;
            var playerProfile = string.Empty;
            var doubleFruit = false;
            var missingFruit = false;
            var tenMore = false;
            var thresholdMoves = 0;
            var delayMoves = 0;
            var minimumProbability = 0;
            
            var valid = true;
            valid &= int.TryParse(props[1], out attempt);
            valid &= int.TryParse(props[3], out moves);
            valid &= float.TryParse(props[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out intelligence);
            playerProfile = props[5];
            valid &= bool.TryParse(props[6], out doubleFruit);
            valid &= bool.TryParse(props[7], out missingFruit);
            valid &= bool.TryParse(props[8], out tenMore);
            valid &= int.TryParse(props[9], out thresholdMoves);
            valid &= int.TryParse(props[10], out delayMoves);
            valid &= int.TryParse(props[11], out minimumProbability);
            
            if (!valid)
            {
                FenleLix.LogError("Error parsing stage test in batch! Stage " + name + " contains error in batch config!");
                return;
            }
            
            // The name must match a StageConfig asset under Resources; a missing asset logs an
            // error and skips only this row.
            var stage = Resources.Load<StageConfig>("Configs/Match3/Stages/" + name);
            if (!stage)
            {
                FenleLix.LogError("Error loading stage config in batch! Stage: " + name);
                return;
            }
            
            BatchSelectedStage stageObject = TPApp.InstanceManager.InstantiateAs<BatchSelectedStage>(TileStageSelectedPrefab, CollectPanelChoosen, false);
            stageObject.GetComponentInChildren<Text>().text = name;
            stageObject.StageConfig = stage;
            stageObject.NumberofAttempts = attempt;
            stageObject.NumberOfMoves = moves;
            stageObject.IntelligenceSliderValue = intelligence;
            stageObject.PlayerProfile = playerProfile.Trim();
            stageObject.DoubleFruit = doubleFruit;
            stageObject.MissingFruit = missingFruit;
            stageObject.TenMoreMoves = tenMore;
            stageObject.ThresholdMoves = thresholdMoves;
            stageObject.DelayMoves = delayMoves;
            stageObject.MinimumProbability = minimumProbability;
        }
    }
}
