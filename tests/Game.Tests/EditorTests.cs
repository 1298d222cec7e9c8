/*
 * Drives the stage editor and batch automatic player scenes through Player.Host commands. It
 * paints tiles with brushes, types goal and balance values, and saves stages as JSON under
 * persistentDataPath/Stages. Saved files are checked for substrings after spaces are removed. A
 * clear, load and save round trip must write the same text again. The automatic player is checked
 * through the text the screen command writes to the host's output, and the batch run through the
 * CSV files it writes relative to the working directory.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class EditorTests : GameTest
    {
        [Fact]
        public void AStageIsPaintedSavedReloadedAndPlayedByTheBot()
        {
            var output = new StringWriter();
            var host = new Player.Host(output);
            SceneManager.LoadScene("StageEditor");
            host.Run("wait 1");
            host.Run("tap Canvas/Brushes/Spawner");
            // Paints the Spawner brush on tiles T0_0 to T10_0, which is all eleven tiles of row 0.
            for (int x = 0; x <= 10; x++) host.Run("tap Canvas/Grid/T" + x + "_0");
            host.Run("tap Canvas/Pieces/Content/PieceBrush(Clone)[0]");
            host.Run("tap Canvas/Grid/T0_4");
            host.Run("type Canvas/Goals/Moves 6");
            host.Run("type Canvas/Goals/Scroll/Content/GoalRow(Clone)/Amount[1] 20");
            host.Run("tap Canvas/Goals/HardLevel");
            host.Run("tap Canvas/SaveButton");
            // Single requires exactly one Stage*.json, so the Stages folder must hold only the
            // stage just saved.
            var saved = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Stages"), "Stage*.json").Single();
            var json = File.ReadAllText(saved);
            // Spaces are removed first so the check does not depend on how the JSON is formatted.
            Assert.Contains("\"isHardLevel\":true", json.Replace(" ", ""));

            host.Run("tap Canvas/ClearButton");
            host.Run("tap Canvas/AreYouSure/Yes");
            host.Run("tap Canvas/LoadButton");
            Assert.Equal("6", Player.Host.FindObject("Canvas/Goals/Moves").GetComponent<UnityEngine.UI.InputField>().text);
            // Loading must leave the saved file untouched.
            Assert.Equal(json, File.ReadAllText(saved));

            host.Run("tap Canvas/AutomaticPlayer/RunButton");
            host.Run("wait 30");
            host.Run("screen");
            Assert.Contains("Win: ", output.ToString());
            // The report gives wins out of 5 runs, as in "Win: </b>5/5" in the Stage1 run.
            Assert.Contains("/5 (", output.ToString());
        }

        [Fact]
        public void ATeleportIsDraggedSavedAndPickedFromTheStageMenu()
        {
            var output = new StringWriter();
            var host = new Player.Host(output);
            SceneManager.LoadScene("StageEditor");
            host.Run("wait 1");
            host.Run("tap Canvas/Brushes/Teleport");
            // The expected JSON puts the entry at (2,3) and the exit at (5,5), which implies 64
            // pixels per tile. 192/64 = 3 columns right, and -128 raises the row index by 128/64 =
            // 2.
            host.Run("flick Canvas/Grid/T2_3 192 -128");
            host.Run("tap Canvas/SaveButton");
            var saved = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Stages"), "Stage*.json").Single();
            Assert.Contains("\"teleportEntries\":[{\"teleportIn\":{\"x\":2.0,\"y\":3.0},\"teleportOut\":{\"x\":5.0,\"y\":5.0}}]", File.ReadAllText(saved).Replace(" ", ""));

            host.Run("tap Canvas/Brushes/BubbleSpawner");
            host.Run("tap Canvas/Grid/T8_8");
            var json = File.ReadAllText(saved);
            // Painting a BubbleSpawner on T8_8 and saving again must leave the file unchanged.
            host.Run("tap Canvas/SaveButton");
            Assert.Equal(json, File.ReadAllText(saved));

            host.Run("tap Canvas/ClearButton");
            host.Run("tap Canvas/AreYouSure/Yes");
            // Clearing removes the teleport exit marker from T5_5.
            Assert.Null(Player.Host.FindObject("Canvas/Grid/T5_5/Teleport/Out"));
            host.Run("tap Canvas/StageMenu");
            host.Run("tap Canvas/StageMenu/Dropdown List/Item 1: Stage1");
            host.Run("tap Canvas/LoadButton");
            Assert.Equal("20", Player.Host.FindObject("Canvas/Goals/Moves").GetComponent<UnityEngine.UI.InputField>().text);
            host.Run("tap Canvas/StageMenu");
            var stage = Path.GetFileNameWithoutExtension(saved);
            var menu = Player.Host.FindObject("Canvas/StageMenu").GetComponent<UnityEngine.UI.Dropdown>();
            // Dropdown items are named "Item <index>: <text>", so the saved stage's index is
            // looked up by its text before its item is tapped.
            host.Run("tap Canvas/StageMenu/Dropdown List/Item " + menu.options.FindIndex(option => option.text == stage) + ": " + stage);
            host.Run("tap Canvas/LoadButton");
            Assert.NotNull(Player.Host.FindObject("Canvas/Grid/T2_3/Teleport/In"));
            Assert.NotNull(Player.Host.FindObject("Canvas/Grid/T5_5/Teleport/Out"));
            Assert.DoesNotContain("error:", output.ToString());
        }

        [Fact]
        public void EveryFieldSurvivesALoadAndASave()
        {
            var output = new StringWriter();
            var host = new Player.Host(output);
            SceneManager.LoadScene("StageEditor");
            host.Run("wait 1");
            // Each entry is "Brush:Tile" and is split on ':' to tap the brush, then the tile.
            foreach (var brush in new[] { "Spawner:T0_0", "NoDrinkSpawner:T1_0", "Vanish:T2_8", "Empty:T3_8", "SpotlightVisual:T4_4", "SpotlightInput:T5_4" })
            {
                host.Run("tap Canvas/Brushes/" + brush.Split(':')[0]);
                host.Run("tap Canvas/Grid/" + brush.Split(':')[1]);
            }
            // Incrementing the spotlight step before painting T4_5 is why a spotlight input value
            // of 2 is expected alongside value 1.
            host.Run("tap Canvas/Brushes/SpotlightStep/Inc");
            host.Run("tap Canvas/Grid/T4_5");
            host.Run("tap Canvas/Brushes/Teleport");
            host.Run("flick Canvas/Grid/T6_2 0 -192");
            host.Run("tap Canvas/Pieces/Content/PieceBrush(Clone)[0]");
            host.Run("tap Canvas/Grid/T10_8");
            host.Run("tap Canvas/Pieces/Content/PieceBrush(Clone)[36]");
            host.Run("tap Canvas/Grid/T9_8");
            host.Run("tap Canvas/Treasures/TreasureButton(Clone)");
            host.Run("flick Canvas/Grid/T7_6 64 0");
            host.Run("type Canvas/Goals/Moves 12");
            host.Run("type Canvas/Goals/Scroll/Content/GoalRow(Clone)/Amount[5] 15");
            host.Run("tap Canvas/Goals/HardLevel");
            // Edits probability row 22. The expected record carries pieceId 41, so a row's
            // position is not its piece id.
            host.Run("type Canvas/Probabilities/ProbabilityRow(Clone)/WeightInput[22] 10");
            host.Run("type Canvas/Probabilities/ProbabilityRow(Clone)/Limit[22] 4");
            host.Run("tap Canvas/Balance/DoubleFruit");
            host.Run("type Canvas/Balance/MovesThreshold 5");
            // The DelayMoves value of 2 is expected in the JSON as DelayedMovesThreshold 2.
            host.Run("type Canvas/Balance/DelayMoves 2");
            host.Run("type Canvas/Balance/MinimumDropProbability 10");
            host.Run("tap Canvas/SaveButton");
            var saved = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Stages"), "Stage*.json").Single();
            var json = File.ReadAllText(saved);
            foreach (var field in new[] { "\"isNoDrinkSpawner\":true", "\"isVanish\":true", "\"isEmpty\":true", "\"isSpotlightVisual\":1", "\"isSpotlightInput\":1", "\"isSpotlightInput\":2", "\"teleportOut\":{\"x\":6.0,\"y\":5.0}", "\"treasureConfigId\":0", "{\"pieceId\":41,\"probability\":10,\"limitOnBoard\":4", "\"numberOfMoves\":12", "\"DoubleFruitEnabled\":true", "\"DelayedMovesThreshold\":2", "\"MinimumDropProbability\":10", "\"isHardLevel\":true" })
            {
                Assert.Contains(field, json.Replace(" ", ""));
            }

            host.Run("tap Canvas/ClearButton");
            host.Run("tap Canvas/AreYouSure/Yes");
            host.Run("tap Canvas/LoadButton");
            host.Run("tap Canvas/SaveButton");
            // Clearing, loading and saving again must write the same text as the first save.
            Assert.Equal(json, File.ReadAllText(saved));
            Assert.DoesNotContain("error:", output.ToString());
        }

        [Fact]
        public void WhenEveryRunWinsTheFuuFactorIsZero()
        {
            var output = new StringWriter();
            var host = new Player.Host(output);
            SceneManager.LoadScene("StageEditor");
            host.Run("wait 1");
            host.Run("tap Canvas/StageMenu");
            host.Run("tap Canvas/StageMenu/Dropdown List/Item 1: Stage1");
            host.Run("tap Canvas/LoadButton");
            host.Run("tap Canvas/AutomaticPlayer/Profiles");
            host.Run("tap Canvas/AutomaticPlayer/Profiles/Dropdown List/Item 1: GoalFocused");
            host.Run("tap Canvas/AutomaticPlayer/RunButton");
            host.Run("wait 20");
            host.Run("screen");
            // The report uses rich-text bold tags. With all five runs won, the fuu factor must
            // read 0.00%.
            Assert.Contains("Win: </b>5/5", output.ToString());
            Assert.Contains("Fuu factor:</b> 0.00%", output.ToString());
        }

        [Fact]
        public void ABatchIsSavedLoadedAndRunIntoBothReports()
        {
            var cwd = Directory.GetCurrentDirectory();
            // Batch files go to the relative folders SavedBatches and CSVReport. The working
            // directory is therefore moved to DataDir, and finally restores it even if an
            // assertion throws.
            Directory.SetCurrentDirectory(DataDir);
            try
            {
                var output = new StringWriter();
            var host = new Player.Host(output);
                SceneManager.LoadScene("BatchAutomaticPlayer");
                host.Run("wait 1");
                host.Run("tap OpenStageList");
                host.Run("tap Canvas/StageList/Stages/Stage1");
                host.Run("tap Canvas/Chosen/BatchSelectedStage(Clone)");
                host.Run("type Canvas/Batch/Attempts 2");
                host.Run("tap SaveBatchButton");
                // Line [1] skips the header. The 2 is the attempts count typed above.
                Assert.Equal("Stage1, 2, 20, 20, 0, Generalist, False, False, False, 0, 0, 0", File.ReadAllLines("SavedBatches/saved_batch_0.csv")[1]);

                SceneManager.LoadScene("BatchAutomaticPlayer");
                host.Run("wait 1");
                host.Run("tap OpenStageList");
                host.Run("tap SavedBatches");
                host.Run("tap SavedBatches/Dropdown List/Item 1: saved_batch_0.csv");
                host.Run("tap Canvas/Batch/RunButton");
                // Polls for the summary report with at most 30 one-second waits.
                for (int i = 0; i < 30 && !File.Exists("CSVReport/out_saved_batch_0_0.csv"); i++) host.Run("wait 1");
                var summary = File.ReadAllLines("CSVReport/out_saved_batch_0_0.csv");
                Assert.Equal(19, summary[0].Split(',').Length);
                // The summary row starts with the stage, the Generalist profile and the attempts
                // count of 2.
                Assert.StartsWith("Stage1,dce3361f,Generalist,0,2,20,20,", summary[1]);
                var attempts = File.ReadAllLines("CSVReport/Stage1.csv");
                Assert.Equal(21, attempts[0].Split(',').Length);
                // One header line plus one row for each of the 2 attempts.
                Assert.Equal(3, attempts.Length);
                Assert.DoesNotContain("error:", output.ToString());
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }
    }
}
