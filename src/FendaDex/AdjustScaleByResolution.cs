/*
 * Scales this object's transform once at Start from the screen height compared with
 * targetResolution, either proportionally or in three fixed steps.
 */
using UnityEngine;

namespace FendaDex {
    public class AdjustScaleByResolution : MonoBehaviour {
        public bool linear;

        public int targetResolution = 2272;

        private void Scale() {
            if (linear) {
                // Linear mode: a 1136-pixel-high screen with the default 2272 gives a scale of
                // 0.5.
                this.transform.localScale = Vector3.one * (float) Screen.height / targetResolution;
            } else {
                // Stepped mode: with the default 2272, heights above 1136 give 0.25, heights above
                // 568 give 0.5, and anything else gives 1.
                if (Screen.height > targetResolution / 2.0f) {
                    this.transform.localScale = Vector3.one * 0.25f;
                } else if (Screen.height > targetResolution / 4.0f) {
                    this.transform.localScale = Vector3.one * 0.5f;
                } else {
                    this.transform.localScale = Vector3.one;
                }
            }
        }

        private void Start() {
            this.Scale();
        }
    }
}
