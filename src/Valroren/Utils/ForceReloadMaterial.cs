/*
 * On Awake, reassigns each child mesh renderer's material shader by looking the shader up by name
 * with Shader.Find. Reading r.materials makes per-renderer material instances.
 */
using UnityEngine;

namespace Valroren.Utils
{
    public class ForceReloadMaterial : MonoBehaviour
    {
        private void Awake()
        {
            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
            foreach (var r in renderers)
            {
                foreach (Material m in r.materials)
                {
                    string shaderName = m.shader.name;
                    Shader newShader = Shader.Find(shaderName);
                    m.shader = newShader;
                }
            }
        }
    }
}
