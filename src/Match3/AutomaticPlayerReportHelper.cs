/*
 * Appends one CSV row describing a single automatic-player attempt to a per-stage file inside a
 * CSVReport folder, creating the folder and the header line on first use. The row mixes the run
 * settings with the attempt's first two goals and its drink goal. Goals that are absent are
 * replaced by a new GoalStatus so every row keeps the same columns. The thread culture is switched
 * to invariant while writing and restored afterwards.
 */
using System.IO;
using UnityEngine;

namespace Match3
{
    public class AutomaticPlayerReportHelper
    {
        const string CSV_REPORT_SAVE_DIRECTORY = "CSVReport";

        public static void GenerateCSVReport(Match3.StageEditor.RunSettings settings, Match3.StageEditor.AutomaticPlayerOutput output)
        {
            if (!Directory.Exists(CSV_REPORT_SAVE_DIRECTORY))
            {
                Directory.CreateDirectory(CSV_REPORT_SAVE_DIRECTORY);
            }

            var stageToTest = settings.StageToTest;

            string stageName = stageToTest.name;
            // The file name comes from the stage asset's name, so every run of the same stage
            // appends to the same file.
            string filePath = CSV_REPORT_SAVE_DIRECTORY + Path.DirectorySeparatorChar + stageName + ".csv";
            // Existence must be checked before the StreamWriter is built, because opening it in
            // append mode creates the file and the header test would then always be false.
            bool fileExists = File.Exists(filePath);
            StreamWriter sw = new StreamWriter(filePath, true);
            // Values are concatenated through ToString, which follows the current culture; under
            // the invariant culture a double such as 0.5 cannot come out as "0,5" and split into
            // two CSV columns.
            var previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            if (!fileExists)
                sw.Write("Bot Profile, Bot Intelligence, Target Moves, Tested Moves, Double Fruit On, Missing Fruit On, Moves Threshold, Tolerated Delayed Moves, Missing Fruit Minimum Probability, Use 10 More Moves, Objective 1 Goal, Objective 1 Collected, Objective 1 Distance to Goal, Objective 2 Goal, Objective 2 Collected, Objective 2 Distance to Goal, Drink Goal, Drink Collected,Won, Moves Used, Moves Left\n");

            var attemptResult = output;
            // An attempt with fewer than two goals still gets two goal column groups, filled from
            // a new GoalStatus.
            var goal1 = attemptResult.goals.Count < 1 ? new GoalStatus() : attemptResult.goals[0];
            var goal2 = attemptResult.goals.Count < 2 ? new GoalStatus() : attemptResult.goals[1];
            double drinkGoal = attemptResult.DrinkGoalStatus == null ? 0 : attemptResult.DrinkGoalStatus.goal;
            double drinkCollected = attemptResult.DrinkGoalStatus == null ? 0 : attemptResult.DrinkGoalStatus.collected;
            // Distance is target minus collected, so a goal of 30 with 24 collected gives 6;
            // collecting more than the target makes it negative.
            double goal1Distance = goal1.goal - goal1.collected;
            double goal2Distance = goal2.goal - goal2.collected;

            sw.Write(settings.PlayerProfile.name + ",");
            sw.Write(settings.Intelligence + ",");
            sw.Write(stageToTest.numberOfMoves + ",");
            sw.Write(settings.NumberOfMovesToTest + ",");
            sw.Write(settings.EnableDoubleFruit + ",");
            sw.Write(settings.EnableMissingFruit + ",");
            sw.Write(settings.MovesThreshold + ",");
            sw.Write(settings.DelayedMovesThresold + ",");
            sw.Write(settings.MinimumDropProbability + ",");
            sw.Write(settings.UseMoreMoves + ",");
            sw.Write(goal1.goal + ",");
            sw.Write(goal1.collected + ",");
            sw.Write(goal1Distance + ",");
            sw.Write(goal2.goal + ",");
            sw.Write(goal2.collected + ",");
            sw.Write(goal2Distance + ",");
            sw.Write(drinkGoal + ",");
            sw.Write(drinkCollected + ",");
            sw.Write(attemptResult.won + ",");
            sw.Write(attemptResult.moves + ",");
            // The last field ends the row with a newline instead of a comma, matching the header's
            // single trailing newline.
            sw.Write(attemptResult.movesLeft + "\n");

            sw.Close();
            System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
        }

    }
}
