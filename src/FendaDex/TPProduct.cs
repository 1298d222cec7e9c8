/*
 * Base class for a product built from a config entry. The constructor copies the name and the
 * starting purchase count, then turns the entry's credit lists into read-only dictionaries keyed
 * by credit type. Each non-null price entry becomes a TPProductPrice with its own dictionary of
 * that kind. Subclasses decide IsPurchasable, and IncrementCounter raises the count from within
 * the assembly.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FendaDex.Shop;

namespace FendaDex
{
	public abstract class TPProduct
	{
		#region Fields

		private readonly string name;
		private readonly IDictionary<TPCreditType, double> creditsToReceive;
		private readonly IDictionary<TPCreditType, double> bonusToReceive;
		private readonly ReadOnlyCollection<TPProductPrice> prices;
		/// <summary>
		/// The only mutable state, changed only by IncrementCounter.
		/// </summary>
		private int purchaseCount;

		#endregion

		#region Properties

		public string Name
		{
			get { return name; }
		}

		public abstract bool IsPurchasable { get; }

		public int PurchaseCount
		{
			get { return purchaseCount; }
		}

		public IDictionary<TPCreditType, double> CreditsToReceive
		{
			get { return creditsToReceive; }
		}

		public IDictionary<TPCreditType, double> BonusToReceive
		{
			get { return bonusToReceive; }
		}

		public IList<TPProductPrice> Prices
		{
			get { return prices; }
		}

		#endregion

		#region Constructors

		protected TPProduct(TPProductConfigEntry productConfigEntry, int purchaseCount)
		{
			Extensions.ThrowIfNull(productConfigEntry, "productConfigEntry");

			name = productConfigEntry.Name;
			this.purchaseCount = purchaseCount;
			creditsToReceive = ToCredits(productConfigEntry.creditsToReceive);
			bonusToReceive = ToCredits(productConfigEntry.bonusToReceive);

			List<TPProductPrice> productPrices = new List<TPProductPrice>();
			if (productConfigEntry.prices != null)
			{
				foreach (TPProductConfigEntry.TPPriceEntry priceEntry in productConfigEntry.prices)
				{
					if (priceEntry != null)
					{
						productPrices.Add(new TPProductPrice(ToCredits(priceEntry.cost)));
					}
				}
			}
			// The list is exposed as IList but wraps a read-only collection, so calling Add or
			// Remove through Prices throws NotSupportedException.
			prices = productPrices.AsReadOnly();
		}

		#endregion

		#region Internal Methods

		internal void IncrementCounter()
		{
			purchaseCount++;
		}

		#endregion

		#region Private Methods

		private static IDictionary<TPCreditType, double> ToCredits(IEnumerable<TPProductConfigEntry.TPCreditAmount> amounts)
		{
			Dictionary<TPCreditType, double> credits = new Dictionary<TPCreditType, double>();
			if (amounts != null)
			{
				foreach (TPProductConfigEntry.TPCreditAmount amount in amounts)
				{
					if (amount == null)
					{
						continue;
					}

					// Repeated entries of one type are summed: gold 10 and then gold 5 gives gold
					// 15. On the first occurrence, TryGetValue leaves current at 0.
					double current;
					credits.TryGetValue(amount.type, out current);
					credits[amount.type] = current + amount.amount;
				}
			}
			// Returned read-only, so callers of CreditsToReceive and the other credit properties
			// can't change the amounts. A null list gives an empty dictionary.
			return new ReadOnlyDictionary<TPCreditType, double>(credits);
		}

		#endregion

		public class TPProductPrice
		{
			private readonly IDictionary<TPCreditType, double> cost;

			internal TPProductPrice(IDictionary<TPCreditType, double> cost)
			{
				this.cost = cost;
			}

			public IDictionary<TPCreditType, double> Cost
			{
				get { return cost; }
			}
		}
	}
}
