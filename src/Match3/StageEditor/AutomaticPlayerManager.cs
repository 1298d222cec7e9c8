/*
 * Unity UI controller that runs the automatic player against the stage open in the editor and
 * shows a running summary. Pressing Run reads the toggles, slider and fields into a RunSettings,
 * saves the stage, and hands the settings to an AutomaticPlayerRunner that Awake adds to the same
 * GameObject. The runner calls UpdateReports after each successful attempt with the number
 * completed so far, or with -1 when it gives up. Each call refreshes the progress bar and rebuilds
 * the whole summary from the runner's output list. One button flips its listener between Run and
 * Abort.
 */
using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Match3.State.Helpers;

namespace Match3.StageEditor
{
    public class AutomaticPlayerManager : MonoBehaviour
    {
        public const string PLAYER_PROFILE_LOAD_PATH = "Configs/Match3/AutomaticPlayer/";
        const string CSV_REPORT_SAVE_DIRECTORY = "CSVReport";
        /// <summary>
        /// A lost attempt counts toward the fuu factor when it collected at least 85% of its
        /// non-drink goal targets.
        /// </summary>
        public const double FUU_FACTOR_THRESHOLD = 0.85;

        /// <summary>
        /// Set in Awake, so if several managers exist the one that woke last is held here.
        /// </summary>
        public static AutomaticPlayerManager instance;

        public AIMatch3Controller AutomaticPlayer;
        public Toggle preGameMoreMoves;
        public Toggle preGameAreaLine;
        public Toggle preGameRainbow;
        public Slider intelligenceSlider;
        public Text runText;
        public Dropdown playerProfiles;
        public Toggle doubleFruitEnabled;
        public Toggle missingFruitEnabled;
        public Toggle tenMoreMoves;
        public InputField movesThreshold;
        public InputField delayedMovesThreshold;
        public InputField missingFruitMinimumProbability;
        public CanvasGroup InteractablePanel;
        public Image ProgressBar;
        public Text ProgressText;
        public Text outputUI;
        public InputField attemps;
        
        /// <summary>
        /// Number of successful attempts the runner has reported; it equals the size of the
        /// runner's output list, since an output is added only for an attempt that finished without
        /// an exception.
        /// </summary>
        int progressCounter = 0;
        List<AutomaticPlayerOutput> automaticPlayerOutputs;

        public AutomaticPlayerProfile currentProfile { get; private set; }

        private AutomaticPlayerRunner runner;

        public Button RunAbortSwitchButton;

        private Coroutine AICoroutine;

        /// <summary>
        /// Used only when building the CSV settings; a run takes its maximum from the slider's
        /// maxValue instead.
        /// </summary>
        private const int MAX_INTELLIGENCE = 20;

        private readonly Color greenPositiveColor = new Color(.45f, .86f, .54f);
        private readonly Color redNegativeColor = new Color(1, .4f, .38f);

        public void UpdateUIWithConfig(StageConfig stageConfig)
        {
	        // With no stage the fields keep whatever they showed before.
	        if (stageConfig == null) 
		        return;
            
            doubleFruitEnabled.isOn = stageConfig.DynamicBalancing.DoubleFruitEnabled;
            missingFruitEnabled.isOn = stageConfig.DynamicBalancing.MissingFruitEnabled;
            movesThreshold.text = stageConfig.DynamicBalancing.MovesThreshold.ToString();
            delayedMovesThreshold.text = stageConfig.DynamicBalancing.DelayedMovesThreshold.ToString();
            missingFruitMinimumProbability.text = stageConfig.DynamicBalancing.MinimumDropProbability.ToString();
        }

        public void AbortAutomaticPlayer()
        {
            runner.StopAutomaticPlayer();
            RunAbortSwitchButton.image.color = greenPositiveColor;
            RunAbortSwitchButton.GetComponentInChildren<Text>().text = "Run";
            // Listeners are removed before the new one is added so the button holds a single
            // handler; otherwise one click would both run and abort.
            RunAbortSwitchButton.onClick.RemoveAllListeners();
            RunAbortSwitchButton.onClick.AddListener(RunAutomaticPlayer);
        }

