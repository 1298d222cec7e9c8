/*
 * Shows recent log lines in a UI Text. The most recently enabled instance is kept in a static
 * field so that the static RefreshLogs can redraw it, and disabling an older instance leaves a
 * newer one registered.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FendaDex
{
    public class FenleLixUI : MonoBehaviour
    {
        private const int DEFAULT_VISIBLE_LOGS = 50;

        private static FenleLixUI activeInstance;

        public Text logText;

        public int visibleLogs = DEFAULT_VISIBLE_LOGS;

        public static void RefreshLogs()
        {
            if (activeInstance != null)
            {
                activeInstance.UpdateLogText();
            }
        }

        private void OnEnable()
        {
            activeInstance = this;
            UpdateLogText();
        }

        private void OnDisable()
        {
            if (activeInstance == this)
            {
                activeInstance = null;
            }
        }

        private void UpdateLogText()
        {
            if (logText == null)
            {
                return;
            }

            var history = FenleLix.GetLogHistory(visibleLogs);
            // Lines are joined with newlines, and a null history clears the text.
            logText.text = history == null ? string.Empty : string.Join("\n", history);
        }
    }
}
