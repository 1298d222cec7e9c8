using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FendaDex
{
    /// <summary>
    /// This class should alloy us define a Unity Cam orthographic size for a reference screen orthographic size override
    /// </summary>
    [Serializable]
    public class PerfectOverride
    {
        /// <summary>
        /// The max size of reference orthographic size.
        /// </summary>
        public int maxReferenceOrthographicSize;

        /// <summary>
        /// The min size of reference orthographic size.
        /// </summary>
        public int minReferenceOrthographicSize;

        /// <summary>
        /// Unity uses a pixel ratio normally, instead of setting orthographic size directly. The min ppu value.
        /// </summary>
        public float minPPU = 100;

        /// <summary>
        /// Unity uses a pixel ratio normally, instead of setting orthographic size directly. The max ppu value.
        /// </summary>
        public float maxPPU = 200;

        /// <summary>
        /// Gets the size of the reference orthographic.
        /// </summary>
        /// <returns>The reference orthographic size.</returns>
        /// <param name="currentResolution">Current screen height resolution</param>
        public float GetReferenceOrthographicSize(int currentResolution)
        {
            var maxMinPossibility = this.maxReferenceOrthographicSize - this.minReferenceOrthographicSize;
            var valueMinPossibility = currentResolution - this.minReferenceOrthographicSize;

            // Linear PPU between the bounds. With bounds 600 to 1200, PPU 100 to 200 and a height
            // of 900, the result is 100 + 100 * 300 / 600 = 150. Heights outside the bounds
            // extrapolate past minPPU and maxPPU.
            return this.minPPU + ((this.maxPPU - this.minPPU) * valueMinPossibility) / maxMinPossibility;
        }
    }

    /// <summary>
    /// This class is a perfect pixel calculator for a Unity2D Game. With the curren orthographic 
    /// camera ratio setting up we calculate how far the camera is from reference orthographic size
    /// that way we are able to docalculations in a good way to guarantee perfect pixels height and width. This class is aong with the Sprite ChangeSpriteByResolution
    /// </summary>
    [ExecuteInEditMode]
    public class PerfectPixel : MonoBehaviour
    {
        /// <summary>
        /// The reference orthographic size normal value
        /// </summary>
        public int referenceOrthographicSize;

        /// <summary>
        /// Unity uses a pixel per units rule to draw things in scene, the smaller the value is the
        /// largest they are draw
        /// </summary>
        public float referencePixelsPerUnit;

        /// <summary>
        /// Bool value to know if we should be using an reference override - This is helpfull specially
        /// when you want to handle a game with multiple resolution heights that may have different forms of handling graphics
        /// </summary>
        public bool overrideOrthoSize;

        /// <summary>
        /// The override options list where we should name flags of different handling reference sizes due pixel count problems.
        /// </summary>
        public List<PerfectOverride> overrides;

        /// <summary>
        /// The last size.
        /// </summary>
        private int lastSize;

        /// <summary>
        /// Used to simulate diferent heights, this is a help to simulate heights in unity editor where we cannot got arbotrary resolution sizes.
        /// The idea was listen to the game dev what height is prefered and handle this case scenario so this we got a best way to avoid height limitations.
        /// </summary>
        public ForceHeightSimulation forceHeight;

        /// <summary>
        /// When the scene iniciates, camera orth
        /// </summary>
        private void Start()
        {
            // ExecuteInEditMode makes this run in the editor too. The size is set once here
            // because Update does nothing, so a later height change needs another call.
            this.UpdateOrthoSize();
        }

        /// <summary>
        /// Finds the override.
        /// </summary>
        /// <returns>The override.</returns>
        /// <param name="size">Size.</param>
        private PerfectOverride FindOverride(int size)
        {
            // overrides must be non-null whenever overrideOrthoSize is on.
            var override1 = this.overrides.FirstOrDefault(x =>
            {
                // Both bounds are inclusive, and the first override in list order that matches
                // wins.
                return (x.minReferenceOrthographicSize <= size) && (size <= x.maxReferenceOrthographicSize);
            });

            return override1;
        }

        /// <summary>
        /// Gets the current height.
        /// </summary>
        /// <returns>The current height.</returns>
        public int GetCurrentHeight()
        {
            if (this.forceHeight != null)
            {
                // A forced height replaces the real screen height for trying other heights in the
                // editor.
                return this.forceHeight.height;
            }

            return Screen.height;
        }

        /// <summary>
        /// Needs a Camera on the same GameObject.
        /// </summary>
        private void UpdateOrthoSize()
        {
            // Screen value we want snap to use
            this.lastSize = this.GetCurrentHeight();

            // You are going to use below code to make orthographik Camera see 1 physics unit per pixel and
            // A reference screen is somehow logically expected to be defined.
            // This code uses a ppu and a fixed orthographic size in function of screen size
            // so we are able to make perfect pixels with a logical snap in a game design as an example in a 2D platformer.
            var unitPerPixel = this.referenceOrthographicSize / this.referencePixelsPerUnit;
            // Sizes snap to multiples of this half step. A reference size of 5 at 100 PPU gives
            // unitPerPixel 0.05 and a step of 0.025.
            var halfUnitPerPixel = (1 / 2.0f) * unitPerPixel;

            PerfectOverride currentOverride = null;

            if (this.overrideOrthoSize)
            {
                currentOverride = this.FindOverride(this.lastSize);
            }

            // The override returns a pixels-per-unit value, which is used here in place of the
            // reference PPU.
            var referencePixelsPerUnit = currentOverride == null
                ? this.referencePixelsPerUnit
                : currentOverride.GetReferenceOrthographicSize(this.lastSize);

            // Ortho size is half the visible height in units, so 1080 px at 100 PPU gives 5.4.
            var referenceOrthographicSize = (this.lastSize / referencePixelsPerUnit) * (1 / 2.0f);

            // Rounds to the nearest whole step. 5.41 / 0.025 = 216.4 rounds to 216, which gives
            // 5.4.
            var newSizeValue = Mathf.Round(referenceOrthographicSize / halfUnitPerPixel);

            // At least one step, so a zero or tiny height never yields size 0.
            newSizeValue = Mathf.Max(1, newSizeValue);
            referenceOrthographicSize = newSizeValue * halfUnitPerPixel;
            // End of camera customization for size

            // Change the camera ortho size
            this.GetComponent<Camera>().orthographicSize = referenceOrthographicSize;
        }

        private void Update()
        {
        }
    }
}
