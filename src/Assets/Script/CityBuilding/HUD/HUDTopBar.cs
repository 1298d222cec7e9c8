using UnityEngine;
using UnityEngine.UI;
using FendaDex;

namespace Valroren.CityBuilding
{
    public class HUDTopBar : MonoBehaviour
    {
        public Transform shellTransformReference;

        public void DisableButtons()
        {
            foreach (Button button in GetComponentsInChildren<Button>(true))
            {
                button.interactable = false;
            }
        }

        public RectTransform GetElementTransformByName(string elementName)
        {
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