        public void RunAutomaticPlayer()
        {
            RunAbortSwitchButton.image.color = redNegativeColor;
            RunAbortSwitchButton.GetComponentInChildren<Text>().text = "Abort";
            RunAbortSwitchButton.onClick.RemoveAllListeners();
            RunAbortSwitchButton.onClick.AddListener(AbortAutomaticPlayer);            

            InteractablePanel.interactable = false;
            // The dropdown options were filled in Start from the asset names in this same folder,
            // so the selected text maps back to a loadable profile.
            currentProfile =
                (AutomaticPlayerProfile) Resources.Load(PLAYER_PROFILE_LOAD_PATH + playerProfiles.options[playerProfiles.value].text,
                    typeof(AutomaticPlayerProfile));
                     
            StageSerializerManager.instance.SaveStage();
            StageConfig stage = StageSerializerManager.instance.currentStage;
            // int.Parse throws when the attempts field is empty or not a number.
            int attempts = int.Parse(attemps.text);

            progressCounter = 0;            

            var settings = new RunSettings()
            {
				StageToTest = stage,
				NumberOfAttempts = attempts,
				PlayerProfile = currentProfile,

                EnablePreGameAreaLine = preGameAreaLine.isOn,
				EnablePreGameMoreMoves = preGameMoreMoves.isOn,
				EnablePreGameRainbow = preGameRainbow.isOn,                

                EnableDoubleFruit = doubleFruitEnabled.isOn,
				EnableMissingFruit = missingFruitEnabled.isOn,
                UseMoreMoves = tenMoreMoves.isOn,
                
	            MovesThreshold = 0,
	            DelayedMovesThresold = 0,
	            MinimumDropProbability = 0,

				MaxIntelligence = intelligenceSlider.maxValue,
				Intelligence = intelligenceSlider.value,

				NumberOfMovesToTest = stage.numberOfMoves
            };

            // TryParse writes 0 into the target when the text does not parse, so an invalid entry
            // runs with a threshold of 0.
            int.TryParse(movesThreshold.text, out settings.MovesThreshold);
            int.TryParse(delayedMovesThreshold.text, out settings.DelayedMovesThresold);
            int.TryParse(missingFruitMinimumProbability.text, out settings.MinimumDropProbability);

	        // UpdateReports becomes the runner's progress callback for this run.
	        runner.RunAutomaticPlayer(settings, UpdateReports);
        }

        private void UpdateReports(int progressCounter)
        {
            // -1 is the value the runner passes when it stops after too many failed attempts.
            if(progressCounter == -1)
            {
                ResetUI();
                outputUI.text = "<b>Reached maximum of failed attempts</b>";
                return;
            }

            // Outputs is taken by reference, so the list keeps growing as later attempts finish.
            this.progressCounter = progressCounter;
            automaticPlayerOutputs = runner.Outputs;

            UpdateProgress();
            UIReportOutput();
        }

        private void UpdateProgress()
        {
            int attemps = int.Parse(this.attemps.text);

            // The final callback resets the UI instead of moving the bar.
            if (progressCounter >= attemps)
            {
                ResetUI();
                return;
            }

            // The bar shows one attempt ahead: with 10 attempts, the callback after the 3rd shows
            // 40%.
            float progress = ((float)progressCounter + 1) / (float)attemps;
            ProgressBar.fillAmount = progress;
            ProgressText.text = string.Format("{0:P0}", progress);
        }

        void ResetUI()
        {
            RunAbortSwitchButton.onClick.RemoveAllListeners();
            RunAbortSwitchButton.onClick.AddListener(RunAutomaticPlayer);            
            RunAbortSwitchButton.image.color = greenPositiveColor;
            
            runText.text = "Run";
            InteractablePanel.interactable = true;
        }

