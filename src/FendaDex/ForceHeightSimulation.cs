using UnityEngine;

namespace FendaDex
{
    /// <summary>
    /// Holds only a height value; the class has no behaviour of its own.
    /// </summary>
    public class ForceHeightSimulation : MonoBehaviour
    {
        /// <summary>
        /// The height.
        /// </summary>
        public int height;
    }
}
