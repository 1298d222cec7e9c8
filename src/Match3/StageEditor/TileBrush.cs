/*
 * Base class for editor palette buttons: selecting one disables its Button, and deselecting
 * re-enables it. Subclasses add their own mode flags.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Match3.StageEditor
{
    public class TileBrush : MonoBehaviour
    {
        Button tileButton;

        void Start()
        {
            // Fetched in Start, so SelectTile and DeselectBrush depend on Start having already
            // run.
            tileButton = GetComponent<Button>();
        }

        public virtual void SelectTile()
        {
            tileButton.interactable = false;
        }

        public virtual void DeselectBrush()
        {
            tileButton.interactable = true;
        }
    }
}
