/*
 * Palette button for spotlight-input mode: selecting it disables the button and sets the
 * TileEditorManager flag that GridTile.Paint reads, and deselecting undoes both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Match3.StageEditor
{
    public class SpotlightInputBrush : TileBrush
    {
        #region Class Methods

        public override void DeselectBrush()
        {
            base.DeselectBrush();

            TileEditorManager.instance.isSpotlightInput = false;
        }

        public override void SelectTile()
        {
            // Paint tests currentTileBrush before the spotlight flags, so any brush left selected
            // would take priority over this mode.
            TileEditorManager.instance.SetCurrentTileBrush(null);

            base.SelectTile();

            TileEditorManager.instance.isSpotlightInput = true;
        }

        #endregion
    }
}
