/*
 * Shows the tutorial mask that belongs to one pre-game booster. Awake gathers all child Images,
 * inactive ones included, and hides them. When EnterPreGameTutorial names this booster the Images
 * are enabled, and a mask for any other booster destroys itself.
 */
using System.Collections.Generic;
using Match3;
using Match3.Analytics;
using Valroren.ScreenFlow;
using FendaDex.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Match3 {
    public class PreGameBoosterTutorialMask : MonoBehaviour
    {
        [SerializeField]
        private BoosterInfo.PreGameBoosters boosterType;
        
        private List<Image> images;
        
        private void OnEnterPreGameTutorial(TPEvent tpEvent) {
            var enterPreGameTutorialEvent = (EnterPreGameTutorial) tpEvent;
            var boosterType = enterPreGameTutorialEvent.BoosterType;
            
            // Masks for other boosters are destroyed rather than hidden, so a later tutorial event
            // can't show them.
            if (boosterType != this.boosterType) {
                Destroy(gameObject);
                return;
            }

            SetMaskActive(true);
        }

        private void SetMaskActive(bool enable) {
            foreach(var image in images) {
                image.enabled = enable;
            }
        }
        
        private void Awake() {
            images = new List<Image>(GetComponentsInChildren<Image>(true));
            SetMaskActive(false); 
            FendaDex.Events.TPEventManager.AddEventListener<EnterPreGameTutorial>(OnEnterPreGameTutorial);
        }
        
        private void OnDestroy() {
            FendaDex.Events.TPEventManager.RemoveEventListener<EnterPreGameTutorial>(OnEnterPreGameTutorial);
        }
    }
}
