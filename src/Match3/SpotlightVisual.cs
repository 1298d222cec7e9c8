/*
 * Draws the tutorial spotlight. A fade overlay has sprite masks cut over the step's spotlighted
 * tiles, a circle mask and arrow mark a HUD booster button, a world arrow points at a lone target
 * tile, and a text box is chosen by tutorial type and step. Awake needs the SquareMask texture and
 * a Fade child, and disables the object without them. It also gives the canvas the main camera
 * when none is set and groups every text array for HideAllTutorialText. OnDestroy destroys the
 * circle mask, which ShowBoosterSpotlight moves under a HUD button, and both booster arrows.
 */
using System.Collections.Generic;
using UnityEngine;
using static Match3.BoosterInfo;

namespace Match3 {
    using static Match3TutorialPopup;

    public class SpotlightVisual : MonoBehaviour {
        /// <summary>
        /// Transform.Find with a plain name searches only direct children, so these objects must be
        /// immediate children.
        /// </summary>
        const string FadeGameObjectName = "Fade";
        const string MasksGameObjectName = "Masks";
        const string BoostersMasksGameObjectName = "BoosterMask";

        public Texture2D SquareMask;

        Transform fadeGO;
        Transform rootMasks;
        Transform rootBoosterMasks;

        [Header("Tutorial Box Texts")]
        public GameObject TutorialBoxRoot;
        public GameObject[] PopsicleText;
        public GameObject[] PopsicleLineText;
        public GameObject[] TutorialMatch3Pieces;
        public GameObject[] TutorialMatch4Pieces;
        public GameObject[] TutorialMatch5PiecesRainbow;
        public GameObject[] TutorialMatch5PiecesJam;
        public GameObject[] TutorialJamLine;
        public GameObject[] TutorialPearl;
        public GameObject[] TutorialBox;
        public GameObject[] TutorialRope;

        /// <summary>
        /// Built in Awake from the text arrays. HideAllTutorialText walks it, skipping null arrays
        /// and null entries.
        /// </summary>
        private List<GameObject[]> allTutorialTexts;

        [Header("HUD Spotlight")]
        public GameObject CircleMask;

        public GameObject BtPopsicleHUD;
        public GameObject BtPopsicleLineHUD;

        [Header("Arrows")]
        public GameObject SpotlightWorldArrow;

        public GameObject SpotlightPopsicleArrow;
        public GameObject SpotlightPopsicleLineArrow;

        void Awake() {
            if (SquareMask == null) {
                Debug.LogError("[SpotlightVisual] SquareMask sprite not found.");
                gameObject.SetActive(false);
                return;
            }

            // Expects a Canvas on this same GameObject.
            var canvas = gameObject.GetComponent<Canvas>();
            if (canvas.worldCamera == null) {
                canvas.worldCamera = Camera.main;
            }

            fadeGO = gameObject.transform.Find(FadeGameObjectName);
            if (fadeGO == null) {
                Debug.LogError("[SpotlightVisual] 'Fade' gameobject not found.");
                gameObject.SetActive(false);
                return;
            }
            // The fade stays hidden until AddTileMasks finds a spotlighted tile.
            fadeGO.gameObject.SetActive(false);

            rootMasks = gameObject.transform.Find(MasksGameObjectName);
            rootBoosterMasks = gameObject.transform.Find(BoostersMasksGameObjectName);

            allTutorialTexts = new List<GameObject[]>() {
                PopsicleText,
                PopsicleLineText,
                TutorialMatch3Pieces,
                TutorialMatch4Pieces,
                TutorialMatch5PiecesRainbow,
                TutorialMatch5PiecesJam,
                TutorialJamLine,
                TutorialPearl,
                TutorialBox,
                TutorialRope
            };
        }

