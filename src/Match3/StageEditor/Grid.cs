/*
 * Holds the editor board's GridTile children and runs board-wide actions. It can clear every tile
 * together with probabilities, goals and the treasure list, refill tiles not painted by hand with
 * weighted-random pieces, and flash the board red. GridTile works out its own coordinates from its
 * index in tiles, so the order of that list defines the layout.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FendaDex;
using DG.Tweening;

namespace Match3.StageEditor
{
    public class Grid : MonoBehaviour
    {
        #region Constants
        /// <summary>
        /// Row width used to turn a list index into coordinates: with 11 columns, index 25 becomes
        /// column 3, row 2.
        /// </summary>
        public const int MAX_COLUMNS = 11;
        public const int MAX_LINES = 9;
        #endregion

        #region Class Properties
        public List<GridTile> tiles;
        #endregion

        #region Serialized Variables
        public GameObject AreUSurePopup;
        #endregion

        #region Private Variables
        Image gridImage;
        #endregion

        #region Class Methods
        void Awake()
        {
            gridImage = GetComponent<Image>();
            GetComponent<AdjustScaleOnAspect>().FixScale(transform);
            // The hierarchy order of the children becomes the list order, and that order fixes
            // each tile's row and column.
            tiles = new List<GridTile>(GetComponentsInChildren<GridTile>());
        }

        public void ActivateAreYouSurePopup(bool enable)
        {
            AreUSurePopup.SetActive(enable);
        }

        public void ClearGrid()
        {
            // Clears the Stage
            foreach (GridTile g in tiles)
            {
                g.ClearTile();
            }

            // Resets Probabilities
            ProbabilityParametersManager.instance.ResetProbabilities();

            // Resets goals
            GoalParametersManager.instance.ResetGoals();

            // Resets treasure list
            TileEditorManager.instance.treasuresList.Clear();

            // Hide Warning Popup
            AreUSurePopup.SetActive(false);
        }


        public void ShuffleGrid()
        {
            // Each main piece is drawn by weight from pieceProbabilities, and tiles marked
            // manuallyPlaced keep what the user painted on them.
            FendaDex.GarroNor.WeightedRandom w = new FendaDex.GarroNor.WeightedRandom(TileEditorManager.instance.pieceProbabilities);


            foreach (GridTile g in tiles)
            {
                // Clears layer 1
                if (!g.manuallyPlaced)
                {
                    g.ClearLayer(PieceConfigs.LAYER_MAIN);

                    // Creates layer 1
                    PieceConfigEntry pieceEntry = (PieceConfigEntry)w.GetItem();
                    g.SetTile(pieceEntry);
                }
            }
        }


        /// <summary>
        /// Shows blinking red feedback to the user for error handling.
        ///
        /// Commonly used when users attempt to click invalid IU elements.
        /// </summary>
        public void ShowErrorFeedback()
        {
            var oldGridColor = gridImage.color;

            // The red is set directly on the canvas renderer. CrossFadeColor then fades it back to
            // the stored color over one second, ignoring time scale and leaving alpha alone.
            gridImage.canvasRenderer.SetColor(Color.red);

            // Fade back into the grid normal color.
            gridImage.CrossFadeColor(oldGridColor, 1f, true, false);
        }
        #endregion
    }
}
