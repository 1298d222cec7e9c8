/*
 * Runs the modular bundle offer popup. Awake makes sure the current offer is started and saved,
 * then takes its bundle config. Start instantiates the layout prefab matching the bundle ID, fills
 * it, wires its buttons, and subscribes to the manager's bundle-stop and tick events; OnDestroy
 * removes both subscriptions. A purchase goes through the manager only once, and its result opens
 * the feedback popup; the success or fail callback runs when that popup hides. Closing without a
 * purchase attempt runs the close-without-buying callback from the OnHide handler added in Awake.
 */
using I2.Loc;
using ModularBundle;
using System;
using System.Collections.Generic;
using Valroren.ScreenFlow;
using FendaDex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Match3;

namespace ModularBundle
{
    public class ModularBundlePopupBase : PopupBase
    {
		/// <summary>
		/// Screen ID passed to ScreenManager.ShowPopup to open the purchase feedback popup.
		/// </summary>
		public const string MODULAR_BUNDLE_FEEDBACK_POPUP_ID = "modularBundleFeedbackPopup";

		[SerializeField] private ModularBundleLayoutList bundleLayoutList;

		private ModularBundleConfig modularBundleConfig;
		/// <summary>
		/// Set on the first BuyBundle call and never reset, so later taps are ignored and OnHide
		/// skips the close-without-buying callback.
		/// </summary>
		private bool triedToBuy = false;

		private ModularBundlePopupLayoutAbstract modularBundlePopupLayout;

		private System.Action onPurchaseSuccess;
		private System.Action onPurchaseFail;
		private System.Action onCloseWithoutBuying;

		/// <summary>
		/// Each callback is optional and is null-checked before it runs.
		/// </summary>
		public void Setup(System.Action onPurchaseSuccessCallback, 
						  System.Action onPurchaseFailCallback, 
						  System.Action onCloseWithoutBuyingCallback)
		{
			onPurchaseSuccess = onPurchaseSuccessCallback;
			onPurchaseFail = onPurchaseFailCallback;
			onCloseWithoutBuying = onCloseWithoutBuyingCallback;
		}

		/// <summary>
		/// Uses the given config instead of the active offer and then instantiates and fills a
		/// layout for it; a null config is ignored.
		/// </summary>
		public void DebugForceBundle(ModularBundleConfig debugBundle)
		{
			if (debugBundle != null)
			{
				modularBundleConfig = debugBundle;
                AddLayout();
				PopulateValues();
            }
		}

		public void BuyBundle()
		{
			if (triedToBuy == false)
			{
				triedToBuy = true;
				ModularBundleManager.instance.BuyCurrentOfferedProduct(OnTransactionFinished);
			} 
		}

		private void AddLayout()
		{
			// The layout prefab is chosen by bundle ID; an unknown ID falls back to the list's
			// first layout.
			GameObject bundleLayoutObject = TPApp.InstanceManager.Instantiate(bundleLayoutList.GetLayout(this.modularBundleConfig.bundleID), this.popup.transform, false);
            modularBundlePopupLayout = bundleLayoutObject.GetComponent<ModularBundlePopupLayoutAbstract>();            
		}

		private void LinkLayout()
		{
			modularBundlePopupLayout.SetBuyButtonListener(BuyBundle);
			modularBundlePopupLayout.SetCloseButtonListener(() =>
			{
				this.Hide();
			});
		}