        private void OnDestroy() {
            if (CircleMask) {
                Destroy(CircleMask);
            }

            if (SpotlightPopsicleArrow) {
                Destroy(SpotlightPopsicleArrow);
            }

            if (SpotlightPopsicleLineArrow) {
                Destroy(SpotlightPopsicleLineArrow);
            }
        }

        /// <summary>
        /// Removes the old masks first, then returns false when there is no board or no tile is
        /// spotlighted for this step. In that case the fade and arrow are left unchanged.
        /// </summary>
        public bool AddTileMasks(StageConfig stageConfig, int step) {
            RemoveTileMasks();
            VisualBoard visualBoard = VisualBoard.Instance;
            if (visualBoard == null) {
                return false;
            }

            var empty = true;
            for (int i = 0; i < stageConfig.gridTiles.Count; ++i) {
                if (stageConfig.gridTiles[i].IsSpotlightVisual(step)) {
                    empty = false;
                    break;
                }
            }
            if (empty) {
                return false;
            }

            int spoltightTiles = 0;
            // One sprite is created per call and shared by all masks, with a centred pivot and 4
            // pixels per unit. An 8x8 texture therefore covers 2x2 world units.
            var sprite = Sprite.Create(SquareMask, new Rect(0, 0, SquareMask.width, SquareMask.height), new Vector2(0.5f, 0.5f), 4);
            for (int i = 0; i < stageConfig.gridTiles.Count; ++i) {
                if (!stageConfig.gridTiles[i].IsSpotlightVisual(step)) {
                    continue;
                }
                var position = visualBoard.GetPiecePosition(stageConfig.gridTiles[i].x, stageConfig.gridTiles[i].y, 1);
                var go = new GameObject(string.Format("TileMask_{0}", i));
                go.transform.parent = rootMasks;
                go.transform.position = position;
                var mask = go.AddComponent<SpriteMask>();
                mask.sprite = sprite;
                // The counter ends up counting only tiles that are spotlighted but not marked for
                // input, because input tiles undo their increment. The arrow moves to each such
                // tile, so the last one wins.
                spoltightTiles++;

                if (stageConfig.gridTiles[i].IsSpotlightInput(step)) {
                    spoltightTiles--;
                    continue;
                }

                SpotlightWorldArrow.transform.position = new Vector3(go.transform.position.x, go.transform.position.y + 0.8f, -9);
            }

            // The arrow is shown only when exactly one non-input tile is spotlighted. One
            // visual-only tile plus one input tile gives a count of 1, while two visual-only tiles
            // give 2 and hide the arrow.
            SpotlightWorldArrow.SetActive(spoltightTiles == 1);
            fadeGO.gameObject.SetActive(true);
            return true;
        }

        private void RemoveTileMasks() {
            if (rootMasks == null) {
                return;
            }

            // Without includeInactive, only masks on active objects are found. Unity also defers
            // the actual destruction to the end of the frame.
            var masks = rootMasks.GetComponentsInChildren<SpriteMask>();
            foreach (var m in masks) {
                Destroy(m.gameObject);
            }
        }

        /// <summary>
        /// Boosters other than the two popsicles return before anything changes. The circle mask is
        /// reparented to the button and then zeroed locally, so it sits centred on the button. The
        /// arrow is raised by the button's height.
        /// </summary>
        public void ShowBoosterSpotlight(InGameBoosters boosters) {
            switch (boosters) {
                default:
                    return;
                case InGameBoosters.POPSICLE:
                    CircleMask.transform.SetParent(BtPopsicleHUD.transform);
                    SpotlightPopsicleArrow.transform.localPosition = new Vector3(0, BtPopsicleHUD.GetComponent<RectTransform>().rect.height, 0);
                    SpotlightPopsicleArrow.SetActive(true);

                    break;
                case InGameBoosters.POPSICLE_LINE:
                    CircleMask.transform.SetParent(BtPopsicleLineHUD.transform);
                    SpotlightPopsicleLineArrow.transform.localPosition = new Vector3(0, BtPopsicleHUD.GetComponent<RectTransform>().rect.height, 0);
                    // Moves the line arrow to z -9, keeping its x and y.
                    SpotlightPopsicleLineArrow.transform.position = new Vector3(SpotlightPopsicleLineArrow.transform.position.x, SpotlightPopsicleLineArrow.transform.position.y, -9);
                    SpotlightPopsicleLineArrow.SetActive(true);
                    break;
            }
            CircleMask.gameObject.SetActive(true);
            CircleMask.transform.localPosition = Vector3.zero;
            // Hides the board masks so only the HUD spotlight shows. ShowMatch3Masks turns them
            // back on.
            rootMasks.gameObject.SetActive(false);
        }

