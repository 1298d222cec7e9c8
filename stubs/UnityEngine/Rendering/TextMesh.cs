// Stand-in for UnityEngine.TextMesh (headless: holds its text, nothing is drawn).
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        [SerializeField] string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }
    }
}
