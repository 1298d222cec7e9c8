/*
 * Draws the bounds of every active, enabled 2D collider as green outlines after a camera renders,
 * using GL immediate mode. OnPostRender is only called for components on a Camera's GameObject.
 */
using UnityEngine;

namespace Valroren.QA
{
    public class DebugDrawPhysics2D : MonoBehaviour
    {
        public Material lineMaterial;

        private void OnPostRender()
        {
            if (lineMaterial == null)
                return;

            lineMaterial.SetPass(0);
            GL.Begin(GL.LINES);
            GL.Color(Color.green);
            foreach (Collider2D collider in FindObjectsOfType<Collider2D>())
            {
                if (!collider.isActiveAndEnabled)
                    continue;

                Vector3 min = collider.bounds.min;
                Vector3 max = collider.bounds.max;
                Vector3 topLeft = new Vector3(min.x, max.y, min.z);
                Vector3 bottomRight = new Vector3(max.x, min.y, min.z);

                // GL.LINES takes vertex pairs, so these eight vertices trace four edges; a rotated
                // collider shows its axis-aligned enclosing box.
                GL.Vertex(min);
                GL.Vertex(topLeft);
                GL.Vertex(topLeft);
                GL.Vertex(max);
                GL.Vertex(max);
                GL.Vertex(bottomRight);
                GL.Vertex(bottomRight);
                GL.Vertex(min);
            }
            GL.End();
        }
    }
}
