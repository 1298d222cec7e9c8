/*
 * Builds one brush button per tileset config entry under this panel, with the entry's prefab shown
 * inside it, and keeps the brushes in a list so three category flags can show or hide them. Start
 * turns every category on and then builds the list. FilterSpecials walks that list, so it relies
 * on UpdatePanel having run first.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using FendaDex;

namespace Match3.StageEditor
{
    public class PiecesBrushPanel : MonoBehaviour
    {
        public GameObject tileButton;
        public bool specials { get; set; }
        public bool normal { get; set; }
        public bool other { get; set; }
        /// <summary>
        /// Filled by UpdatePanel with one brush per config entry, in config order.
        /// </summary>
        List<PieceBrush> piecesBrush;

        void Start()
        {
            specials = true;
            normal = true;
            other = true;
            UpdatePanel();
        }

        void UpdatePanel()
        {
            piecesBrush = new List<PieceBrush>();

            for (int i = 0; i < TileEditorManager.instance.tilesetConfig.entries.Count; i++)
            {
                // The button is parented to this panel and reset to the parent's origin.
                GameObject tileBrush = TPApp.InstanceManager.Instantiate(tileButton, Vector3.zero, Quaternion.identity, this.transform) as GameObject;
                tileBrush.transform.localPosition = Vector3.zero;

                // The entry's prefab becomes a child of the button, so the piece is drawn inside
                // it.
                GameObject tilePrefab = TPApp.InstanceManager.Instantiate(TileEditorManager.instance.tilesetConfig.entries[i].prefab, Vector3.zero, Quaternion.identity, tileBrush.transform) as GameObject;
                // Scaled by 50 on x and y and set at z = -1 inside the button.
                tilePrefab.transform.localScale = new Vector3(50f, 50f, 1f);
                tilePrefab.transform.localPosition = new Vector3(0f, 0f, -1f);

                // The tileButton prefab must carry a PieceBrush component, which stores the entry
                // that this button paints.
                tileBrush.GetComponent<PieceBrush>().tile = TileEditorManager.instance.tilesetConfig.entries[i];
                piecesBrush.Add(tileBrush.GetComponent<PieceBrush>());
            }

            // Layout is rebuilt before the scrollbar is set to 1, which is the top for a vertical
            // scrollbar, and rebuilt again afterwards. A ScrollRect must exist on a parent.
            Canvas.ForceUpdateCanvases();
            this.GetComponentInParent<ScrollRect>().verticalScrollbar.value = 1;
            Canvas.ForceUpdateCanvases();
        }

        public void FilterSpecials()
        {
            foreach (PieceBrush brush in piecesBrush)
            {
                // Categories are checked in order: special wins, then matchable-and-destructible
                // counts as normal, and anything else is other. For example, a special piece that
                // is also matchable follows the specials flag.
                if (brush.tile.special)
                {
                    brush.gameObject.SetActive(specials);
                }
                else if (brush.tile.matchable && brush.tile.destructible)
                {
                    brush.gameObject.SetActive(normal);
                }
                else
                {
                    brush.gameObject.SetActive(other);
                }
            }
        }
    }
}
