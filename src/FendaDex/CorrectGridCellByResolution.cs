/*
 * At Start, resizes a GridLayoutGroup's cells to fractions of a viewport RectTransform's size,
 * keeping the current size on any axis whose percentage is zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FendaDex {
    [ExecuteInEditMode]
    public class CorrectGridCellByResolution : MonoBehaviour {
        /// <summary>
        /// Fraction of the viewport width: 0.25 on an 800-wide viewport gives cells 200 wide.
        /// </summary>
        public float xViewPortPercentage;

        public float yViewPortPercentage;

        public RectTransform viewport;

        private GridLayoutGroup grid;

        private void AdjustCellSize() {
            var viewportWidth = this.viewport.rect.width;
            var viewportHeight = this.viewport.rect.height;

            var newCellSize = new Vector2 {
                x = this.grid.cellSize.x,
                y = this.grid.cellSize.y
            };

            // Equals(0) is an exact comparison, so even a tiny nonzero percentage replaces the
            // cell size.
            if (!this.xViewPortPercentage.Equals(0)) {
                newCellSize.x = viewportWidth * this.xViewPortPercentage;
            }

            if (!this.yViewPortPercentage.Equals(0)) {
                newCellSize.y = viewportHeight * this.yViewPortPercentage;
            }

            this.grid.cellSize = newCellSize;
        }

        private void Start() {
            this.grid = this.GetComponent<GridLayoutGroup>();
            this.AdjustCellSize();
        }
    }
}
