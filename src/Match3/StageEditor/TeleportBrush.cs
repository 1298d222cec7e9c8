/*
 * Palette button for teleport mode. Its flag lets GridTile.Paint place teleports while painting
 * and focus a teleport when not painting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Match3.StageEditor
{
    public class TeleportBrush : TileBrush
    {
        public TeleportBrush () { }

        public override void DeselectBrush()
        {
            base.DeselectBrush();

            TileEditorManager.instance.isSettingTeleport = false;
        }

        public override void SelectTile()
        {
            // Paint tests currentTileBrush before the teleport flag, so any brush left selected
            // would take priority over this mode.
            TileEditorManager.instance.SetCurrentTileBrush(null);

            base.SelectTile();

            TileEditorManager.instance.isSettingTeleport = true;
        }
    }
}
