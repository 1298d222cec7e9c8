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
            for (int x = 0; x <= 10; x++) host.Run("tap Canvas/Grid/T" + x + "_0");
            host.Run("tap Canvas/Pieces/Content/PieceBrush(Clone)[0]");
            host.Run("tap Canvas/Grid/T0_4");
            host.Run("type Canvas/Goals/Moves 6");
            host.Run("type Canvas/Goals/Scroll/Content/GoalRow(Clone)/Amount[1] 20");
            host.Run("tap Canvas/Goals/HardLevel");
            host.Run("tap Canvas/SaveButton");
            var saved = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Stages"), "Stage*.json").Single();
            var json = File.ReadAllText(saved);
            Assert.Contains("\"isHardLevel\":true", json.Replace(" ", ""));

            host.Run("tap Canvas/ClearButton");
            host.Run("tap Canvas/AreYouSure/Yes");
            host.Run("tap Canvas/LoadButton");
            Assert.Equal("6", Player.Host.FindObject("Canvas/Goals/Moves").GetComponent<UnityEngine.UI.InputField>().text);
            Assert.Equal(json, File.ReadAllText(saved));

            host.Run("tap Canvas/AutomaticPlayer/RunButton");
            host.Run("wait 30");
            host.Run("screen");
            Assert.Contains("Win: ", output.ToString());
            Assert.Contains("/5 (", output.ToString());
        }
    }
}
