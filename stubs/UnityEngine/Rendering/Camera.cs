// Stand-in for UnityEngine.Camera (headless: a plain orthographic mapping of the world onto Screen.width x Screen.height; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();

        [SerializeField] bool m_Orthographic = true;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] float m_Depth;
        [SerializeField] RenderTexture m_TargetTexture;
        float aspectOverride = -1f;

        static Camera()
        {
            Engine.OnReset += () => cameras.Clear();
        }

        public Camera()
        {
            cameras.Add(this);
        }

        /// <summary>
        /// When no active camera is tagged MainCamera, this falls back to the first active, enabled
        /// camera. Unity returns null in that case.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in cameras.ToArray())
                {
                    if (c.destroyed)
                    {
                        cameras.Remove(c);
                        continue;
                    }
                    if (c.gameObject == null || !c.isActiveAndEnabled) continue;
                    if (c.gameObject.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        public bool orthographic
        {
            get { return m_Orthographic; }
            set { m_Orthographic = value; }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public float aspect
        {
            get { return aspectOverride > 0f ? aspectOverride : (float)pixelWidth / Mathf.Max(1, pixelHeight); }
            set { aspectOverride = value; }
        }

        public Color backgroundColor
        {
            get { return m_BackgroundColor; }
            set { m_BackgroundColor = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }

        public float depth
        {
            get { return m_Depth; }
            set { m_Depth = value; }
        }

        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        public int pixelWidth
        {
            get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; }
        }

        /// <summary>
        /// Nothing is drawn, unlike Unity, which renders the camera into its target.
        /// </summary>
        public void Render()
        {
        }

        float HalfHeight
        {
            get { return m_OrthographicSize; }
        }

        float HalfWidth
        {
            get { return m_OrthographicSize * aspect; }
        }

        /// <summary>
        /// The mapping is orthographic even when orthographic is false, and the camera's rotation
        /// is ignored. Unity projects a perspective camera through its field of view.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var eye = transform.position;
            float x = HalfWidth == 0f ? 0.5f : (position.x - eye.x) / (2f * HalfWidth) + 0.5f;
            float y = HalfHeight == 0f ? 0.5f : (position.y - eye.y) / (2f * HalfHeight) + 0.5f;
            return new Vector3(x, y, position.z - eye.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var eye = transform.position;
            return new Vector3(eye.x + (position.x - 0.5f) * 2f * HalfWidth, eye.y + (position.y - 0.5f) * 2f * HalfHeight, eye.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Mathf.Max(1, pixelWidth), position.y / Mathf.Max(1, pixelHeight), position.z));
        }
    }
}
