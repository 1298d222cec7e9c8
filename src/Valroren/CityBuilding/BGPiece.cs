/*
 * Serializable background prefab placed at integer X and Y positions.
 */
using System;
using UnityEngine;

namespace Valroren.CityBuilding
{
    [Serializable]
    public class BGPiece
    {
        public GameObject BGPrefab;
        public int PositionX;
        public int PositionY;
    }
}
