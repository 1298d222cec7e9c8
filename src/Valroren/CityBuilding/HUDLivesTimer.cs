using Match3;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.CityBuilding
{
    /// <summary>
    /// The top bar's refill timer under the lives: "mm:ss" to the next life from LivesManager, or the "full" text.
    /// </summary>
    public class HUDLivesTimer : MonoBehaviour
    {
        public Text timerText;

        private const string LIVES_FULL_LOCALE_KEY = "hud_lives_full";

        /// <summary>
        /// Shows "full" when lives are at the maximum or the timer is negative. Otherwise it shows
        /// minutes and seconds.
        /// </summary>
        public void UpdateTimer()
        {
            LivesManager livesManager = LivesManager.instance;
            double timer = livesManager.LivesTimer();
            if (livesManager.CurrentLives >= PlayerStatus.MAX_LIVES || timer < 0)
            {
                timerText.text = LocalizationManager.GetTermTranslation(LIVES_FULL_LOCALE_KEY);
                return;
            }

            // Truncates to whole seconds. Example: 125.7 seconds gives 125, shown as "02:05"; 3600
            // seconds shows as "60:00".
            int seconds = timer > 0 ? (int)timer : 0;
            timerText.text = string.Format("{0}:{1}", (seconds / 60).ToString("00"), (seconds % 60).ToString("00"));
        }

        /// <summary>
        /// Refreshes every frame because no event signals the countdown ticking.
        /// </summary>
        private void Update()
        {
            UpdateTimer();
        }
    }
}
