// Stand-in for UnityEngine.SpriteRenderer and SpriteMask (headless: sprite, color, flips and size are kept, nothing is drawn).
namespace UnityEngine
{
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX;
        [SerializeField] bool m_FlipY;
        [SerializeField] SpriteDrawMode m_DrawMode;
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public bool flipX
        {
            get { return m_FlipX; }
            set { m_FlipX = value; }
        }

        public bool flipY
        {
            get { return m_FlipY; }
            set { m_FlipY = value; }
        }

        public SpriteDrawMode drawMode
        {
            get { return m_DrawMode; }
            set { m_DrawMode = value; }
        }

        public Vector2 size
        {
            get
            {
                if (m_DrawMode == SpriteDrawMode.Simple && m_Sprite != null)
                {
                    var s = m_Sprite.bounds.size;
                    return new Vector2(s.x, s.y);
                }
                return m_Size;
            }
            set { m_Size = value; }
        }

        /// <summary>
        /// The bounds here are centred on the origin and sized from the sprite alone. They drop the
        /// pivot offset that Unity's sprite bounds carry.
        /// </summary>
        internal override Bounds LocalBounds()
        {
            if (m_Sprite == null && m_DrawMode == SpriteDrawMode.Simple) return new Bounds(Vector3.zero, Vector3.zero);
            var s = size;
            return new Bounds(Vector3.zero, new Vector3(s.x, s.y, 0f));
        }
    }

    public class SpriteMask : Renderer
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        internal override Bounds LocalBounds()
        {
            if (m_Sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
            var s = m_Sprite.bounds.size;
            return new Bounds(Vector3.zero, new Vector3(s.x, s.y, 0f));
        }
    }
}
