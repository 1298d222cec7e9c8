// Stand-in for UnityEngine.UI.GraphicRaycaster (headless: a marker on a canvas, nothing is hit).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
