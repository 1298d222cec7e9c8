/*
 * On Start, fills the renderers array with every active Renderer found in the loaded scenes.
 */
using UnityEngine;

namespace Valroren.Utils
{
    public class ReApplyShaders : MonoBehaviour
    {

        public Renderer[] renderers;
        public Material[] materials;
        public string[] shaders;

        public void ReapplyShaders()
        {
            renderers = (Renderer[])FindObjectsOfType<Renderer>();
        }

        void Start()
        {
            ReapplyShaders();
        }
    }
}
