/*
 * Limits player input during the spotlight tutorial. LockMatch3Input rebuilds one box collider per
 * board cell and sorts it under one of two roots by the step's spotlight flags. FullMatch3Lock and
 * PartialMatch3Unlock toggle the root for cells that are spotlighted but not marked for input. The
 * HUD can be narrowed to one booster button or switched off entirely, and UnlockHud restores it
 * when the component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Match3.BoosterInfo;

namespace Match3 {
    public class SpotlightInput : MonoBehaviour {
        public GraphicRaycaster HudGraphicRaycaster;

        public GameObject BtPopsicleHUD;
        public GameObject BtPopsicleLineHUD;

        public GameObject LockColliderRoot;
        public GameObject UnlockColliderRoot;

        public bool LockMatch3Input(StageConfig stageConfig, int step) {
            // Unity defers Destroy to the end of the frame, so the old colliders remain alongside
            // the new ones until then.
            Clear();

            var visualBoard = VisualBoard.Instance;
            if (visualBoard == null) {
                return false;
            }

            HashSet<int> tilesCache = new HashSet<int>();
            bool gridAllHidden = true;

            foreach (var tile in stageConfig.gridTiles) {
                if (!tile.IsSpotlightVisual(step)) {
                    continue;
                }

                gridAllHidden = false;
                if (tile.IsSpotlightInput(step)) {
                    continue;
                } 

                // Packs the coordinates into one int that stays unique while y is below 1000. For
                // example, (3, 7) becomes 3007.
                tilesCache.Add(tile.x * 1000 + tile.y);
            }

            // Returns false when no tile is spotlighted for this step. By then the old colliders
            // have already been cleared.
            if (gridAllHidden) {
                return false;
            }

            // Loops over the full board size, not just gridTiles, so every cell gets a collider.
            for (int x = 0; x < Match3Constants.BOARD_WIDTH; x++) {
                for (int y = 0; y < Match3Constants.BOARD_HEIGHT; y++) {
                    // Cells that are spotlighted but not marked for input go under
                    // UnlockColliderRoot. All other cells, including spotlighted input cells, go
                    // under LockColliderRoot.
                    GameObject parentGameObject = tilesCache.Contains(x * 1000 + y) ? UnlockColliderRoot : LockColliderRoot;

                    var pos = visualBoard.GetPiecePosition(x, y, 1);
                    // x and y are joined with no separator, so (1, 12) and (11, 2) both get the
                    // name TouchBlocker_112. Nothing here looks colliders up by name.
                    var go = new GameObject(string.Format("TouchBlocker_{0}{1}", x, y));
                    go.transform.parent = parentGameObject.transform;
                    go.transform.position = new Vector3(pos.x, pos.y, 0);
                    var bc = go.AddComponent<BoxCollider>();
                }
            }

            return true;
        }

        private void Clear() {
            foreach (Transform child in UnlockColliderRoot.transform) {
                Destroy(child.gameObject);
            }

            foreach (Transform child in LockColliderRoot.transform) {
                Destroy(child.gameObject);
            }
        }

        public void FullMatch3Lock() {
            if (UnlockColliderRoot == null) {
                return;
            }
            UnlockColliderRoot.SetActive(true);
        }

        public void PartialMatch3Unlock() {
            if (UnlockColliderRoot == null) {
                return;
            }
            UnlockColliderRoot.SetActive(false);
        }

        /// <summary>
        /// Boosters other than the two popsicles return with no change. Only a Graphic on exactly
        /// the button's GameObject keeps its raycast target, so Graphics on the button's children
        /// are turned off too.
        /// </summary>
        public void LockHud(InGameBoosters boosters) {
            GameObject hudBoosterGameobject;
            switch (boosters) {
                default:
                    return;
                case InGameBoosters.POPSICLE:
                    hudBoosterGameobject = BtPopsicleHUD;
                    break;
                case InGameBoosters.POPSICLE_LINE:
                    hudBoosterGameobject = BtPopsicleLineHUD;
                    break;
            }

            var allGraphics = HudGraphicRaycaster.gameObject.GetComponentsInChildren<Graphic>();
            foreach (var g in allGraphics) {
                if (g.gameObject == hudBoosterGameobject) {
                    continue;
                }
                g.raycastTarget = false;
            }
        }

        /// <summary>
        /// Disables the whole raycaster and leaves each Graphic's raycastTarget as it is.
        /// </summary>
        public void LockHud() {
            if (HudGraphicRaycaster) {
                HudGraphicRaycaster.enabled = false;
            }
        }

        /// <summary>
        /// Sets raycastTarget to true on every Graphic, including ones that were false before any
        /// lock.
        /// </summary>
        public void UnlockHud() {
            if (!HudGraphicRaycaster) {
                return;
            }
            HudGraphicRaycaster.enabled = true;
            var allGraphics = HudGraphicRaycaster.gameObject.GetComponentsInChildren<Graphic>();
            foreach (var g in allGraphics) {
                g.raycastTarget = true;
            }
        }

        private void OnDestroy() {
            UnlockHud();
        }
    }
}
