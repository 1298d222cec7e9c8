/*
 * Shows or hides a UI subtree through its CanvasGroup, switching alpha, raycast blocking and
 * interactivity together, so a hidden subtree neither draws nor takes input.
 */
using UnityEngine;

namespace FendaDex.GarroNor
{
    [RequireComponent(typeof(CanvasGroup))]
    public class EnableCanvasGroup : MonoBehaviour
    {
        private CanvasGroup canvasGroup;

        /// <summary>
        /// The group is cached here, so the methods below depend on Start having run first.
        /// </summary>
        private void Start()
        {
            this.canvasGroup = this.GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Lets one bool-driven call, such as a UI toggle event, pick between the two states.
        /// </summary>
        public void SetRenderer(bool active)
        {
            if (active)
            {
                this.EnableRenderer();
            }
            else
            {
                this.DisableRenderer();
            }
        }

        public void EnableRenderer()
        {
            this.canvasGroup.alpha = 1;
            this.canvasGroup.blocksRaycasts = true;
            this.canvasGroup.interactable = true;
        }

        public void DisableRenderer()
        {
            this.canvasGroup.alpha = 0;
            this.canvasGroup.blocksRaycasts = false;
            this.canvasGroup.interactable = false;
        }
    }
}
