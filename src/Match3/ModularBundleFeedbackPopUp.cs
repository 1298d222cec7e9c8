/*
 * Shows the outcome of a bundle purchase. SetFeedbackType picks the success or failure
 * localization terms for the title and body, then SetBundleRewards fills the reward row from the
 * bundle config. Soft-currency rewards go to a single summed currency slot, and other rewards go
 * to up to three BonusItems slots whose icons come from a BundleItemList asset loaded from
 * Resources. The plus icon between the two groups is shown only when both are present, and on
 * failure the reward images are tinted gray.
 */
using I2.Loc;
using ModularBundle;
using System.Collections.Generic;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

namespace Match3
{
	public class ModularBundleFeedbackPopup : PopupBase
	{
        /// <summary>
        /// Color applied to the reward images when the transaction failed.
        /// </summary>
        public Color UnsuccessGrayColor;

		public Localize TitleLocalize;
		public Localize TextLocalize;

		public GameObject SoftCurrencyItem;
		public Text SoftCurrencyValue;

		public GameObject BonusItemsList;
		/// <summary>
		/// Fixed slots for non-currency rewards; SetBundleRewards fills at most the first three.
		/// </summary>
		public BundleItemUI[] BonusItems;

		public GameObject PlusIcon;

        private const string UNSUCCESS_TITLE_LOCALE_KEY = "purchase_failure_title";
        private const string UNSUCCESS_TEXT_LOCALE_KEY = "purchase_failure_text";
        private const string SUCCESS_TITLE_LOCALE_KEY = "purchase_success_title";
        private const string SUCCESS_TEXT_LOCALE_KEY = "purchase_success_text";
         
		/// <summary>
		/// Call after the popup is shown, since this also builds the whole reward row for the given
		/// config.
		/// </summary>
		public void SetFeedbackType(bool successfulTransaction, ModularBundleConfig bundleConfig)
		{
			if (successfulTransaction)
			{
				TitleLocalize.SetTerm(SUCCESS_TITLE_LOCALE_KEY);
				TextLocalize.SetTerm(SUCCESS_TEXT_LOCALE_KEY);
			}
			else
			{
				TitleLocalize.SetTerm(UNSUCCESS_TITLE_LOCALE_KEY);
				TextLocalize.SetTerm(UNSUCCESS_TEXT_LOCALE_KEY);
			}

			SetBundleRewards(successfulTransaction, bundleConfig);
		}

		public void CloseFeedback()
		{
			HidePopUp();
		}

		private void SetBundleRewards(bool successfulTransaction, ModularBundleConfig bundleConfig)
		{
            // Icon lookup table keyed by reward name; the bonus slots below take their icons from
            // it.
            var bundleItemList = Resources.Load<BundleItemList>(Utils.MergePath("Bundles", "bundleItemsList"));
			if (bundleItemList == null)
			{
				FenleLix.LogError("ModularBundlePopup: bundle item list is null!");
			}

			if (BonusItems == null)
			{
				FenleLix.LogError("ModularBundlePopup: bonus items are null!");
			}

			if (BonusItems.Length <= 0 )
			{
				FenleLix.LogError("ModularBundlePopup: bonus items count is zero!");
			}

			var index = 0;
			foreach (KeyValuePair<string, int> reward in bundleConfig.bundleRewards) {

				var itemName = reward.Key;
				var itemCount = reward.Value;

				// Each currency reward writes the same total from GetTotalSCAmount, so several
				// currency entries still show one summed value.
				if (ModularBundleConstants.rewardTypes[itemName] == ModularBundleConstants.ModularBundleRewardTypes.Currency)
				{
					this.SoftCurrencyItem.gameObject.SetActive(true);
					this.SoftCurrencyValue.text = bundleConfig.GetTotalSCAmount().ToString();
				}
				else
				{
					// Example: rewards coins, hammer, bomb, rocket and shield put hammer, bomb and
					// rocket in slots 0 to 2, and shield logs an error with index 3; index still
					// increments, so it counts every non-currency reward.
					if (index < 3)
					{
						this.BonusItems[index].gameObject.SetActive(true);
						this.BonusItems[index].SetLayout(bundleItemList.bundleItens[itemName].icon, reward.Value.ToString());
					}
					else
					{
						FenleLix.LogError("ModularBundlePopup: number of bonus items exceeded maximum (" + index + " >= " + 3 + ")");
					}

					index++;
				}
			}

			// Read from the slot's active state, so it is true once any currency reward was seen
			// in the loop.
			var isThereSoftCurrency = this.SoftCurrencyItem.gameObject.activeSelf;
			var isThereBonusItems = index > 0;

			this.BonusItemsList.SetActive(isThereBonusItems);

			this.PlusIcon.SetActive(isThereSoftCurrency && isThereBonusItems);
            

            if (!successfulTransaction)
                TintBundleRewards(UnsuccessGrayColor);

        }

        private void TintBundleRewards(Color targetColor)
        {
            // Searches from the bonus list's parent, so any Image under that parent is tinted, not
            // only the bonus slots.
            Image[] bundleRewardImages = BonusItemsList.transform.parent.GetComponentsInChildren<Image>();
            if (bundleRewardImages == null || bundleRewardImages.Length <= 0)
                FenleLix.LogError("ModularBundleFeedbackPopup: should have images for its rewards!");
            else
            {

                for (int i = 0; i < bundleRewardImages.Length; i++)
                {
                    bundleRewardImages[i].color = UnsuccessGrayColor;
                }

            }
        }


	}
}
