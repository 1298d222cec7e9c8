/*
 * Chooses a sprite from a list of candidates: the entry whose aspect ratio matches the screen and
 * whose resolution is nearest the screen height. It then scales the object against the scene
 * camera's view height. ImageByResolution holds each candidate, and AdjustByAspectRatio does the
 * selection and the scaling once at Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex {
    [Serializable]
    public class ImageByResolution {
        public int resolution;

        public Sprite image;

        /// <summary>
        /// Must equal the screen's width/height within epsilon for this entry to be considered.
        /// </summary>
        public float aspectRatio;

        public float scaleFactor = 1.0f;
    }

    [ExecuteInEditMode]
    public class ChangeSpriteByResolution : MonoBehaviour {
        public List<ImageByResolution> images = new List<ImageByResolution>();

        public Camera sceneCamera;

        public float epsilon = 0.00000012f;

        private SpriteRenderer spriteRenderer;

        private int lastResolution;

        private float lastAspectRatio;

        /// <summary>
        /// The comparison is strict, so a difference exactly equal to epsilon does not count as
        /// close.
        /// </summary>
        private bool CloseEnough(float a, float b) {
            if (Mathf.Abs(a - b) < this.epsilon) {
                return true;
            }

            return false;
        }

        private void AdjustByAspectRatio() {
            this.lastAspectRatio = (float) Screen.width / Screen.height;

            this.spriteRenderer = GetComponent<SpriteRenderer>();

            // Starting at 2000 means only matching entries within 2000 pixels of the screen height
            // can be chosen.
            var minDiff = 2000f;

            foreach (var img in this.images) {
                var aspectRatio = img.aspectRatio;
                if (this.CloseEnough(this.lastAspectRatio, aspectRatio)) {
                    var aux = Mathf.Abs(img.resolution - Screen.height);

                    // Ties keep the earlier entry because the comparison is strict. If no entry
                    // matches, the sprite already on the renderer stays.
                    if (aux < minDiff) {
                        minDiff = aux;
                        this.spriteRenderer.sprite = img.image;
                    }
                }
            }

            this.transform.localScale = Vector3.one;
            {
                var spriteHeight = this.spriteRenderer.sprite.bounds.size.y;
                var newSpriteHeight = this.sceneCamera.orthographicSize * 2.0f;

                // Example: camera size 5 gives a view height of 10, so a sprite 2 units tall gets
                // scale 10 / 2 * 2 = 10 on x and y; converting from Vector2 sets z to 0.
                this.transform.localScale = new Vector2(1f, 1f) * (float) (newSpriteHeight / spriteHeight) * 2.0f;
            }
        }

        private void Start() {
            this.AdjustByAspectRatio();
        }

        private void Update() {
        }
    }
}
