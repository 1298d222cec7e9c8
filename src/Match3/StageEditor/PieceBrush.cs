/*
 * Palette button that hands its piece config to TileEditorManager as the current brush, which
 * GridTile.Paint places with SetTile.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Match3.StageEditor
{
    public class PieceBrush : TileBrush
    {
        #region Class Properties

        public PieceConfigEntry tile { get; set; }

        #endregion

        #region Class Methods

        public override void SelectTile()
        {
            // Paint checks spawn mode ahead of the brush, so spawn mode must be turned off for
            // pieces to be placed.
            TileEditorManager.instance.isSettingSpawn = false;
            TileEditorManager.instance.SetCurrentTileBrush(tile);

            base.SelectTile();
        }

        #endregion
    }
}
