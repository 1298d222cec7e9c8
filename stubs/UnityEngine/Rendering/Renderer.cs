// Stand-in for UnityEngine.Renderer and MeshRenderer (headless: sorting, materials and bounds are kept, nothing is drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] int m_SortingOrder;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] Material[] m_Materials;
        [SerializeField] Bounds m_LocalBounds = new Bounds(Vector3.zero, Vector3.one);
        bool materialInstanced;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>
        /// This is true whenever the renderer is enabled on an active object, unlike Unity, where
        /// it is true only while some camera sees the renderer.
        /// </summary>
        public bool isVisible
        {
            get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set { m_SortingLayerName = string.IsNullOrEmpty(value) ? "Default" : value; }
        }

        public int sortingLayerID
        {
            get { return SortingLayer.NameToID(m_SortingLayerName); }
            set { m_SortingLayerName = SortingLayer.IDToName(value); }
        }

        /// <summary>
        /// With no materials, this creates a material named Default-Material and stores it, unlike
        /// Unity, which returns null.
        /// </summary>
        public Material sharedMaterial
        {
            get
            {
                if (m_Materials == null || m_Materials.Length == 0) m_Materials = new[] { new Material { name = "Default-Material" } };
                return m_Materials[0];
            }
            set
            {
                if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                materialInstanced = false;
            }
        }

        public Material material
        {
            get
            {
                var shared = sharedMaterial;
                if (!materialInstanced && shared != null)
                {
                    m_Materials[0] = new Material(shared) { name = shared.name + " (Instance)" };
                    materialInstanced = true;
                }
                return m_Materials[0];
            }
            set
            {
                sharedMaterial = value;
                materialInstanced = true;
            }
        }

        public Material[] sharedMaterials
        {
            get
            {
                if (m_Materials == null || m_Materials.Length == 0) return new[] { sharedMaterial };
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
                materialInstanced = false;
            }
        }

        public Material[] materials
        {
            get
            {
                var result = sharedMaterials;
                if (!materialInstanced)
                {
                    for (int i = 0; i < result.Length; i++)
                    {
                        if (result[i] != null) result[i] = new Material(result[i]) { name = result[i].name + " (Instance)" };
                    }
                    m_Materials = (Material[])result.Clone();
                    materialInstanced = true;
                }
                return result;
            }
            set
            {
                sharedMaterials = value;
                materialInstanced = true;
            }
        }

        public Bounds localBounds
        {
            get { return LocalBounds(); }
            set { m_LocalBounds = value; }
        }

        /// <summary>
        /// Only scale is applied to the size, so rotation does not grow the box as it does in
        /// Unity's world-space bounds.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds();
                var t = transform;
                var scale = t.lossyScale;
                var size = local.size;
                var worldSize = new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), Mathf.Abs(size.z * scale.z));
                return new Bounds(t.TransformPoint(local.center), worldSize);
            }
        }

        internal virtual Bounds LocalBounds()
        {
            return m_LocalBounds;
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
