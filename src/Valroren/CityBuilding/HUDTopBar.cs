/*
 * Top bar controller: its button handlers open the shop or lives popup through screen-flow
 * singletons, and helpers disable or find child elements.
 */
using UnityEngine;
using UnityEngine.UI;
using FendaDex;

namespace Valroren.CityBuilding
{
    public class HUDTopBar : MonoBehaviour
    {
        public Transform shellTransformReference;

        /// <summary>
        /// The coins button: opens the shop.
        /// </summary>
        public void ShowShop()
        {
            Valroren.ScreenFlow.ShopScreenFlow.instance.ShowShopPopup();
        }

        /// <summary>
        /// The lives button: opens the refill lives popup.
        /// </summary>
        public void ShowLives()
        {
            Valroren.ScreenFlow.LivesScreenFlow.instance.ShowLivesPopup(false);
        }

        public void DisableButtons()
        {
            // Passing true includes inactive children, so buttons that are hidden now stay
            // disabled when shown later.
            foreach (Button button in GetComponentsInChildren<Button>(true))
            {
                button.interactable = false;
            }
        }

        public RectTransform GetElementTransformByName(string elementName)
        {
            // Inactive children are searched too and the first name match wins; a miss logs an
            // error and returns null.
            foreach (RectTransform element in GetComponentsInChildren<RectTransform>(true))
            {
                if (element.name == elementName)
                {
                    return element;
                }
            }

            FenleLix.LogError(string.Format("HUDTopBar: could not find element {0}", elementName));
            return null;
        }
    }
}
