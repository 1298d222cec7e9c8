/*
 * Provides QA tools for a running Match-3 stage: time scale control, toggles for debug text
 * overlays, forced win or loss, and shortest-path drawing on the board. QARunFloydWarshall reads
 * four edge weights from input fields and builds a Match3BoardGraph from the current stage.
 * QAShowShortestPath then uses that graph to draw a path between two cells in the Scene view.
 * QAShowShortestPath does nothing until QARunFloydWarshall has run at least once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Match3.StageEditor;

namespace Match3
{
    public class Match3QATools : MonoBehaviour
    {
        public Text MissingFruitDisplaytext;
        public Text DoubleFruitDisplayText;
        public Text StateDisplayText;
        public InputField XFromField;
        public InputField YFromField;
        public InputField XToField;
        public InputField YToField;
        public InputField HorizontalWeightField;
        public InputField VerticalWeightField;
        public InputField DiagonalWeightField;
        public InputField TeleportWeightField;

        Match3BoardGraph boardToGraph;

        float horizontalWeight;
        float verticalWeight;
        float diagonalWeight;
        float teleportWeight;

        /// <summary>
        /// Also tells the controller the new default, so its own time scale changes return to this
        /// value.
        /// </summary>
        public void SetTimescale(float timescale)
        {
            Time.timeScale = timescale;
            Match3Controller.instance.SetDefaultTimeScale(timescale);
        }

        public void QARunFloydWarshall()
        {
            // Each weight falls back to 1 when its field does not parse; parsed values are saved
            // to PlayerPrefs under the given key.
            horizontalWeight = WriteWeightInput("horizontalWeight", HorizontalWeightField);
            verticalWeight = WriteWeightInput("verticalWeight", VerticalWeightField);
            diagonalWeight = WriteWeightInput("diagonalWeight", DiagonalWeightField);
            teleportWeight = WriteWeightInput("teleportWeight", TeleportWeightField);
            boardToGraph = new Match3BoardGraph(Match3Controller.instance.stageConfig, true, horizontalWeight, verticalWeight, diagonalWeight, teleportWeight);
        }

        public void QAShowShortestPath()
        {
            // Convert.ToInt16 throws on empty or non-numeric text, and this happens before the
            // graph check below.
            int startX = Convert.ToInt16(XFromField.text);
            int startY = Convert.ToInt16(YFromField.text);
            int endX = Convert.ToInt16(XToField.text);
            int endY = Convert.ToInt16(YToField.text);

            //HACK: Name the input as if the board was started with X = 1!
            startX -= 1;
            endX -= 1;
            startY -= 1;
            endY -= 1;

            if (boardToGraph == null){
                Debug.Log("Floyd-Warshall hasn't run yet!");
                return;
            }

            // After the shift, valid cells are columns 0 to 10 and rows 0 to 8; an input of "1"
            // becomes 0, and "0" is rejected as -1.
            bool validStartValues = startX >= 0 && startX < 11 && startY >= 0 && startY < 9 ;
            bool validEndValues = endX >= 0 && endX < 11 && endY >= 0 && endY < 9;

            if (!validStartValues || !validEndValues)
            {
                Debug.Log(string.Format("Invalid values: from ({0},{1}) to ({2},{3})!", startX, startY, endX, endY));
                return;

            }

            QADrawTile(startX, startY, Color.blue);
            QADrawTile(endX, endY, Color.green);

            // A null result means the two cells are not connected; otherwise the list runs in
            // order from the start cell to the end cell.
            List<TileEntry> path = boardToGraph.GetPathTiles(startX, startY, endX, endY);

            if (path != null)
            {
                // Each segment is drawn from the previous tile's centre to the next, so the
                // magenta lines trace the path for 10 seconds.
                Vector3 pieceOrigin = VisualBoard.Instance.GetPiecePosition(path[0].x, path[0].y, 2);
                for (int i = 1; i < path.Count; i++)
                {
                    Debug.Log(""+pieceOrigin.x+" "+pieceOrigin.y+"");
                    Vector3 pieceDestination = VisualBoard.Instance.GetPiecePosition(path[i].x, path[i].y, 2);
                    Debug.DrawLine(pieceOrigin, pieceDestination, Color.magenta, 10);
                    pieceOrigin = pieceDestination;
                }
            }
            else
            {
                Debug.Log(string.Format("Inexistent path between ({0},{1}) to ({2},{3})!", startX, startY, endX, endY));
            }
        }

        public void QADrawTile(int x, int y, Color tileColor)
        {
            // Outlines a 1×1 unit square around the tile centre, drawn for 10 seconds.
            float halfTileSize = 0.5f;
            Vector3 tileCenter = VisualBoard.Instance.GetPiecePosition(x, y, 2);
            Vector3 downLeft = tileCenter + new Vector3(-halfTileSize, -halfTileSize);
            Vector3 downRight = tileCenter + new Vector3(halfTileSize, -halfTileSize);
            Vector3 upLeft = tileCenter + new Vector3(-halfTileSize, halfTileSize);
            Vector3 upRight = tileCenter + new Vector3(halfTileSize, halfTileSize);
            Debug.DrawLine(downLeft, downRight, tileColor, 10);
            Debug.DrawLine(downRight, upRight, tileColor, 10);
            Debug.DrawLine(upRight, upLeft, tileColor, 10);
            Debug.DrawLine(upLeft, downLeft, tileColor, 10);
        }

        public void ToggleDynamicBalancingDisplayTexts()
        {
            // Both texts take the opposite of the missing-fruit text's state, so they stay in step
            // even if they differed before.
            bool currentDoubleFruitTextActive = MissingFruitDisplaytext.gameObject.activeSelf;
            MissingFruitDisplaytext.gameObject.SetActive(!currentDoubleFruitTextActive);
            DoubleFruitDisplayText.gameObject.SetActive(!currentDoubleFruitTextActive);
        }

        public void ToggleStateDisplayTexts()
        {
            StateDisplayText.gameObject.SetActive(!StateDisplayText.gameObject.activeSelf);
        }

        public void WinStage()
        {
            ForceWinningCondition(true);
        }
        public void LoseStage()
        {
            ForceWinningCondition(false);
        }

        private float WriteWeightInput(string prefKey, InputField inputField)
        {
            // TryParse sets weight to 0 on failure, so the value is set back to 1 to keep the
            // stated default.
            float weight = 1;
            if (float.TryParse(inputField.text, out weight))
            {
                PlayerPrefs.SetFloat(prefKey, weight);
            }
            else
            {
                weight = 1;
            }
            return weight;
        }

        private void ForceWinningCondition(bool winningCondition)
        {
            var match3Controller = Match3Controller.instance;
            GoalsManager goalsManager = match3Controller._goalsManager;
            goalsManager.SetAllGoalsStatusForWinOrLose(winningCondition);
            // Setting the moves to 0 and forcing a board check makes the controller evaluate the
            // stage as finished with the forced goal state.
            match3Controller.MoveCounter = 0;
            match3Controller.ForceCheckAllBoard();
        }

    }
}
