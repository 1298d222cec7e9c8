// Stand-in for Fungus's Writer and WriterAudio (Fungus): the typewriter parts of a Say Dialog; here text shows at once, so they only hold their enabled state.
using UnityEngine;

namespace Fungus
{
    [AddComponentMenu("")]
    public class Writer : MonoBehaviour
    {
    }

    [AddComponentMenu("")]
    public class WriterAudio : MonoBehaviour
    {
    }
}