        /// <summary>
        /// Maps the two popsicle boosters to their tutorial types. Any other booster leaves the box
        /// unchanged.
        /// </summary>
        public void ShowTutorialBox(InGameBoosters inGameBoosters, int step) {
            TutorialType tutorialType;
            switch (inGameBoosters) {
                default:
                    return;
                case InGameBoosters.POPSICLE:
                    tutorialType = TutorialType.popsicle;
                    break;
                case InGameBoosters.POPSICLE_LINE:
                    tutorialType = TutorialType.popsicleLine;
                    break;
            }

            ShowTutorialBox(tutorialType, step);
        }

        /// <summary>
        /// An unmapped type returns and leaves the box as it is. jam and jam2 share the same texts.
        /// </summary>
        public void ShowTutorialBox(TutorialType tutorialType, int step) {
            GameObject[] tutorialText;
            switch(tutorialType) {
                default:
                    return;
                case TutorialType.popsicle:
                    tutorialText = PopsicleText;
                    break;
                case TutorialType.popsicleLine:
                    tutorialText = PopsicleLineText;
                    break;
                case TutorialType.match3Basic:
                    tutorialText = TutorialMatch3Pieces;
                    break;
                case TutorialType.specialPiecesLine:
                    tutorialText = TutorialMatch4Pieces;
                    break;
                case TutorialType.rainbow:
                    tutorialText = TutorialMatch5PiecesRainbow;
                    break;
                case TutorialType.jam:
                case TutorialType.jam2:
                    tutorialText = TutorialMatch5PiecesJam;
                    break;
                case TutorialType.jamline:
                    tutorialText = TutorialJamLine;
                    break;
                case TutorialType.pearl:
                    tutorialText = TutorialPearl;
                    break;
                case TutorialType.box:
                    tutorialText = TutorialBox;
                    break;
                case TutorialType.rope:
                    tutorialText = TutorialRope;
                    break;
            }

            // A missing array, an out-of-range step or a null entry hides the whole box. For
            // example, a two-entry PopsicleText at step 2 hides it.
            if (tutorialText == null) {
                TutorialBoxRoot.SetActive(false);
                return;
            }

            if (step >= tutorialText.Length) {
                TutorialBoxRoot.SetActive(false);
                return;
            }

            if (tutorialText[step] == null) {
                TutorialBoxRoot.SetActive(false);
                return;
            }

            // All texts are hidden first, so exactly one entry is active while the box is shown.
            HideAllTutorialText();
            TutorialBoxRoot.SetActive(true);
            tutorialText[step].SetActive(true);
        }

        private void HideAllTutorialText() {
            foreach (var tutorialTextGroup in allTutorialTexts) {
                if (tutorialTextGroup == null) {
                    continue;
                }
                foreach (var t in tutorialTextGroup) {
                    if (t == null) {
                        continue;
                    }
                    t.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Called when a booster is selected: both booster arrows are hidden and the tile masks
        /// return.
        /// </summary>
        public void ShowMatch3Masks() {
            SpotlightPopsicleArrow.SetActive(false);
            SpotlightPopsicleLineArrow.SetActive(false);
            rootMasks.gameObject.SetActive(true);
        }
    }
}
