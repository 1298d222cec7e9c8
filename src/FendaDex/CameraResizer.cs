/*
 * Sets an orthographic camera's size from the screen aspect ratio, so that the visible half-width
 * stays within maxCameraWidth and the size never exceeds targetCameraSize, and then raises the
 * static OnCameraAdjusted event. Start caches the Camera and runs the adjustment. The computed
 * aspect ratio, size and width stay readable as properties, and the component that last adjusted
 * is exposed as instance.
 */
using UnityEngine;

namespace FendaDex {
    [ExecuteInEditMode]
    public class CameraResizer : MonoBehaviour {
        public float targetCameraSize = 2.844883f;

        public float maxCameraWidth = 1.905064f;

        private float epsilon = 0.00000012f;

        public delegate void OnCameraAdjustedHandler();

        public static event OnCameraAdjustedHandler OnCameraAdjusted;

        public float aspectRatio { get; private set; }

        public float cameraSize { get; private set; }

        public float cameraWidth { get; private set; }

        public Camera camera { get; private set; }

        public static CameraResizer instance { get; private set; }

        /// <summary>
        /// Uses the camera cached in Start, so calling this before Start has run finds no camera.
        /// </summary>
        public void AdjustCameraSize() {
            instance = this;
            this.aspectRatio = (float) Screen.width / Screen.height;

            this.cameraSize = this.camera.orthographicSize;
            // The half-width is worked out from the camera's size before this adjustment.
            this.cameraWidth = this.cameraSize * this.aspectRatio;

            float expectedCameraSize;

            if ((this.cameraWidth - this.maxCameraWidth > this.epsilon && 
                this.cameraWidth < this.maxCameraWidth)) {
                expectedCameraSize = this.targetCameraSize;
            } else {
                // Example: at aspect 0.5625 (9:16), 1.905064 / 0.5625 ≈ 3.387, so the size is
                // clamped to 2.844883; at aspect 0.75 the result ≈ 2.540 is used as is.
                expectedCameraSize = Mathf.Min(this.maxCameraWidth * 1 / this.aspectRatio,
                    this.targetCameraSize);
            }

            if (!this.camera.orthographicSize.Equals((expectedCameraSize))) {
                this.camera.orthographicSize = expectedCameraSize;
            }

            // Subscribers are notified after every adjustment, even when the size did not change.
            if (OnCameraAdjusted != null) {
                OnCameraAdjusted();
            }
        }

        private void Start() {
            this.camera = GetComponent<Camera>();

            this.AdjustCameraSize();

            instance = this;
        }
    }
}
