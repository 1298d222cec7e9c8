using UnityEngine;

namespace FendaDex
{
    /// <summary>
    /// Class responsible for change de Sprite Sorting Layer protecting you from whatever Renderer rules are setted
    /// </summary>
    [ExecuteInEditMode]
    public class ForceSortingLayer : MonoBehaviour
    {
        /// <summary>
        /// The target layer we want render this sprite
        /// </summary>
        public string SortingLayerName = "Default";

        /// <summary>
        /// Sorting order for this sprite in the target layer
        /// </summary>
        public int SortingOrder;

        /// <summary>
        /// Applied in Awake and again in Start, which runs after every Awake; needs a MeshRenderer
        /// on this object or throws.
        /// </summary>
        private void Awake()
        {
            gameObject.GetComponent<MeshRenderer>().sortingLayerName = this.SortingLayerName;
            gameObject.GetComponent<MeshRenderer>().sortingOrder = this.SortingOrder;
        }

        private void Start()
        {
            gameObject.GetComponent<MeshRenderer>().sortingLayerName = this.SortingLayerName;
            gameObject.GetComponent<MeshRenderer>().sortingOrder = this.SortingOrder;
        }
    }
}
