/*
 * Non-consumable product that is purchasable only while PurchaseCount is zero; any other count
 * makes IsPurchasable false.
 */
namespace FendaDex.Shop
{
	internal class TPProductNonConsumable : TPProductProtected
	{
		public TPProductNonConsumable(TPProductConfigEntry productConfigEntry, int purchaseCount)
			: base(productConfigEntry, purchaseCount)
		{
		}

		public override bool IsPurchasable
		{
			get { return PurchaseCount == 0; }
		}
	}
}