        private void UIReportOutput()
        {
            double average = 0;
            int minMoves = 0;

            // The stage's move count separates losses caused by the shuffle limit from losses that
            // simply ran out of moves.
            int stageMoves = StageSerializerManager.instance.currentStage.numberOfMoves;

            int attempts = int.Parse(this.attemps.text);
            int totalAttempts = progressCounter;
            int totalAttemptsWon = automaticPlayerOutputs.Count(attempt => attempt.won == true);

            IEnumerable<AutomaticPlayerOutput> attemptsWon = automaticPlayerOutputs.Where(attempt => attempt.won);
            // Holds every attempt not marked won, including wins that the runner turned into
            // losses for needing extra moves.
            List<AutomaticPlayerOutput> failCollectDrink = automaticPlayerOutputs.Where(attempt => !attempt.won).ToList();


            // With no wins, the average and minimum moves stay at 0.
            if (attemptsWon.Count() > 0)
            {
                average = attemptsWon.Average(attempt => attempt.moves);
                minMoves = automaticPlayerOutputs.Where(attempt => attempt.won).Min(attempt => attempt.moves);
            }
            // Average would throw on an empty list, but this method only runs after a successful
            // attempt has added an output.
            double avgChainReactiveBonuses = automaticPlayerOutputs.Average(attempt => attempt.specialPiecesCreated);
            int totalShuffles = automaticPlayerOutputs.Sum(attempt => attempt.shuffles);
            // Counts lost attempts that reached the shuffle game-over limit while still having
            // moves left on the stage.
            int gameOverShuffles = automaticPlayerOutputs.Count(attemp => attemp.shuffles >= Match3Constants.SHUFFLES_TO_GAMEOVER && !attemp.won && attemp.moves < stageMoves);

            string stringToWrite = outputUI.text;
            // For example 7 wins out of 10 attempts shows 7/10 followed by 0.7 formatted as a
            // percentage with two decimals.
            stringToWrite = "<b>Win: </b>" + attemptsWon.Count() + "/" + totalAttempts + string.Format(" ({0:P2})", (float)attemptsWon.Count() / (float)totalAttempts);
            stringToWrite += "\n<b>Win Avg. Moves: </b>" + Mathf.RoundToInt((float)average);
            stringToWrite += "\n<b>Win Min. Moves: </b>" + minMoves;

            stringToWrite += "\n<b>Avg. Special Pieces: </b>" + Mathf.RoundToInt((float)avgChainReactiveBonuses);
            stringToWrite += "\n<b>Avg. Shuffles: </b>" + string.Format(" ({0:0.00})", (float)totalShuffles / (float)totalAttempts);

            // The loss details appear only once at least one attempt has been lost.
            if (progressCounter - attemptsWon.Count() > 0)
            {
                stringToWrite += "\n<b>Game Over by Shuffle: </b>" + gameOverShuffles + "/" + (progressCounter - attemptsWon.Count()) + string.Format(" ({0:P2})", (float)gameOverShuffles / (float)(totalAttempts - attemptsWon.Count()));
                stringToWrite += "\n<b>Avg. Goals Failed: </b>";

                // Goal names and ids are read from the first output and the goals are indexed by
                // position, which relies on every output listing the same goals in the same order.
                int goalsLenght = automaticPlayerOutputs[0].goals.Count;
                for (int goalIndex = 0; goalIndex < goalsLenght; goalIndex++)
                {
                    string goalName = automaticPlayerOutputs[0].goals[goalIndex].goalName;
                    int goalId = automaticPlayerOutputs[0].goals[goalIndex].GoalId;

                    // For each goal, the collected amount is averaged over the attempts that
                    // missed that goal, while the target is averaged over all attempts; misses of
                    // 12 and 15 against a target of 20 show (13.5/20.0).
                    var failGoalDetails = automaticPlayerOutputs.Where(attempt => attempt.goals[goalIndex].collected < attempt.goals[goalIndex].goal);
                
                    if (failGoalDetails.Count() > 0)
                    {
                        stringToWrite += "\n- " + goalName;                        
                        stringToWrite += " (" + failGoalDetails.Average(attempt => attempt.goals[goalIndex].collected).ToString("F1");
                        stringToWrite += "/" + automaticPlayerOutputs.Average(attempt => attempt.goals[goalIndex].goal).ToString("F1") + ")";
                    }

                    var pieceConfig = Resources.Load<PieceConfig>("Configs/Match3/General/PiecesConfig");
                    // The drink line is attached under the goal whose id matches the juice id from
                    // the pieces config, and only if the first output has a drink goal.
                    if (automaticPlayerOutputs[0].DrinkGoalStatus != null && goalId == pieceConfig.JuiceId)
                    {
                        var failedDrinks = automaticPlayerOutputs.Where(attempt => attempt.DrinkGoalStatus.collected < attempt.DrinkGoalStatus.goal);
                        var collectedDrinksAverage = CalculateCollectedDrinksAverage(failedDrinks);
                        stringToWrite += "\n-" + automaticPlayerOutputs[0].DrinkGoalStatus.goalName + "_collected";
                        stringToWrite += " (" + collectedDrinksAverage;
                        stringToWrite += "/" + automaticPlayerOutputs.Average(attempt => attempt.DrinkGoalStatus.goal) + ")";
                    }
                }
            }
            double totalGoalsToCollect = 0;

            IEnumerable<GoalStatus> goalsList = null;
            // The denominator comes from the first lost attempt's goals, leaving out goals named
            // object_drink_collected or Seahorse, and is used for every lost attempt.
            if (failCollectDrink.Any())
            {
                goalsList = failCollectDrink.ToList()[0].goals;
                goalsList = goalsList.Where(goal => !goal.goalName.Equals("object_drink_collected") && !goal.goalName.Equals("Seahorse"));
                totalGoalsToCollect = goalsList.Sum(goal => goal.goal);
            }

            int fuuTotal = 0;
            int used5Moves = 0;
            int used10Moves = 0;
            foreach (AutomaticPlayerOutput failedAttempt in failCollectDrink)
            {
                IEnumerable<GoalStatus> goalsListFailedAttempt = failedAttempt.goals.Where(goal => !goal.goalName.Equals("object_drink_collected") && !goal.goalName.Equals("Seahorse"));
                // Each goal's contribution is capped at its target so overcollecting one goal
                // cannot cover another: targets 20 and 10 with 25 and 4 collected give 24 of 30,
                // or 0.8, which is under the threshold.
                double goalsCollectedSum = goalsListFailedAttempt.Sum(goal => goal.collected <= goal.goal ? goal.collected : goal.goal);

                if (goalsCollectedSum / totalGoalsToCollect >= FUU_FACTOR_THRESHOLD)
                    fuuTotal++;

                if (tenMoreMoves.isOn)
                {
                    // Only wins reclassified by the runner for exceeding the stage moves are
                    // sorted into buckets: on a 30-move stage, 33 moves used counts as +5 and 37
                    // as +10.
                    if (failedAttempt.WonWithMoreMoves)
                    {
                        int extraMovesUsed = failedAttempt.moves - StageSerializerManager.instance.currentStage.numberOfMoves;
                        if (extraMovesUsed <= 5)
                            used5Moves++;
                        else if (extraMovesUsed > 5)
                            used10Moves++;
                    }
                }
            }
            // Max(1, count) keeps the division defined when nothing was lost, and the percentages
            // then show 0.
            stringToWrite += string.Format("\n<b>Fuu factor:</b> {0:0.00}%", ((double)fuuTotal / (double)Mathf.Max(1, failCollectDrink.Count) * 100));
            if(tenMoreMoves.isOn)
            {
                stringToWrite += string.Format("\n<b>Used +5 moves:</b> {0:0.00}%", ((double)used5Moves / (double)Mathf.Max(1, failCollectDrink.Count) * 100));
                stringToWrite += string.Format("\n<b>Used +10 moves:</b> {0:0.00}%", ((double)used10Moves / (double)Mathf.Max(1, failCollectDrink.Count) * 100));
            }

            outputUI.text = stringToWrite;
        }

