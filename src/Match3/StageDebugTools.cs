/*
 * Offline tools that inspect stage configs. GenerateCSVFromProgressionStageConfigs loads every
 * progression stage, builds a LogicalBoard and a GoalsManager for each, and writes one CSV row per
 * stage with its config values and first two goal names. VerifyStageObstacles reports as
 * "true"/"false" strings which obstacle kinds a stage uses. Both rely on Resources assets and on
 * the Match3Statistics singleton. Running them resets that singleton's state and replaces
 * GoalsManager.instance.
 */
using System.Collections.Generic;
using System.IO;
using System;
using Valroren.Analytics;
using UnityEngine;
using FendaDex;
using Match3.StageEditor;

namespace Match3
{
    public class StageDebugTools
    {
        public static void GenerateCSVFromProgressionStageConfigs()
        {

            // Output goes to the persistent data path, and any earlier file there is overwritten
            // because append is false.
            string progressionCSVPath = String.Format("{0}/{1}", UnityEngine.Application.persistentDataPath, "progression_csv_output.csv");
            ProgressionConfig pConfig = Resources.Load<ProgressionConfig>(FendaDex.Utils.MergePath("Configs/Match3/Progression", "ProgressionConfig"));

            var csv = new StreamWriter(progressionCSVPath, false);
            string tilesHeader = StageConfig.FieldsToCSV();
            // Two goal columns are added to the stage field header so each row below lines up with
            // them.
            tilesHeader = string.Format("{0}, 1stGoal, 2ndGoal", tilesHeader);
            csv.WriteLine(tilesHeader);

            foreach (var progressionStage in pConfig.stages)
            {
                string first_goal = string.Empty;
                string second_goal = string.Empty;
                
                // Statistics are reset for each stage so that the drink progress set up in
                // GetStageGoals does not carry over between stages.
                Match3Statistics.Instance.Reset();
                LogicalBoard board = new LogicalBoard();
                PieceConfig pieceConfigs = Resources.Load<PieceConfig>("Configs/Match3/General/PiecesConfig");
                board.Init(pieceConfigs, progressionStage);
                GetStageGoals(progressionStage, board, out first_goal, out second_goal);
                
                csv.WriteLine(string.Format("{0}, {1}, {2}", progressionStage.ValuesToCSV(), first_goal, second_goal));
            }
            csv.Close();

        }

        public static void VerifyStageObstacles(StageConfig stage, out string teleport, out string box, out string rope, out string coconut, out string bubble)
        {

            // Each flag starts as "false" and only switches to "true", so one matching tile
            // anywhere is enough.
            teleport = box = rope = coconut = bubble = "false";

            // If reading the teleport list throws, the error and stage name are written out and
            // teleport stays "false".
            try
            {
                teleport = stage.teleportEntries.Count > 0 ? "true" : "false";
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("{0} STAGE: {1}", e, stage.name));
            }

            foreach (TileEntry tile in stage.gridTiles)
            {
                // A tile that spawns or vanishes bubbles marks the stage as using bubbles.
                if (tile.isBubbleSpawner == true || tile.isBubbleVanish == true)
                {
                    bubble = "true";
                }

                foreach( int pieceId in tile.piecesId )
                {
                    // Any of the five box levels counts as a box.
                    if(pieceId==Match3Constants.BOX_LVL_1_ID || pieceId == Match3Constants.BOX_LVL_2_ID || pieceId == Match3Constants.BOX_LVL_3_ID || pieceId == Match3Constants.BOX_LVL_4_ID || pieceId == Match3Constants.BOX_LVL_5_ID)
                    {
                        box = "true";
                    } 
                    else if (pieceId == Match3Constants.CHAIN_ID)
                    {
                        rope = "true";
                    }
                    else if (pieceId == Match3Constants.COCONUT_ID)
                    {
                        coconut = "true";
                    }

                }
            }
        }

        public static void GetStageGoals(StageConfig stage, LogicalBoard logicalBoard, out string first, out string second)
        {
            // Constructing a GoalsManager here replaces the static GoalsManager.instance.
            GoalsManager goalsManager = new GoalsManager();
            goalsManager.Init(stage, logicalBoard);
            Match3BoardGraph graph = new Match3BoardGraph(stage, true, string.Empty);
            // Drink progress is initialised with the juice collect goal, which is 0 when the stage
            // has none, and with the stage graph.
            Match3Statistics.Instance.InitDrinkProgress(goalsManager.GetPieceCollectGoal(logicalBoard.piecesConfig.JuiceId), graph);

            List<GoalStatus> collectGoalsStatus = new List<GoalStatus>();
            goalsManager.GetCollectGoalsStatus(ref collectGoalsStatus);

            List<string> goals = new List<string>();
            foreach (GoalStatus goalStatus in collectGoalsStatus)
            {
                goals.Add(goalStatus.goalName);
            }

            GoalStatus treasureGoalStatus = logicalBoard.GetTreasureGoalStatus();

            // The treasure label is appended after the piece goals, so it appears in the output
            // only when there are fewer than two piece goals.
            if (treasureGoalStatus.goal > 0)
            {
                goals.Add("collect_seahorses");
            }


            // Missing goals come out as empty strings: a single goal A gives first "A" and second
            // "".
            first = goals.Count < 1 ? string.Empty : goals[0];

            second = goals.Count < 2 ? string.Empty : goals[1];
        }
    }
}
