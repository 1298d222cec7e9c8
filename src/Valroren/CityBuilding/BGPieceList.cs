/*
 * Asset holding background pieces plus the position and scale of their bounds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valroren.CityBuilding
{
    public class BGPieceList : ScriptableObject
    {
        public List<BGPiece> BGPieces;
        public Vector3 BoundPosition;
        public Vector3 BoundLocalScale;
    }
}