        /// <summary>
        /// Each collected value is truncated to an int before summing, and the mean is rounded; two
        /// failed attempts collecting 3 and 4 give 3.5, which rounds to 4.
        /// </summary>
        private int CalculateCollectedDrinksAverage(IEnumerable<AutomaticPlayerOutput> failCollectDrink)
        {
            int totalAttempts = failCollectDrink.Count();

            if (totalAttempts == 0)
                return 0;

            int totalCollectedDrinks = 0;

            foreach (AutomaticPlayerOutput attempt in failCollectDrink)
                totalCollectedDrinks += (int)attempt.DrinkGoalStatus.collected;

            return Mathf.RoundToInt((float)totalCollectedDrinks / totalAttempts);
        }

        /// <summary>
        /// Unlike a run, these settings take double and missing fruit from the stage's own flags
        /// and use the fixed maximum intelligence, and only the latest output is written.
        /// </summary>
        private void CSVReportOutput()
        {
            StageConfig stage = StageSerializerManager.instance.currentStage;
            int movesThreshold = 0;
            int delayedMovesThreshold = 0;
            int missingFruitMinimumProbability = 0;
            int.TryParse(this.movesThreshold.text, out movesThreshold);
            int.TryParse(this.delayedMovesThreshold.text, out delayedMovesThreshold);
            int.TryParse(this.missingFruitMinimumProbability.text, out missingFruitMinimumProbability);
            var settings = new RunSettings()
            {
                StageToTest = stage,
                NumberOfMovesToTest = stage.numberOfMoves,
                PlayerProfile = currentProfile,
                EnableDoubleFruit = stage.HasDoubleFruit(),
                EnableMissingFruit = stage.HasMissingFruit(),
                UseMoreMoves = tenMoreMoves.isOn,
                DelayedMovesThresold = delayedMovesThreshold,
                MovesThreshold = movesThreshold,
                Intelligence = intelligenceSlider.value,
                MaxIntelligence = MAX_INTELLIGENCE,
                MinimumDropProbability = missingFruitMinimumProbability,
            };

            var lastOutput = automaticPlayerOutputs.Last();
            AutomaticPlayerReportHelper.GenerateCSVReport(settings, lastOutput);
        }

        /// <summary>
        /// The runner has to exist and hold the controller prefab before Run is pressed, so it is
        /// created here and not in Start.
        /// </summary>
        private void Awake()
        {
            instance = this;
            runner = gameObject.AddComponent<AutomaticPlayerRunner>();
            runner.AutomaticPlayer = AutomaticPlayer;
        }

        void Start()
        {
            List<string> profiles = new List<string>();
            // Every profile asset in the resource folder becomes a dropdown option named after the
            // asset.
            var profileFiles = Resources.LoadAll<AutomaticPlayerProfile>(PLAYER_PROFILE_LOAD_PATH);

            foreach (var profile in profileFiles)
            {
                profiles.Add(profile.name);
            }
            playerProfiles.AddOptions(profiles);

            RunAbortSwitchButton.onClick.AddListener(RunAutomaticPlayer);          
        }
    }
}
