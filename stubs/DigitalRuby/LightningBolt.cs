// Stand-in for DigitalRuby's Thunder and Lightning (plain renderer): a bolt prefab script holds its settings; a trigger draws nothing.
using System;
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    [Serializable]
    public struct RangeOfFloats
    {
        public float Minimum;
        public float Maximum;
    }

    public class LightningBoltPrefabScript : MonoBehaviour
    {
        public Color GlowTintColor = new Color(0.1f, 0.2f, 1.0f, 1.0f);
        public Color LightningTintColor = Color.white;
        public RangeOfFloats DelayRange;
        public GameObject Destination;

        /// <summary>
        /// This stub draws nothing, unlike the library, whose Trigger creates a bolt.
        /// </summary>
        public virtual void Trigger(Vector3? start, Vector3? end)
        {
        }
    }
}