		private void PopulateValues()
		{
			ModularBundlePopupLayoutConfig modularBundlePopupLayoutConfig = new ModularBundlePopupLayoutConfig();
			// productIDRaw supplies the undiscounted price shown as the original price, and
			// productID supplies the discounted price.
			TPProduct originalProduct = TPApp.Shop.GetProduct(this.modularBundleConfig.productIDRaw);
            TPProduct discountedProduct = TPApp.Shop.GetProduct(this.modularBundleConfig.productID);

			modularBundlePopupLayoutConfig.OriginalPrice = TPApp.IAP.GetProductLocalizedPrice(originalProduct);
            modularBundlePopupLayoutConfig.DiscountPrice = TPApp.IAP.GetProductLocalizedPrice(discountedProduct);
			modularBundlePopupLayoutConfig.DiscountAmount = modularBundleConfig.discountAmount.ToString();
			modularBundlePopupLayoutConfig.SoftCurrencyAmount = modularBundleConfig.GetTotalSCAmount().ToString();
			modularBundlePopupLayoutConfig.RewardList = new Dictionary<string, int>();
			modularBundlePopupLayoutConfig.TitleLocaleKey = modularBundleConfig.titleLocaleKey;
			modularBundlePopupLayoutConfig.OfferDescriptionKey = modularBundleConfig.offerDescriptionLocaleKey;

			// Currency rewards are left out because the layouts show them as the summed
			// SoftCurrencyAmount; the default layout uses an empty RewardList to pick its
			// currency-only design.
			foreach (KeyValuePair<string, int> reward in modularBundleConfig.bundleRewards)
			{
                if (ModularBundleConstants.rewardTypes[reward.Key] != ModularBundleConstants.ModularBundleRewardTypes.Currency)
                {
                    modularBundlePopupLayoutConfig.RewardList.Add(reward.Key, reward.Value);
                }
            }

			modularBundlePopupLayout.PopulateLayout(modularBundlePopupLayoutConfig);
		}

		private void UpdateTimer(TimeSpan span)
		{
			// Zero or negative spans leave the last text shown, so the label stops changing once
			// the offer time runs out.
			if (span.Ticks > 0)
			{
				modularBundlePopupLayout.SetTimerValue(TimerFormater.FormatTimer(span, "dynamicDelimiter"));
			}
		}
		
		private void OnTransactionFinished(TPProduct senderProduct, bool succeeded)
		{
			var modularBundleFeedbackPopup = ScreenManager.instance.ShowPopup<ModularBundleFeedbackPopup>(MODULAR_BUNDLE_FEEDBACK_POPUP_ID);

            // Without the feedback popup the result callback runs at once, so callers still learn
            // the outcome.
            if (modularBundleFeedbackPopup == null)
            {
                FenleLix.LogError("MapScreenFlowController: Modular Bundle Feedback is null!");
                if (succeeded)
				{
					if (onPurchaseSuccess != null)
                    	onPurchaseSuccess();
				}
				else
				{
					if (onPurchaseFail != null)
                    	onPurchaseFail();
				}

				return;
            }

            modularBundleFeedbackPopup.SetFeedbackType(succeeded, modularBundleConfig);
            // The result callback is deferred until the feedback popup hides.
            modularBundleFeedbackPopup.OnHide += () => {
				if (succeeded)
				{
					if (onPurchaseSuccess != null)
                    	onPurchaseSuccess();
				}
				else
				{
					if (onPurchaseFail != null)
                    	onPurchaseFail();
				}
            };
		}

		/// <summary>
		/// Handler for the manager's bundle-stop event; it hides the popup only when the flag is
		/// false.
		/// </summary>
		private void CloseBundlePopup(bool transactionSucceeded)
		{
			if (!transactionSucceeded)	
				HidePopUp();
		}

		private void Awake()
		{
			base.Awake();

			// Starting and saving the offer before GetActiveOffer means the first showing records
			// the offer before reading it back.
			if (!ModularBundleManager.instance.AlreadyShowedActiveOffer())
			{
				ModularBundleManager.instance.StartAndSaveCurrentOffer();
			}

			var bundleOffer = ModularBundleManager.instance.GetActiveOffer();

			modularBundleConfig = bundleOffer == null ? null : bundleOffer.bundle;

			OnHide += () =>
			{
				if (!triedToBuy && onCloseWithoutBuying != null)
				{
					onCloseWithoutBuying();
				}
			};
		}

		private void Start()
		{
			base.Start();

			// The layout must exist before it is filled and its buttons wired, and the timer is
			// set once here so it is not blank until the first tick.
			AddLayout();
			PopulateValues();
			LinkLayout();

			ModularBundleManager.instance.OnBundleStop += CloseBundlePopup;
			UpdateTimer(ModularBundleManager.instance.GetTimeSpanForCurrentOffer());
			ModularBundleManager.instance.AddTickListener(UpdateTimer);
			ModularBundleManager.instance.LogBundleOfferedEvent();
		}

		/// <summary>
		/// Removes both manager handlers so the manager no longer calls into this destroyed popup.
		/// </summary>
		void OnDestroy()
		{
			ModularBundleManager.instance.OnBundleStop -= CloseBundlePopup;
			ModularBundleManager.instance.RemoveTickListener(UpdateTimer);
		}
	}
}
