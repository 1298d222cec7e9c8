/*
 * Places the tutorial arrow above the booster button named in an EnterPreGameTutorial event. It
 * converts the corners of the button's child image to screen points through the main camera, which
 * is cached in Awake.
 */
using Match3.Analytics;
using FendaDex.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Match3 {
    public class PreGameBoosterTutorialArrow : MonoBehaviour {
        /// <summary>
        /// The screen-space gap between the button's top edge and the arrow.
        /// </summary>
        [SerializeField]
        private float yOffset = 50f;

        private RectTransform rectTransform;
        private Camera camera;
        
        private void OnEnterPreGameTutorial(TPEvent tpEvent) {
            var enterPreGameTutorialEvent = (EnterPreGameTutorial) tpEvent;
            
            var preGameBoosterButton = enterPreGameTutorialEvent.BoosterButton;
            
            var arrowPosition = CalculateArrowPosition(preGameBoosterButton);
            rectTransform.position = arrowPosition;
        }
        
        private Vector3 CalculateArrowPosition(PreGameBoosterButton preGameBoosterButton) {
            var boosterButton = preGameBoosterButton.GetComponentInChildren<Image>();
            var boosterRectTransform = boosterButton.GetComponentInChildren<RectTransform>();
            
            var worldCornersRectTranformInfo = new Vector3[4];            
            boosterRectTransform.GetWorldCorners(worldCornersRectTranformInfo);

            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that
            // order. Indexes 1 and 2 are therefore the two top corners, and their distance is the
            // length of the top edge.
            var leftUpPos = camera.WorldToScreenPoint(worldCornersRectTranformInfo[1]);
            var rightDownPos = camera.WorldToScreenPoint(worldCornersRectTranformInfo[2]);
            var distance = (Vector3.Distance(leftUpPos, rightDownPos));
            
            // For example, top corners at (100, 400) and (300, 400) with yOffset 50 give (200,
            // 450): horizontally centred and 50 above the button.
            var spawn = new Vector3(leftUpPos.x + (distance / 2), leftUpPos.y + yOffset, leftUpPos.z);
                
            return spawn;
        }
        
        private void Awake() {
            rectTransform = GetComponent<RectTransform>();
            camera = Camera.main;
            TPEventManager.AddEventListener<EnterPreGameTutorial>(OnEnterPreGameTutorial);
        }
        
        private void OnDestroy() {
            TPEventManager.RemoveEventListener<EnterPreGameTutorial>(OnEnterPreGameTutorial);
        }
    }
}
