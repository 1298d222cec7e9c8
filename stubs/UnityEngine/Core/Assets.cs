// Stand-in for UnityEngine's asset types (headless engine stand-in): ScriptableObject, TextAsset and blank art.
using System;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.FillDefaults(so, 0);
            so.name = "";
            Messages.Invoke(so, "Awake");
            Messages.Invoke(so, "OnEnable");
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var t in asm.GetTypes())
                {
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
                }
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        readonly string textValue;
        readonly byte[] bytesValue;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            textValue = text;
            bytesValue = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            bytesValue = bytes;
            textValue = Encoding.UTF8.GetString(bytes);
        }

        public string text { get { return textValue; } }

        public byte[] bytes { get { return bytesValue; } }

        public override string ToString()
        {
            return textValue;
        }
    }

    public class Texture : Object
    {
        public int width { get; set; } = 1;
        public int height { get; set; } = 1;
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D() : this(1, 1)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(1, width * height)];
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height)
        {
        }

        public static Texture2D whiteTexture { get { return new Texture2D(1, 1); } }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped here, whereas Unity repeats them when
            // wrapMode is Repeat.
            return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// Does nothing here, whereas Unity copies pixels from the active render target into the
        /// texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        /// <summary>
        /// Returns true for any non-null data and leaves size and pixels as they were, whereas
        /// Unity decodes PNG or JPG data, resizes the texture and returns false when decoding
        /// fails.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            return data != null;
        }

        /// <summary>
        /// Gives an all-black PNG of the texture's size whatever its pixels are, whereas Unity
        /// encodes the stored pixels.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            return BlankImage.Png(width, height);
        }

        public byte[] EncodeToJPG()
        {
            return BlankImage.Png(width, height);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; } = new Texture2D(1, 1);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; set; }
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0f)); } }
        public float pixelsPerUnit { get { return 100f; } }
        public Vector4 border { get; set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture == null ? "" : texture.name };
        }

        /// <summary>
        /// The pixelsPerUnit argument is dropped, so the sprite reports 100 whatever is passed,
        /// unlike Unity.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot);
        }
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip reports one second, 44100 samples at 44100 Hz and one channel, whatever it
        /// holds, unlike Unity.
        /// </summary>
        public float length { get { return 1f; } }
        public int samples { get { return 44100; } }
        public int frequency { get { return 44100; } }
        public int channels { get { return 1; } }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader with the given name, whereas Unity returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }

        public static int PropertyToID(string name)
        {
            return name.GetHashCode();
        }
    }

    public class Material : Object
    {
        public Material()
        {
        }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; }

        readonly System.Collections.Generic.Dictionary<string, object> properties = new System.Collections.Generic.Dictionary<string, object>();

        public void SetFloat(string property, float value) { properties[property] = value; }
        public void SetFloat(int id, float value) { properties[id.ToString()] = value; }
        public float GetFloat(string property) { object v; return properties.TryGetValue(property, out v) && v is float ? (float)v : 0f; }
        public void SetColor(string property, Color value) { properties[property] = value; if (property == "_Color") color = value; }
        public void SetColor(int id, Color value) { properties[id.ToString()] = value; }
        public Color GetColor(string property) { object v; return properties.TryGetValue(property, out v) && v is Color ? (Color)v : color; }
        public void SetInt(string property, int value) { properties[property] = value; }
        public void SetTexture(string property, Texture value) { properties[property] = value; }
        public void SetVector(string property, Vector4 value) { properties[property] = value; }
        /// <summary>
        /// Always true here, whereas Unity returns false for a property the material's shader
        /// lacks.
        /// </summary>
        public bool HasProperty(string property) { return true; }
        public bool SetPass(int pass) { return true; }
        public void EnableKeyword(string keyword) { properties["kw:" + keyword] = true; }
        public void DisableKeyword(string keyword) { properties.Remove("kw:" + keyword); }
    }

    public class Font : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class AnimationClip : Object
    {
        public float length { get { return 1f; } }
    }

    // A clip's event: at "time" (seconds into the state) the Animator sends "functionName" to its object's components.
    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
    }

    public class PhysicsMaterial2D : Object
    {
    }

    internal static class BlankImage
    {
        internal static byte[] Png(int width, int height)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                var sig = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };
                ms.Write(sig, 0, sig.Length);
                var ihdr = new byte[13];
                WriteInt(ihdr, 0, Math.Max(1, width));
                WriteInt(ihdr, 4, Math.Max(1, height));
                ihdr[8] = 8;
                ihdr[9] = 2;
                Chunk(ms, "IHDR", ihdr);
                int w = Math.Max(1, width), h = Math.Max(1, height);
                var raw = new byte[h * (w * 3 + 1)];
                using (var z = new System.IO.MemoryStream())
                {
                    using (var deflate = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) deflate.Write(raw, 0, raw.Length);
                    Chunk(ms, "IDAT", z.ToArray());
                }
                Chunk(ms, "IEND", new byte[0]);
                return ms.ToArray();
            }
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void Chunk(System.IO.Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteInt(len, 0, data.Length);
            s.Write(len, 0, 4);
            var typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc(typeBytes, 0xFFFFFFFFu);
            crc = Crc(data, crc) ^ 0xFFFFFFFFu;
            var c = new byte[4];
            WriteInt(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }

        static uint Crc(byte[] data, uint crc)
        {
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }
    }
}
