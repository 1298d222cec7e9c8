/*
 * Defines the contract the bundle popup uses to drive any layout prefab: wire the buy and close
 * actions, show the timer text and fill in a layout config. The base class adds the serialized
 * title, description, buttons and timer label that both concrete layouts share.
 */
using ModularBundle;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;

namespace ModularBundle
{
    public abstract class ModularBundlePopupLayoutAbstract : MonoBehaviour
    {
        /// <summary>
        /// Name of the discount parameter inside the discount label's localized text.
        /// </summary>
        protected const string DISCOUNT_LOC_PARAM_KEY = "discount";

        public abstract void SetBuyButtonListener(UnityAction action);
        public abstract void SetCloseButtonListener(UnityAction action);
        public abstract void SetTimerValue(string value);
        public abstract void PopulateLayout(ModularBundlePopupLayoutConfig modularBundlePopupLayoutConfig);
    }

    public abstract class ModularBundlePopupLayoutBase : ModularBundlePopupLayoutAbstract
    {
        [SerializeField]
        protected Localize titleLocale;
        [SerializeField]
        protected Localize offerDescriptionLocale;

        [SerializeField]
        protected Button BuyButton;
        [SerializeField]
        protected Button CloseButton;

        [SerializeField]
        protected Text TimerLabel;
    }
}
