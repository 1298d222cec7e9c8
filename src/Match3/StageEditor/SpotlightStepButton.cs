/*
 * Forwards increment and decrement clicks to the editor singleton's spotlight step, which the
 * manager clamps to 0 or 1.
 */
using UnityEngine;

namespace Match3.StageEditor
{
    public class SpotlightStepButton : MonoBehaviour
    {
        public void IncSpotlightStep()
        {
            TileEditorManager.instance.IncSpotlightStep();
        }
        
        public void DecSpotlightStep()
        {
            TileEditorManager.instance.DecSpotlightStep();
        }
    }
}
