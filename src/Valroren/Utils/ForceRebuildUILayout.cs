/*
 * Rebuilds the layout of this object and of each active RectTransform below it right away, then
 * updates all canvases. It runs on Start and can be called again at any time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.Utils
{
    public class ForceRebuildUILayout : MonoBehaviour
    {
        private void Start()
        {
            ForceRebuildLayout();
        }

        public void ForceRebuildLayout()
        {
            foreach (RectTransform child in transform.GetComponentsInChildren<RectTransform>())
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(child);
            }

            Canvas.ForceUpdateCanvases();
        }
    }
}
