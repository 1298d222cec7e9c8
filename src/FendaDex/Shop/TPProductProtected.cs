/*
 * Shared base for shop products that can be bought with in-game credits. BuyWithCredits checks, in
 * order, that the product is purchasable, that the payment method is one of Prices and that the
 * balance covers it. It then subtracts the cost, grants the credits and bonus, and reports
 * NotPurchasable, NotEnoughCurrency or Success to TPShopManager.
 */
using System.Collections.Generic;

namespace FendaDex.Shop
{
	internal abstract class TPProductProtected : TPProduct
	{
		private const string LOG_TAG = "[TPProduct] ";

		protected TPProductProtected(TPProductConfigEntry productConfigEntry, int purchaseCount)
			: base(productConfigEntry, purchaseCount)
		{
		}

		public bool BuyWithCredits(TPProductPrice paymentMethod)
		{
			if (!IsPurchasable)
			{
				FenleLix.LogWarning(LOG_TAG + Name + " is not purchasable.");
				TPShopManager.OnPurchaseAttempted(this, TPShopManager.PurchaseAttemptedEventType.NotPurchasable);
				return false;
			}

			// An unknown payment method is only logged; no purchase event is reported.
			if (paymentMethod == null || !Prices.Contains(paymentMethod))
			{
				FenleLix.LogError(LOG_TAG + "The payment method is not a price of " + Name + ".");
				return false;
			}

			ICredits credits = TPApp.Credits;
			if (!HasEnoughCredits(credits, paymentMethod))
			{
				FenleLix.Log(LOG_TAG + "Not enough credits to buy " + Name + ".");
				TPShopManager.OnPurchaseAttempted(this, TPShopManager.PurchaseAttemptedEventType.NotEnoughCurrency);
				return false;
			}

			// Costs are negated so that AddCredits subtracts them: a cost of 100 of one credit
			// type becomes an entry of -100.
			Dictionary<TPCreditType, double> payment = new Dictionary<TPCreditType, double>();
			foreach (KeyValuePair<TPCreditType, double> cost in paymentMethod.Cost)
			{
				payment[cost.Key] = -cost.Value;
			}
			credits.AddCredits(payment, Name);
			credits.AddCredits(CreditsToReceive.ConcatCredits(BonusToReceive), Name);

			TPShopManager.OnPurchaseAttempted(this, TPShopManager.PurchaseAttemptedEventType.Success);
			return true;
		}

		private static bool HasEnoughCredits(ICredits credits, TPProductPrice paymentMethod)
		{
			foreach (KeyValuePair<TPCreditType, double> cost in paymentMethod.Cost)
			{
				// A balance equal to the cost is enough: 100 against a cost of 100 passes, while
				// 99 fails.
				if (credits.GetCreditValue(cost.Key) < cost.Value)
				{
					return false;
				}
			}
			return true;
		}
	}
}
