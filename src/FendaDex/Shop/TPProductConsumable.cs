/*
 * Consumable product whose IsPurchasable is always true, whatever its purchase count.
 */
namespace FendaDex.Shop
{
	internal class TPProductConsumable : TPProductProtected
	{
		public TPProductConsumable(TPProductConfigEntry productConfigEntry, int purchaseCount)
			: base(productConfigEntry, purchaseCount)
		{
		}

		public override bool IsPurchasable
		{
			get { return true; }
		}
	}
}
