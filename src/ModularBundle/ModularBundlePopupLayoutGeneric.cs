/*
 * Single-design bundle layout. PopulateLayout fills the price, discount and soft-currency labels
 * and sets the optional title and description terms. It also adds one BundleItemUI per
 * non-currency reward under AdditionalRewardsTransform, with icons from BundleItemListConfig. It
 * has no currency-only variant, so an empty reward list leaves the rewards area empty.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;
using FendaDex;
using System.Collections.Generic;

namespace ModularBundle
{
    public class ModularBundlePopupLayoutGeneric : ModularBundlePopupLayoutBase
    {
        public Text OriginalPriceLabel;
        public Text DiscountPriceLabel;
        public Text SoftCurrencyAmountLabel;
        public LocalizationParamsManager DiscountLabel;
        public Transform AdditionalRewardsTransform;
        public BundleItemUI AdditionalRewardsPrefab;
        public BundleItemList BundleItemListConfig;

        /// <summary>
        /// Adds rather than replaces, so each call adds another click listener.
        /// </summary>
        public override void SetBuyButtonListener(UnityAction action)
        {
            BuyButton.onClick.AddListener(action);
        }

        public override void SetCloseButtonListener(UnityAction action)
        {
            CloseButton.onClick.AddListener(action);
        }

        public override void SetTimerValue(string value)
        {
            TimerLabel.text = value;
        }

        public override void PopulateLayout(ModularBundlePopupLayoutConfig modularBundlePopupLayoutConfig)
        {
            OriginalPriceLabel.text = modularBundlePopupLayoutConfig.OriginalPrice;
            DiscountPriceLabel.text = modularBundlePopupLayoutConfig.DiscountPrice;

            // An empty key keeps the term set in the prefab.
            if (titleLocale != null && !string.IsNullOrEmpty(modularBundlePopupLayoutConfig.TitleLocaleKey))
            {
                titleLocale.Term = modularBundlePopupLayoutConfig.TitleLocaleKey;
            }

            if (offerDescriptionLocale != null && !string.IsNullOrEmpty(modularBundlePopupLayoutConfig.OfferDescriptionKey))
            {
                offerDescriptionLocale.Term = modularBundlePopupLayoutConfig.OfferDescriptionKey;
            }
            
            // Fills the discount parameter of the localized discount text with the config's
            // discount amount.
            DiscountLabel.SetParameterValue(DISCOUNT_LOC_PARAM_KEY, modularBundlePopupLayoutConfig.DiscountAmount, true);
            SoftCurrencyAmountLabel.text = modularBundlePopupLayoutConfig.SoftCurrencyAmount;

            // Each reward name is looked up in BundleItemListConfig.bundleItens, so each
            // non-currency reward needs an entry there.
            foreach (KeyValuePair<string, int> reward in modularBundlePopupLayoutConfig.RewardList)
            {
                // don't instantiates BundleItemUI if it is SC
                if (ModularBundleConstants.rewardTypes[reward.Key] != ModularBundleConstants.ModularBundleRewardTypes.Currency)
                {
                    GameObject bundleItemUIObject = TPApp.InstanceManager.Instantiate(AdditionalRewardsPrefab.gameObject, AdditionalRewardsTransform, false);
                    bundleItemUIObject.GetComponent<BundleItemUI>().SetLayout(BundleItemListConfig.bundleItens[reward.Key].icon, reward.Value.ToString());
                    bundleItemUIObject.transform.rotation = Quaternion.identity;        // without it the bundleItem is rotated after instantiation
                }
            }
        }
    }
}
