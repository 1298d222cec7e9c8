/*
 * Builds the city background from pieces supplied by each loaded story DLC. The constructor stores
 * the bound object and immediately loads every DLC's piece list. Each piece prefab is instantiated
 * at a grid position, and the bound object is then moved and scaled to that list's values, so the
 * last list processed sets the bounds that GetBGBounds reads from its BoxCollider2D.
 */
using UnityEngine;
using UnityEngine.UI;
using FendaDex;
using CityBuilding;
using System.Collections.Generic;

namespace Valroren.CityBuilding
{
    public class BGManager
    {
        public GameObject Bound;
        public const float BG_ORIGIN_X = -17.95867f;
        public const float BG_ORIGIN_Y = -6.451807f;
        public const float BG_ORIGIN_Z = 0.8699999f;

        public const float BG_OFFSET_X = 10.239998f;
        public const float BG_OFFSET_Y = 10.235903f;

        public BGManager(GameObject bound)
        {
            Bound = bound;
            LoadPieces();
        }

        public void AddBGPieceConfig(BGPieceList bgPieceList)
        {
            foreach (BGPiece bgPiece in bgPieceList.BGPieces)
            {
                GameObject instantiatedBG = TPApp.InstanceManager.Instantiate(bgPiece.BGPrefab);
                instantiatedBG.transform.localPosition = CalculateBgPiecePosition(bgPiece);
            }
            RecalculateBounds(bgPieceList);
        }

        void RecalculateBounds(BGPieceList bgPieceList)
        {
            Bound.transform.localPosition = bgPieceList.BoundPosition;
            Bound.transform.localScale = bgPieceList.BoundLocalScale;
        }

        public Bounds GetBGBounds()
        {
            BoxCollider2D collider = Bound.GetComponent<BoxCollider2D>();
            return collider.bounds;
        }

        /// <summary>
        /// Grid cell (2, 1) lands at x = -17.95867 + 2 × 10.239998 = 2.521326 and y = -6.451807 +
        /// 10.235903 = 3.784096, with z fixed at 0.8699999.
        /// </summary>
        public static Vector3 CalculateBgPiecePosition(BGPiece bgPiece)
        {
            return new Vector3(BG_ORIGIN_X + BG_OFFSET_X * bgPiece.PositionX, BG_ORIGIN_Y + BG_OFFSET_Y * bgPiece.PositionY, BG_ORIGIN_Z);
        }

        void LoadPieces()
        {
            List<IStoryPackage> dlcLoaded = StoryDLCManager.Instance.LoadedDLCs;
            foreach (IStoryPackage dlc in dlcLoaded)
            {
                BGPieceList bgPieceList = dlc.GetBGDlcConfig();
                AddBGPieceConfig(bgPieceList);
            }
        }
    }
}
