/*
 * Runs an automatic player over a list of stages chosen in the editor, one stage after another,
 * and appends one summary CSV row per stage. Tiles register through AddStage. Selecting a tile
 * copies its parameters into the shared controls, and listeners set up in InitParameterElements
 * write edits back into the selected tile. RunBatch picks a new output file and starts
 * BatchCoroutine, which drives the single AutomaticPlayerRunner created in Awake. It reduces the
 * runner's outputs with BatchAggregateOutput and passes the result to CSVReport. One button
 * switches between Run and Abort by swapping its click listener.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using Valroren.Utils;

namespace Match3.StageEditor {
    public class BatchAutomaticPlayerManager : MonoBehaviour {
        public static BatchAutomaticPlayerManager instance;
        public InputField NumberOfMovesInput;
        public Text NumberOfMovesLabel;
        public Toggle MissingFruitToggle;
        public Toggle DoubleFruitToggle;
        public InputField DelayMoves;
        public InputField MovesThrehold;
        public InputField NumberOfAttemps;
        public Dropdown PlayerProfiles;
        public Slider IntelligenceSlider;
        public Toggle TenMoreMovesToggle;
        public InputField MinimumProbability;
        public Button RunAndAbortButton;
        public Text RunAndAbortText;
        public AIMatch3Controller AiMatch3ControllerPrefab;
        
        private const int MAX_INTELLIGENCE = 20; // Must be 20. Based on the Unity's Slider value (0-20)
        /// <summary>
        /// Chosen by RunBatch before the coroutine starts, so every CSVReport call in that batch
        /// appends to this one file.
        /// </summary>
        private string batchOutputFilePath;
        public BatchStageList BatchStageList;

        private List<BatchSelectedStage> chosenStages;
        private List<Selectable> parameterElements;
        /// <summary>
        /// A single runner is shared by all stages, and stages run strictly one at a time. Its
        /// Outputs therefore belong to the stage that just finished when the callback reads them.
        /// </summary>
        private AutomaticPlayerRunner runner;
        private readonly Color abortButtonColor = new Color(255f / 255f, 102f / 255f, 97f / 255f);
        private readonly Color runButtonColor = new Color(114f / 255f, 219f / 255f, 138f / 255f);
        public const string PLAYER_PROFILE_LOAD_PATH = "Configs/Match3/AutomaticPlayer/";
        private const string CSV_REPORT_SAVE_DIRECTORY = "CSVReport";

        /// <summary>
        /// Clears the previous tile's highlight, then highlights the new one. The field is assigned
        /// before UpdateStageUI runs because the values UpdateStageUI sets fire listeners that
        /// write into SelectedStage, and those writes must land on the new stage. Null disables
        /// every parameter control.
        /// </summary>
        public BatchSelectedStage SelectedStage {
            get {
                return selectedStage;
            }
            set {
                if (selectedStage != null) {
                    selectedStage.ResetState();
                }

                if (value != null) {
                    value.SetSelected();
                }

                selectedStage = value;
                UpdateStageUI();
            }
        }

        private BatchSelectedStage selectedStage;

        /// <summary>
        /// Called from each tile's Start. It enables Run once the list is non-empty and clears the
        /// progress and colour of every tile.
        /// </summary>
        public void AddStage(BatchSelectedStage stage) {
            chosenStages.Add(stage);
            UpdateRunButtonState();

            ResetSelectedStages();
        }

        /// <summary>
        /// Clears the selection no matter which stage was removed.
        /// </summary>
        public void RemoveStage(BatchSelectedStage stage) {
            chosenStages.Remove(stage);
            SelectedStage = null;
            UpdateRunButtonState();

            ResetSelectedStages();
        }

        public void RemoveAllStages() {
            chosenStages.RemoveRange(0, chosenStages.Count);
            SelectedStage = null;
            UpdateRunButtonState();

            ResetSelectedStages();
        }

        /// <summary>
        /// The panel lock receives false while a batch runs and true again when the batch ends or
        /// is aborted.
        /// </summary>
        public void RunBatch() {
            batchOutputFilePath = GetNewFilePath();

            ResetSelectedStages();
            StartCoroutine(BatchCoroutine());
            EnableAbortButton();
            this.BatchStageList.SetPanelLock(false);
        }

        /// <summary>
        /// StopAllCoroutines ends BatchCoroutine and the per-stage coroutines started on this
        /// component. Remaining stages are skipped and write no row, and tiles keep whatever
        /// progress they had reached.
        /// </summary>
        public void AbortBatch() {
            runner.StopAutomaticPlayer();
            StopAllCoroutines();
            EnableRunButton();
            this.BatchStageList.SetPanelLock(true);
        }

        /// <summary>
        /// Builds CSVReport/out_NAME_N.csv. NAME is the loaded batch file name with ".csv" removed,
        /// or "new" when that name is empty, and N is the first count with no existing file.
        /// Example: loading "easy.csv" while out_easy_0.csv exists gives out_easy_1.csv. The path
        /// is relative to the working directory.
        /// </summary>
        private string GetNewFilePath() {
            int runCount = 0;
            string outputFileName = !string.IsNullOrEmpty(this.BatchStageList.BatchToLoadFileName.text) ? this.BatchStageList.BatchToLoadFileName.text.Replace(".csv", string.Empty) : "new";
            string outputName = "out_" + outputFileName + "_" + runCount;

            if(!Directory.Exists(CSV_REPORT_SAVE_DIRECTORY)) {
                Directory.CreateDirectory(CSV_REPORT_SAVE_DIRECTORY);
            }
            string outputPath = CSV_REPORT_SAVE_DIRECTORY + Path.DirectorySeparatorChar + outputName + ".csv";

            while(File.Exists(outputPath)) {
                runCount++;
                outputName = "out_" + outputFileName + "_" + runCount;
                outputPath = CSV_REPORT_SAVE_DIRECTORY + Path.DirectorySeparatorChar + outputName + ".csv";
            }

            return outputPath;
        }

        /// <summary>
        /// Each yield waits for RunAutomaticPlayer, which in turn waits for the runner, so stages
        /// never overlap. EnableAbortButton has disabled the delete buttons, so tiles cannot change
        /// the list while the index loop walks it.
        /// </summary>
        IEnumerator BatchCoroutine() {
            chosenStages.ForEach((stage) => {
                stage.ResetState();
            });

            for(int i = 0; i < chosenStages.Count; i++) {
                yield return StartCoroutine(RunAutomaticPlayer(chosenStages[i]));
            }

            EnableRunButton();
            SetSelectedStagesInteractable(true);
            this.BatchStageList.SetPanelLock(true);
        }

        IEnumerator RunAutomaticPlayer(BatchSelectedStage stage) {
            // Looks the profile up by the tile's profile name; Resources.Load returns null when no
            // asset matches.
            AutomaticPlayerProfile profile = (AutomaticPlayerProfile) Resources.Load(PLAYER_PROFILE_LOAD_PATH + stage.PlayerProfile, typeof(AutomaticPlayerProfile));

            RunSettings settings = new RunSettings();
            settings.StageToTest = stage.StageConfig;
            settings.NumberOfMovesToTest = stage.NumberOfMoves;
            settings.NumberOfAttempts = stage.NumberofAttempts;
            settings.PlayerProfile = profile;
            settings.EnableDoubleFruit = stage.DoubleFruit;
            settings.EnableMissingFruit = stage.MissingFruit;
            settings.UseMoreMoves = stage.TenMoreMoves;
            settings.DelayedMovesThresold = stage.DelayMoves;
            settings.MovesThreshold = stage.ThresholdMoves;
            settings.Intelligence = stage.IntelligenceSliderValue;
            settings.MaxIntelligence = MAX_INTELLIGENCE;
            settings.MinimumDropProbability = stage.MinimumProbability;

            // Runs when the attempts end. A null exception means success: the outputs are
            // aggregated and appended as one row. Otherwise the error is logged, the tile turns
            // red through UpdateStatus(-1), and no row is written.
            void callback(System.Exception exception) {
                if (exception == null) {
                    BatchAttemptRunOutput output = BatchAggregateOutput(runner, settings);
                    CSVReport(output);
                }
                else {
                    FendaDex.FenleLix.LogError(exception.ToString());
                    stage.UpdateStatus(-1);
                }
            }

            // stage.UpdateStatus receives progress. Yielding here stops BatchCoroutine from
            // starting the next stage early.
            yield return CoroutineUtils.StartThrowingCoroutine(this, runner.RunAllAttempts(settings, stage.UpdateStatus), callback);
        }

        /// <summary>
        /// Example with 10 attempts, 6 wins and 4 losses, 3 of which reached 85% of the counted
        /// goals: WinRate is 0.6 and FuuFactor is 0.75. WinRate divides by the requested attempt
        /// count, not by the number of outputs.
        /// </summary>
        BatchAttemptRunOutput BatchAggregateOutput(AutomaticPlayerRunner runner, RunSettings settings) {

            StageConfig stage = settings.StageToTest;
            List<AutomaticPlayerOutput> outputs = runner.Outputs;

            // Variables to store relevent output info
            double wonCount = outputs.Count(output => output.won);
            double lossCount = outputs.Count(output => !output.won);
            double wonWithFiveMoresCount = 0;
            double wonWithTenMoresCount = 0;
            double fuuFactorCount = 0;
            double totalMovesCount = 0;
            int minimumWinMoves = int.MaxValue;

            foreach(AutomaticPlayerOutput output in runner.Outputs) {
                // Moves used beyond the stage's own count. Example: target 20 with 24 moves used
                // gives 4, so a win with more moves lands in the +5 bucket. Anything above 5 goes
                // to the +10 bucket.
                int movesUsed = output.moves - settings.StageToTest.numberOfMoves;
                if (output.WonWithMoreMoves && movesUsed <= 5) {
                    wonWithFiveMoresCount++; // Used five more moves without goals fully achieved
                }
                else if (output.WonWithMoreMoves) {
                    wonWithTenMoresCount++; // Used ten more moves without goals fully achieved
                }

                // Two goal names are excluded. Each goal's collected count is capped at its
                // target, so overshooting one goal cannot make up for another. If the remaining
                // targets sum to 0, the ratio is NaN and the attempt is never counted.
                var relevantOutputGoals = output.goals.Where(goal => !goal.goalName.Equals("object_drink_collected") && !goal.goalName.Equals("Seahorse"));
                double totalGoalCount = relevantOutputGoals.Sum(goal => goal.goal);
                double totalCollectedGoalCount = relevantOutputGoals.Sum(goal => goal.collected > goal.goal ? goal.goal : goal.collected);

                if (!output.won && (totalCollectedGoalCount / totalGoalCount) >= 0.85) {
                    fuuFactorCount++; // Fuu Factor only counts when did not win
                }

                // Only wins feed the average and the minimum. The int.MaxValue starting value
                // becomes 0 in the report when nothing was won.
                if (output.won) {
                    totalMovesCount += output.moves;
                    if (output.moves < minimumWinMoves) minimumWinMoves = output.moves;
                }

                AutomaticPlayerReportHelper.GenerateCSVReport(settings, output);
            }

            BatchAttemptRunOutput report = new BatchAttemptRunOutput {
                StageName = stage.name,
                StageHash = stage.GetStageHash(),
                StageTargetMoves = stage.numberOfMoves,
                MovesTested = settings.NumberOfMovesToTest,
                NumberOfAttempts = settings.NumberOfAttempts,
                BotProfile = settings.PlayerProfile,
                BotIntelligence = settings.Intelligence,
                DoubleFruitEnabled = settings.EnableDoubleFruit,
                MissingFruitEnabled = settings.EnableMissingFruit,
                UseTenMoreMoves = settings.UseMoreMoves,
                MovesThreshold = settings.MovesThreshold,
                DelayedMovesThreshold = settings.DelayedMovesThresold,
                MissingFruitMinimumProbability = settings.MinimumDropProbability,
                WinRate = wonCount / settings.NumberOfAttempts,
                MinimumWinMoves = minimumWinMoves == int.MaxValue ? 0 : minimumWinMoves,
                FuuFactor = lossCount > 0 ? fuuFactorCount / lossCount : 0,
                UsedFiveMoreMovesPercentage = settings.UseMoreMoves ? wonWithFiveMoresCount / lossCount : 0,
                UsedTenMoreMovesPercentage = settings.UseMoreMoves ? wonWithTenMoresCount / lossCount : 0,
                WinAverageMoves = (wonCount > 0) ? totalMovesCount / wonCount : 0
            };

            return report;
        }

        /// <summary>
        /// Existence is checked before the StreamWriter opens the file in append mode, since
        /// opening creates it; the header is written only for a new file. The culture is switched
        /// to invariant so doubles print with a dot, not a comma that would split a column, and is
        /// restored after closing. Booleans print as True or False.
        /// </summary>
        public void CSVReport(BatchAttemptRunOutput output) {
            bool exists = File.Exists(batchOutputFilePath);
            StreamWriter file = new StreamWriter(batchOutputFilePath, true);
            var previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            if (!exists) {
                file.Write("Stage Name, Stage Original Hash, Bot Profile, Bot Intelligence, Number of Attempts, Target Moves," +
                    " Tested Moves, Double Fruit On, Missing Fruit On, Moves Threshold, Tolerated Delayed Moves, Missing Fruit Minimum Probability," +
                    " Use 10 More Moves, Win Rate, Avg. Win Moves Used, Win Min. Moves, Fuu Factor, Used +5, Used +10\n");
            }

            file.Write(output.StageName + ",");
            file.Write(output.StageHash + ",");
            file.Write(output.BotProfile.name + ",");
            file.Write(output.BotIntelligence + ",");
            file.Write(output.NumberOfAttempts + ",");
            file.Write(output.StageTargetMoves + ",");
            file.Write(output.MovesTested + ",");
            file.Write(output.DoubleFruitEnabled + ",");
            file.Write(output.MissingFruitEnabled + ",");
            file.Write(output.MovesThreshold + ",");
            file.Write(output.DelayedMovesThreshold + ",");
            file.Write(output.MissingFruitMinimumProbability + ",");
            file.Write(output.UseTenMoreMoves + ",");
            file.Write(output.WinRate + ",");
            file.Write(output.WinAverageMoves + ",");
            file.Write(output.MinimumWinMoves + ",");
            file.Write(output.FuuFactor + ",");
            file.Write(output.UsedFiveMoreMovesPercentage + ",");
            file.Write(output.UsedTenMoreMovesPercentage + "\n");

            file.Close();
            System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
        }

        private void ResetSelectedStages() {
            foreach(BatchSelectedStage stage in chosenStages) {
                stage.ResetState();
            }
        }

        private void SetSelectedStagesInteractable(bool unlock) {
            foreach(BatchSelectedStage stage in chosenStages) {
                stage.SetInteractable(unlock);
            }
        }

        /// <summary>
        /// RemoveAllListeners drops the earlier runtime handler, so the button calls either
        /// RunBatch or AbortBatch, never both.
        /// </summary>
        private void EnableRunButton() {
            RunAndAbortButton.onClick.RemoveAllListeners();
            RunAndAbortButton.onClick.AddListener(RunBatch);
            RunAndAbortButton.image.color = runButtonColor;
            RunAndAbortText.text = "Run";

            SetSelectedStagesInteractable(true);
        }

        private void EnableAbortButton() {
            RunAndAbortButton.onClick.RemoveAllListeners();
            RunAndAbortButton.onClick.AddListener(AbortBatch);
            RunAndAbortButton.image.color = abortButtonColor;
            RunAndAbortText.text = "Abort";

            SetSelectedStagesInteractable(false);
        }

        private void UpdateRunButtonState() {
            RunAndAbortButton.interactable = chosenStages.Count > 0;
        }

        /// <summary>
        /// With nothing selected, every control is disabled and keeps its last values. The label
        /// shows the stage's own move count; the input shows the count to test. Some of these
        /// assignments fire change listeners, which write equal values back into the selected tile.
        /// </summary>
        private void UpdateStageUI() {
            bool canUpdate = selectedStage != null;

            foreach(Selectable element in parameterElements) {
                element.interactable = canUpdate;
            }

            if (!canUpdate) return;
            NumberOfMovesLabel.text = selectedStage.StageConfig.numberOfMoves.ToString();
            NumberOfMovesInput.text = selectedStage.NumberOfMoves.ToString();
            MissingFruitToggle.isOn = selectedStage.MissingFruit;
            DoubleFruitToggle.isOn = selectedStage.DoubleFruit;
            DelayMoves.text = selectedStage.DelayMoves.ToString();
            MovesThrehold.text = selectedStage.ThresholdMoves.ToString();
            NumberOfAttemps.text = selectedStage.NumberofAttempts.ToString();

            // FindIndex returns -1 when the tile's profile name is not among the options.
            int dropdownIndex = PlayerProfiles.options.FindIndex((option) => option.text == selectedStage.PlayerProfile);
            PlayerProfiles.value = dropdownIndex;
            IntelligenceSlider.value = selectedStage.IntelligenceSliderValue;
            TenMoreMovesToggle.isOn = selectedStage.TenMoreMoves;
            MinimumProbability.text = selectedStage.MinimumProbability.ToString();
        }

        /// <summary>
        /// int.TryParse stores 0 when the text is not a number. Moves to test is parsed on every
        /// change; the other fields are parsed only when editing ends.
        /// </summary>
        private void InitParameterElements() {
            parameterElements = new List<Selectable>();
            parameterElements.Add(MissingFruitToggle);
            parameterElements.Add(MovesThrehold);
            parameterElements.Add(DelayMoves);
            parameterElements.Add(DoubleFruitToggle);
            parameterElements.Add(NumberOfAttemps);
            parameterElements.Add(PlayerProfiles);
            parameterElements.Add(IntelligenceSlider);
            parameterElements.Add(TenMoreMovesToggle);
            parameterElements.Add(MinimumProbability);
            parameterElements.Add(NumberOfMovesInput);

            NumberOfMovesInput.onValueChanged.AddListener((string a) => {
                int.TryParse(NumberOfMovesInput.text, out SelectedStage.NumberOfMoves);
            });
            MissingFruitToggle.onValueChanged.AddListener((bool a) => {
                SelectedStage.MissingFruit = MissingFruitToggle.isOn;
            });
            DoubleFruitToggle.onValueChanged.AddListener((bool a) => {
                SelectedStage.DoubleFruit = DoubleFruitToggle.isOn;
            });
            MovesThrehold.onEndEdit.AddListener((string a) => {
                int.TryParse(MovesThrehold.text, out SelectedStage.ThresholdMoves);
            });
            DelayMoves.onEndEdit.AddListener((string a) => {
                int.TryParse(DelayMoves.text, out SelectedStage.DelayMoves);
            });
            NumberOfAttemps.onEndEdit.AddListener((string a) => {
                int.TryParse(NumberOfAttemps.text, out SelectedStage.NumberofAttempts);
            });
            // This is the only listener that checks for null. The default selection made below
            // happens while no stage is selected, and changing the value can fire this handler.
            PlayerProfiles.onValueChanged.AddListener((int a) => {
                if(SelectedStage != null) {
                    SelectedStage.PlayerProfile = PlayerProfiles.captionText.text;
                }
            });
            IntelligenceSlider.onValueChanged.AddListener((float a) => {
                SelectedStage.IntelligenceSliderValue = IntelligenceSlider.value;
                SelectedStage.MaxIntelligenceSlideValue = IntelligenceSlider.maxValue;
            });
            TenMoreMovesToggle.onValueChanged.AddListener((bool a) => {
                SelectedStage.TenMoreMoves = TenMoreMovesToggle.isOn;
            });
            MinimumProbability.onEndEdit.AddListener((string a) => {
                int.TryParse(MinimumProbability.text, out SelectedStage.MinimumProbability);
            });
            RunAndAbortButton.onClick.AddListener(RunBatch);

            // Lists every profile asset under the load path and preselects "Generalist", the same
            // name BatchSelectedStage uses as its default.
            List<string> profileNames = new List<string>();
            Object[] profilesFound = Resources.LoadAll(PLAYER_PROFILE_LOAD_PATH, typeof(AutomaticPlayerProfile));
            for (int i = 0; i < profilesFound.Length; i++) {
                profileNames.Add(profilesFound[i].name);
            }
            PlayerProfiles.AddOptions(profileNames);
            PlayerProfiles.value = PlayerProfiles.options.FindIndex(option => option.text == "Generalist");

            RunAndAbortButton.image.color = runButtonColor;
            RunAndAbortText.text="Run";

            UpdateStageUI();
            UpdateRunButtonState();
        }

        /// <summary>
        /// Unity runs Awake before Start, so instance and chosenStages exist before tiles call
        /// AddStage from their Start.
        /// </summary>
        void Awake() {
            instance = this;
            chosenStages = new List<BatchSelectedStage>();
            runner = gameObject.AddComponent<AutomaticPlayerRunner>();
            runner.AutomaticPlayer = this.AiMatch3ControllerPrefab;
            InitParameterElements();
        }
    }
}
