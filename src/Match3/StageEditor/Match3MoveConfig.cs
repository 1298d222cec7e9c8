/*
 * Asset holding the edge weights that Match3BoardGraph loads by resource path for swaps, diagonal
 * slips and teleport moves.
 */
using UnityEngine;

namespace Match3.StageEditor
{
    [CreateAssetMenu]
    public class Match3MoveConfig : ScriptableObject
    {
        public float verticalSwap = 1;
        public float horizontalSwap = 1;
        public float diagonalSlipper = 1.5f;
        public float teleportMove = 1f;
    }
}
