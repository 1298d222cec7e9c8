using System.Collections.Generic;
using System.Linq;
using System.Text;
using I2.Loc;
using Match3;

namespace ModularBundle {
    public class ModularBundleConfig {
		#region Properties

		/// <summary>
		/// Name that represents this bundle
		/// </summary>
		public string bundleID { get; set; }

		/// <summary>
		/// The product ID from IAP's
		/// </summary>
		public string productID { get; set; }

		/// <summary>
		/// The raw product ID from IAP's 
		/// </summary>
		public string productIDRaw { get; set; }

		/// <summary>
		/// How much discount will this bundle give to the player based on how much it would cost if bought individually.
		/// 1 corresponds to 100% which means that the returned total will be 0.
		/// 0 will not give any discount.
		/// </summary>
		public float discountAmount { get; set; }

		/// <summary>
		/// Title of this bundle
		/// </summary>
		public string titleLocaleKey { get; set; }

		/// <summary>
		/// Description of this bundle
		/// </summary>
		public string offerDescriptionLocaleKey { get; set; }

		/// <summary>
		/// How many items will be given to the player buying this bundle
		/// </summary>
        /// Item id/amount
		public Dictionary<string, int> bundleRewards;

		#endregion

		#region Methods

		/// <summary>
		/// Get total for this bundle based on the currency rewards it holds
		/// </summary>
		/// <returns>The total value for this bundle in SC</returns>
		public int GetTotalSCAmount() {
			// Adds only Currency rewards, with no discount applied. For example, {sc1:100, sc3:50,
			// pregame_rainbow:2} gives 150.
			int total = 0;
			foreach (KeyValuePair<string, int> bundleReward in bundleRewards) {
				// The indexer throws KeyNotFoundException for any reward key missing from
				// rewardTypes.
				if(ModularBundleConstants.rewardTypes[bundleReward.Key] == ModularBundleConstants.ModularBundleRewardTypes.Currency) {
					total += bundleReward.Value;
				}
			}
			return total;
		}

		/// <summary>
		/// Checks if this config is a valid bundle
		/// </summary>
		/// <returns><c>true</c> if this config is a valid bundle; otherwise, <c>false</c>.</returns>
		public bool IsValidConfig() {
			// bundleRewards must be non-null or Count throws. An empty reward set makes the config
			// invalid. discountAmount is not checked.
			return (bundleID != null) &&
				(bundleRewards.Count > 0) &&
				(titleLocaleKey != null) &&
				(offerDescriptionLocaleKey != null) &&
				(productID != null) &&
				(productIDRaw != null);
		}

		#endregion
		#region OVERRIDES

		public override string ToString() {
			// Title and description are resolved through the localization manager, so this text
			// depends on the current language.
			StringBuilder stringBuilder = new StringBuilder(string.Format("ModularBundleConfig - Bundle ID: {0}\nTitle: {1}\nDescription: {2}\nProduct ID Original: {3}, Product ID New: {4}\nDiscount: {5} %",
				bundleID,
                I2.Loc.LocalizationManager.GetTermTranslation(titleLocaleKey),
				I2.Loc.LocalizationManager.GetTermTranslation(offerDescriptionLocaleKey),
				productIDRaw,
				productID,
				discountAmount));

			StringBuilder bundleRewards = new StringBuilder("\n Bundle Rewards: ");
			foreach (KeyValuePair<string, int> rewards in this.bundleRewards) {
				bundleRewards.Append(string.Format("{0} = {1}, ", rewards.Key, rewards.Value));
			}

			return stringBuilder.Append(bundleRewards).ToString();
		}

		public override bool Equals(object obj) {
			//Check for null and compare run-time types.
			if ((obj == null) || GetType() != obj.GetType()) {
				return false;
			}

			ModularBundleConfig modularBundleConfig = (ModularBundleConfig)obj;
			// discountAmount uses exact float equality.
			return (modularBundleConfig.bundleID == bundleID) &&
			(modularBundleConfig.productID == productID) &&
			(modularBundleConfig.productIDRaw == productIDRaw) &&
			(modularBundleConfig.discountAmount == discountAmount) &&
			(modularBundleConfig.titleLocaleKey == titleLocaleKey) &&
			(modularBundleConfig.offerDescriptionLocaleKey == offerDescriptionLocaleKey) &&
			(modularBundleConfig.bundleRewards.Count == bundleRewards.Count) &&
			!modularBundleConfig.bundleRewards.Except(bundleRewards).Any();
		}

        /// <summary>
        /// Leaves bundleRewards null until assigned.
        /// </summary>
        public ModularBundleConfig() {}

        public ModularBundleConfig(string bundleID, string productID, string productIDRaw, float discountAmount,
			string titleLocaleKey, string offerDescriptionLocaleKey, Dictionary<string, int> bundleRewards) {

			this.bundleID = bundleID;
			this.productID = productID;
			this.productIDRaw = productIDRaw;
			this.discountAmount = discountAmount;
			this.titleLocaleKey = titleLocaleKey;
			this.offerDescriptionLocaleKey = offerDescriptionLocaleKey;
			// Stores the caller's dictionary itself, so the caller's later edits change this
			// bundle.
			this.bundleRewards = bundleRewards;
		}

		#endregion
	}
}
