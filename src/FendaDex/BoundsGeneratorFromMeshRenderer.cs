using UnityEngine;

namespace FendaDex
{
    /// <summary>
    /// Generates a BoundBox based in Mesh bounds and sizes
    /// </summary>
    public class BoundsGeneratorFromMeshRenderer : MonoBehaviour, IBoundsGenerator
    {
        /// <summary>
        /// Original Mesh 
        /// </summary>
        public MeshRenderer meshRenderer;

        #region Generic Functions

        /// <summary>
        /// Gets the mesh boundbox
        /// </summary>
        /// <returns></returns>
        public Bounds GetBoundBox()
        {
            // Logs and returns the renderer's world-space bounds; throws if meshRenderer is not
            // assigned.
            Utils.DebugLog(this.meshRenderer.bounds);
            return this.meshRenderer.bounds;
        }
        #endregion

    }
}
