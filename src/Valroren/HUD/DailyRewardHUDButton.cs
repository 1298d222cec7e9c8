/*
 * Shows the daily reward button on the HUD only while the feature is enabled, with a tutorial
 * arrow until the player first opens it; a click opens the daily reward popup and records the
 * tutorial as seen.
 */
using UnityEngine;
using UnityEngine.UI;
using Valroren.CityBuilding.ScreenFlow;
using Valroren.DailyReward;

namespace Valroren.HUD
{
    /// <summary>
    /// Guarantees the Button that Start fetches with GetComponent.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class DailyRewardHUDButton : MonoBehaviour
    {      
        public GameObject tutorialArrow;

        private void Start()
        {
            DailyRewardManager manager = DailyRewardManager.instance;

            if (manager.IsDailyRewardDisabled())
            {
                tutorialArrow.SetActive(false);
                gameObject.SetActive(false);
                return;
            }
            
            if (manager.GetTutorialSeen() == 0)
            {              
                tutorialArrow.SetActive(true);
            }
            else
            {              
                tutorialArrow.SetActive(false);
            }

            Button button = GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                MapScreenFlowController.Instance.ShowDailyReward();
                tutorialArrow.SetActive(false);
                manager.SetTutorialSeen();
            });
        }
    }
}
