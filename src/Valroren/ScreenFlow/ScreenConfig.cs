using System.Collections.Generic;
using UnityEngine;

namespace Valroren.ScreenFlow
{
    /// <summary>
    /// Asset describing one screen: its id, prefab, canvas layer, stacking and HUD state.
    /// </summary>
    [CreateAssetMenu(fileName = "ScreenConfig", menuName = "ScreenFlow/ScreenConfig")]
    public class ScreenConfig : ScriptableObject
    {
        /// <summary>
        /// Matched against the ids that callers pass to ScreenManager.
        /// </summary>
        public string id;
        public FendaDex.TPScreenBase prefab;
        public CanvasLayer canvasLayer;
        public bool stackable;
        public int priority; // A lower priority will show over a higher one
        public List<string> hudState;
    }
}
