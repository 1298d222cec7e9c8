/*
 * Shows a smoothed frame rate and the total allocated memory in two Text fields. Update folds each
 * unscaled frame time into an exponential moving average and refreshes the FPS text every frame.
 * The memory text is refreshed once the accumulated time passes RefreshRateInSeconds.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;

namespace FendaDex {
    public class PerfomanceDebugUI : MonoBehaviour {
        private const string FPS_FORMAT = "{1:0.} fps ({0:0.0} ms)";
		private const string MEMORY_FORMAT = "{0:0.0} Mb";

		/// <summary>
		/// Converts bytes to decimal megabytes, where 1 Mb is 10^6 bytes.
		/// </summary>
		private const float MEMORY_TO_MB = 0.000001f;
		private const float SEC_TO_MSEC = 1000.0f;

        public float RefreshRateInSeconds = 2f;
        /// <summary>
        /// Weight given to the newest frame in the moving average, between 0 and 1; higher values
        /// react faster.
        /// </summary>
        public float SmoothFactor = 0.1f;

        [Required] public Text FpsText;
        [Required] public Text MemoryText;

		private float smoothDeltaTime = 0.0f;

        private float msec;
        private float fps;

        private float accumulatedTime = 0;

        private void UpdateMemoryText() {
            MemoryText.text = MEMORY_FORMAT.FormatInvariant(Profiler.GetTotalAllocatedMemoryLong() * MEMORY_TO_MB);
        }

        private void UpdateFpsText() {
            FpsText.text = FPS_FORMAT.FormatInvariant(fps, msec);
        }

        // Use this for initialization
        private void Start() {
            MemoryText.ThrowIfNull(nameof(MemoryText));
            FpsText.ThrowIfNull(nameof(FpsText));

            UpdateFpsText();
            UpdateMemoryText();
        }

        // Update is called once per frame
        private void Update() {
			// Example: with SmoothFactor 0.1 and an average of 0.02 s, a 0.03 s frame moves the
			// average to 0.021 s.
			smoothDeltaTime += (Time.unscaledDeltaTime - smoothDeltaTime) * SmoothFactor;

            msec = smoothDeltaTime * SEC_TO_MSEC;
            // The average starts at zero and climbs toward the real frame time, so the first
            // readings are inflated.
            fps = 1 / smoothDeltaTime;

            UpdateFpsText();

            accumulatedTime += Time.unscaledDeltaTime;

            if (accumulatedTime > RefreshRateInSeconds)
            {
                UpdateMemoryText();
                // The counter is reset to zero rather than reduced, so any time past the interval
                // is dropped.
                accumulatedTime = 0;
            }
        }
    }
}
