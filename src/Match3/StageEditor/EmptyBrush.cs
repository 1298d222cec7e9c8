/*
 * Palette button for forced-empty mode: selecting it disables the button and sets the
 * TileEditorManager flag that GridTile.Paint reads, and deselecting undoes both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Match3.StageEditor
{
    public class EmptyBrush : TileBrush
    {
        #region Class Methods

        public override void DeselectBrush()
        {
            base.DeselectBrush();

            TileEditorManager.instance.isSettingEmpty = false;
        }

        public override void SelectTile()
        {
            // Passes null to SetCurrentTileBrush so that no piece brush stays selected while this
            // mode is active.
            TileEditorManager.instance.SetCurrentTileBrush(null);

            base.SelectTile();

            TileEditorManager.instance.isSettingEmpty = true;
        }

        #endregion
    }
}
