// Stand-in for UnityEngine.Collider, BoxCollider, Collider2D and BoxCollider2D (headless: shapes and world bounds only, no physics).
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>
        /// Only scale is applied to the size, so a rotated collider keeps its unrotated extents,
        /// unlike Unity, whose bounds enclose the rotated shape. Bounds are also computed while the
        /// collider is disabled, where Unity gives empty bounds.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds();
                var t = transform;
                var scale = t.lossyScale;
                var size = local.size;
                return new Bounds(t.TransformPoint(local.center), new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), Mathf.Abs(size.z * scale.z)));
            }
        }

        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override Bounds LocalBounds()
        {
            return new Bounds(m_Center, m_Size);
        }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;

        public Vector2 offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        /// <summary>
        /// As with Collider, rotation is ignored and the bounds do not turn empty when the collider
        /// is disabled.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var t = transform;
                var scale = t.lossyScale;
                var size = LocalSize();
                var center = t.TransformPoint(new Vector3(m_Offset.x, m_Offset.y, 0f));
                return new Bounds(center, new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0f));
            }
        }

        internal virtual Vector2 LocalSize()
        {
            return Vector2.zero;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Vector2 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override Vector2 LocalSize()
        {
            return m_Size;
        }
    }
}
