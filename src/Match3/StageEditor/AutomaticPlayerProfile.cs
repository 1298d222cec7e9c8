/*
 * Asset of eight integer settings with defaults of 1 or 3, creatable from Unity's asset menu.
 */
using UnityEngine;

namespace Match3.StageEditor
{
    [CreateAssetMenu()]
    public class AutomaticPlayerProfile : ScriptableObject
    {
        public int specials = 1;
        public int grass = 1;
        public int chain = 1;
        public int box = 1;
        public int juice = 3;
        public int goal = 3;
        public int treasure = 3;
        public int bubbleAware = 3;
    }
}
