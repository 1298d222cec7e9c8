using UnityEngine;

namespace FendaDex
{
    /// <summary>
    /// And then class responsible for, besided force a sprite layer renderer and sorting order, change the order of the renderers by alter the father renderer
    /// </summary>
    [ExecuteInEditMode]
    public class ForceSpriteBehindFather : MonoBehaviour
    {
        public enum RendererType
        {
            SpriteRenderer,
            NotRenderer
        }

        /// <summary>
        /// The target layer we want render this sprite
        /// </summary>
        public string SortingLayerName = "Default";

        /// <summary>
        /// Sorting order for this sprite in the target layer
        /// </summary>
        public int SortingOrder;

        /// <summary>
        /// Should the sprite be alway behind his father?
        /// </summary>
        public bool forceBehindFather;

        /// <summary>
        /// The sprite renderer.
        /// </summary>
        private SpriteRenderer SpriteRenderer;

        /// <summary>
        /// The father renderer.
        /// </summary>
        private SpriteRenderer fatherRenderer;

        /// <summary>
        /// The type of the renderer.
        /// </summary>
        private RendererType rendererType;

        /// <summary>
        /// Needs a SpriteRenderer here and a parent transform; a parent without a SpriteRenderer
        /// leaves fatherRenderer null.
        /// </summary>
        private void Setup()
        {
            this.SpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
            this.SpriteRenderer.sortingLayerName = this.SortingLayerName;
            this.SpriteRenderer.sortingOrder = this.SortingOrder;

            this.fatherRenderer = this.transform.parent.GetComponent<SpriteRenderer>();
        }

        /// <summary>
        /// Runs on every enable, so inspector values are reapplied and the parent renderer is read
        /// again.
        /// </summary>
        private void OnEnable()
        {
            this.Setup();
        }

        private void Update()
        {
            // Overwrites the inspector fields with the parent's layer and its order minus one,
            // e.g. parent order 5 gives 4.
            if (this.forceBehindFather)
            {
                if (this.fatherRenderer != null)
                {
                    this.SortingLayerName = this.fatherRenderer.sortingLayerName;
                    this.SortingOrder = this.fatherRenderer.sortingOrder - 1;
                }
            }

            // Writes only on change, since this runs every frame, in edit mode too.
            if (this.SpriteRenderer.sortingLayerName != this.SortingLayerName)
            {
                this.SpriteRenderer.sortingLayerName = this.SortingLayerName;
            }

            if (this.SpriteRenderer.sortingOrder != this.SortingOrder)
            {
                this.SpriteRenderer.sortingOrder = this.SortingOrder;
            }
        }
    }
}
