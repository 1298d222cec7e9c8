/*
 * Caches the child Text on Awake. When the button is selected, it gives that text a fixed color
 * and makes its Toggle interactable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CityBuilding
{
    public class TabletButton : MonoBehaviour
    {
        public Text ButtonText;
        void Awake()
        {
            ButtonText = GetComponentInChildren<Text>();
        }

        public void ChangeButtonSelectedColor()
        {
            ButtonText.color = new Color32(81, 106, 139, 255);
            GetComponent<Toggle>().interactable = true;
        }
    }
}
