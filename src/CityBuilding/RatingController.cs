/*
 * Connects the rating popup's buttons to the app's rating service. On Start it hides the HUD and
 * routes the back key to the cancel button.
 */
using static Valroren.CityBuilding.Map;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

namespace CityBuilding
{
    public class RatingController : MonoBehaviour
    {
        public Button cancelBt;

        public void GoToRating()
        {
            TPApp.Rating.RateButton();
        }

        public void DismissRating()
        {
            TPApp.Rating.LaterButton();
        }

        /// <summary>
        /// Invokes the cancel button's onClick, so the back key runs the same listeners as tapping
        /// that button.
        /// </summary>
        private void DismissRatingBackKey()
        {
            cancelBt.onClick.Invoke();
        }

        private void Start()
        {
            CityBuildingHUDController.instance.DisableHUD();
            TPBackKeyManager.RegisterBackKeyEvent(() => DismissRatingBackKey());
        }

        /// <summary>
        /// Please don't use this, it should be DismissRating()
        /// </summary>
        public void DontGoToRating()
        {
            TPApp.Rating.LaterButton();
        }
    }
}
