/*
 * Each frame, writes the remaining time of the current parallel event, formatted by TimerFormater,
 * into timerText; with no event manager or config the text keeps its last value.
 */
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.SpecialEvents
{
    public class SpecialEventTimer : MonoBehaviour
    {
        private const string TIMER_DELIMITER = "dynamicDelimiter";

        public Text timerText;

        private void UpdateTimer()
        {
            var parallelEventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;
            if (parallelEventManager == null || parallelEventManager.eventConfig == null)
            {
                return;
            }

            timerText.text = TimerFormater.FormatTimer(parallelEventManager.eventConfig.GetRemainingTime(), TIMER_DELIMITER);
        }

        private void Update()
        {
            UpdateTimer();
        }
    }
}
