/*
 * Default bundle layout holding two designs in one prefab: a currency-only view and a
 * currency-plus-boosters view. PopulateLayout sets the optional title and description terms, then
 * activates one design, depending on whether the config has any non-currency rewards, and fills
 * its price, discount and currency labels. The booster design also instantiates one BundleItemUI
 * per reward under its rewards transform, taking icons from BundleItemListConfig. Buy and close
 * listeners are added to the shared buttons, so each call adds another listener.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;
using FendaDex;
using System.Collections.Generic;

namespace ModularBundle
{
    public class ModularBundlePopupLayoutDefault : ModularBundlePopupLayoutBase
    {
        /// <summary>
        /// Icon lookup table keyed by reward name, used for the instantiated reward items.
        /// </summary>
        public BundleItemList BundleItemListConfig;
        /// <summary>
        /// Prefab cloned once for each non-currency reward in the booster design.
        /// </summary>
        public BundleItemUI AdditionalRewardsPrefab;

        // SC Only Layout vars
        public GameObject SCOnlyGameObject;
        public Text SCOnlyOriginalPriceLabel;
        public Text SCOnlyDiscountPriceLabel;
        public Text SCOnlySoftCurrencyAmountLabel;
        public LocalizationParamsManager SCOnlyDiscountLabel;

        // SC + Booster Layout vars
        public GameObject SCBoosterGameObject;
        public Text SCBoosterOriginalPriceLabel;
        public Text SCBoosterDiscountPriceLabel;
        public Text SCBoosterSoftCurrencyAmountLabel;
        public LocalizationParamsManager SCBoosterDiscountLabel;
        public Transform SCBoosterAdditionalRewardsTransform;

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
            // An empty key keeps whatever term the prefab already has.
            if (titleLocale != null && !string.IsNullOrEmpty(modularBundlePopupLayoutConfig.TitleLocaleKey))
            {
                titleLocale.Term = modularBundlePopupLayoutConfig.TitleLocaleKey;
            }

            if (offerDescriptionLocale != null && !string.IsNullOrEmpty(modularBundlePopupLayoutConfig.OfferDescriptionKey))
            {
                offerDescriptionLocale.Term = modularBundlePopupLayoutConfig.OfferDescriptionKey;
            }

            // Example: rewards coins 500 and hammer 2 arrive as RewardList {hammer: 2}, so the
            // booster design is used; a coins-only bundle gives an empty list and the
            // currency-only design.
            if (modularBundlePopupLayoutConfig.RewardList.Count > 0)
                PopulateSCBoosterLayout(modularBundlePopupLayoutConfig);
            else
                PopulateSCOnlyLayout(modularBundlePopupLayoutConfig);
        }

        private void PopulateSCOnlyLayout(ModularBundlePopupLayoutConfig modularBundlePopupLayoutConfig)
        {
            SCOnlyGameObject.SetActive(true);

            SCOnlyOriginalPriceLabel.text = modularBundlePopupLayoutConfig.OriginalPrice;
            SCOnlyDiscountPriceLabel.text = modularBundlePopupLayoutConfig.DiscountPrice;
            SCOnlyDiscountLabel.SetParameterValue(DISCOUNT_LOC_PARAM_KEY, modularBundlePopupLayoutConfig.DiscountAmount, true);
            SCOnlySoftCurrencyAmountLabel.text = modularBundlePopupLayoutConfig.SoftCurrencyAmount;
        }

        private void PopulateSCBoosterLayout(ModularBundlePopupLayoutConfig modularBundlePopupLayoutConfig)
        {
            SCBoosterGameObject.SetActive(true);

            SCBoosterOriginalPriceLabel.text = modularBundlePopupLayoutConfig.OriginalPrice;
            SCBoosterDiscountPriceLabel.text = modularBundlePopupLayoutConfig.DiscountPrice;
            SCBoosterDiscountLabel.SetParameterValue(DISCOUNT_LOC_PARAM_KEY, modularBundlePopupLayoutConfig.DiscountAmount, true);
            SCBoosterSoftCurrencyAmountLabel.text = modularBundlePopupLayoutConfig.SoftCurrencyAmount;

            // Items are added under the transform without clearing it, so populating twice adds a
            // second set.
            foreach (KeyValuePair<string, int> reward in modularBundlePopupLayoutConfig.RewardList)
            {
                // don't instantiates BundleItemUI if it is SC
                if (ModularBundleConstants.rewardTypes[reward.Key] != ModularBundleConstants.ModularBundleRewardTypes.Currency)
                {
                    GameObject bundleItemUIObject = TPApp.InstanceManager.Instantiate(AdditionalRewardsPrefab.gameObject, SCBoosterAdditionalRewardsTransform, false);
                    bundleItemUIObject.GetComponent<BundleItemUI>().SetLayout(BundleItemListConfig.bundleItens[reward.Key].icon, reward.Value.ToString());
                    bundleItemUIObject.transform.rotation = Quaternion.identity;        // without it the bundleItem is rotated after instantiation
                }
            }
        }
    }
}
