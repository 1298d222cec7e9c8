using UnityEngine;

namespace FendaDex
{
    /// <summary>
    /// Generates a BoundBox based in Texture bounds and sizes
    /// </summary>
    public class BoundsGeneratorFromSprite : MonoBehaviour, IBoundsGenerator
    {
        /// <summary>
        /// Original Texture
        /// </summary>
        public SpriteRenderer spriteRenderer;

        #region Generic Functions

        /// <summary>
        /// Gets the texture boundbox
        /// </summary>
        /// <returns></returns>
        public Bounds GetBoundBox()
        {
            // Logs and returns the renderer's world-space bounds; throws if spriteRenderer is not
            // assigned.
            Utils.DebugLog(this.spriteRenderer.bounds);
            return this.spriteRenderer.bounds;
        }
        #endregion
    }
}
