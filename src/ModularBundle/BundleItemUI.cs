/*
 * Shows one bundle reward as an icon sprite and an amount text; the popups fill it through
 * SetLayout.
 */
using UnityEngine;
using UnityEngine.UI;


namespace ModularBundle
{
    public class BundleItemUI : MonoBehaviour
    {
        public Image Icon;
        public Text AmountText;

        public void SetLayout(Sprite iconSprite, string amount)
        {
            Icon.sprite = iconSprite;
            AmountText.text = amount;
        }
    }
}
