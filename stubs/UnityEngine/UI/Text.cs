// Stand-in for UnityEngine.UI.Text and UnityEngine.TextGenerator (headless: holds its text; nothing is drawn, so every character counts as visible).
namespace UnityEngine
{
    public sealed class TextGenerator
    {
        readonly int visible;

        internal TextGenerator(int visible)
        {
            this.visible = visible;
        }

        public int characterCountVisible
        {
            get { return visible; }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public TextGenerator cachedTextGenerator
        {
            get { return new TextGenerator(m_Text.Length); }
        }
    }
}
