/*
 * Loads product configurations from Resources, pairs each product with its saved purchase count,
 * and registers the products with the IAP manager. It handles purchases paid with credits and
 * purchases made through IAP. productsByName and productPurchaseCount are shared by every path. A
 * successful purchase increments the product's counter and saves the whole count dictionary.
 * ITPAppComponent.Initialize must run before the product queries or purchases, because
 * productsByName is only created while products load.
 */
using System;
using UnityEngine.Purchasing;
using FendaDex.Analytics;
using System.Collections.Generic;
using System.Linq;
using FendaDex.Persistence;
using FendaDex.Shop.Internal;
using UnityEngine;

namespace FendaDex.Shop
{
	internal class TPShopManager : IShop, ITPAppComponent
	{
		#region Fields

		internal delegate void PurchaseAttemptedEventHandler(TPProductProtected product, PurchaseAttemptedEventType eventType);
		/// <summary>
		/// Static, so one subscriber list serves every instance; it is raised only through
		/// OnPurchaseAttempted.
		/// </summary>
		internal static event PurchaseAttemptedEventHandler PurchaseAttemptedEvent;

		internal delegate void IAPFinishedEventHandler(TPProduct product, IAPFinishedArgs iapArgs);
		internal event IAPFinishedEventHandler IAPFinishedEvent;

		private const string PRODUCTS_CONFIGS_PATH = "TPShop";
		private const string PERSISTENT_PURCHASE_COUNT = "_TPProductCount";

		private Dictionary<string, TPProductProtected> productsByName;
		/// <summary>
		/// LoadProductPurchaseCount replaces this empty map with the saved dictionary.
		/// </summary>
		private Dictionary<string, int> productPurchaseCount = new Dictionary<string, int>();

		private readonly IIAPManager iapManager;
		private readonly ICredits creditsManager;
		/// <summary>
		/// When true, delivering a product skips the analytics purchase counter.
		/// </summary>
		private readonly bool useDummyStore;
		
		/// <summary>
		/// Holds the caller's callback while an IAP purchase is pending. A non-null value blocks
		/// further BuyWithIAP calls until RunCallback clears it.
		/// </summary>
		private Internal.IAPPurchaseCompleted buyCallback;
		
		#endregion

		#region IShop

		public IEnumerable<TPProduct> Products
		{
			// Dereferences productsByName, which stays null until Initialize has loaded the
			// configurations.
			get { return productsByName.Values.Cast<TPProduct>(); }
		}

		public IEnumerable<TPProduct> AvailableProducts
		{
			get
			{
				return productsByName.Values
					.Where(product => product.IsPurchasable)
					.Cast<TPProduct>();
			}
		}

		public IEnumerable<TPProduct> UnavailableProducts
		{
			get
			{
				return productsByName.Values
					.Where(product => !product.IsPurchasable)
					.Cast<TPProduct>();
			}
		}

		public TPProduct GetProduct(string name)
		{
			return GetTPProduct(name);
		}

		public bool BuyWithCredits(TPProduct product, TPProduct.TPProductPrice paymentMethod)
		{
			TPProductProtected tpProduct = product as TPProductProtected;
			
			// The product decides whether the payment succeeds; the saved count changes only on
			// success.
			bool purchaseSuccessful = tpProduct.BuyWithCredits(paymentMethod);
			if (purchaseSuccessful)
			{
				IncrementPurchaseCount(tpProduct);
			}
			
			return purchaseSuccessful;
		}
		
		public void BuyWithIAP(TPProduct product, Internal.IAPPurchaseCompleted callback)
		{
			TPProductProtected tpProduct = product as TPProductProtected;
            
            // Only one IAP purchase may be pending, so a second call before the result arrives
            // throws.
            if (buyCallback != null)
            {
                throw new InvalidOperationException("Cannot buy a product with an ongoing purchase");
            }
            
		    // The callback is stored before BuyProduct, so a result raised during that call still
		    // finds it.
		    buyCallback = callback;
			iapManager.BuyProduct(tpProduct.Name);
		}
		
		#endregion

		#region Public/Internal Methods

		[Obsolete("Use TPApp.Shop instead.")]
		public static IShop Instance
		{
			get { return TPApp.Shop; }
		}
		
		internal static TPShopManager Create(IIAPManager iapManager, ICredits credits)
		{
			return new TPShopManager(iapManager, credits);
		}

		internal static void OnPurchaseAttempted(TPProductProtected product,
			TPShopManager.PurchaseAttemptedEventType eventType)
		{
            if (PurchaseAttemptedEvent != null)
            {
                PurchaseAttemptedEvent(product, eventType);
            }
		}

		#endregion

		#region Private Methods

		private TPShopManager(IIAPManager iapManager, ICredits creditsManager)
		{
			Extensions.ThrowIfNull(iapManager, "iapManager");
			Extensions.ThrowIfNull(creditsManager, "creditsManager");
			
			this.creditsManager = creditsManager;
			this.iapManager = iapManager;

			// The store counts as a dummy in the editor or when build info sets dummyIAP.
			useDummyStore = TPBuildInfo.GetBuildInfo().dummyIAP || Application.isEditor;
		}

		private TPProductProtected GetTPProduct(string name)
		{
			TPProductProtected product;
			// On an unknown name this logs a warning and returns null, the default out value.
			if (!productsByName.TryGetValue(name, out product))
			{
				FenleLix.LogWarning("This product do not exist.");
			}

			return product;
		}

		private void SaveCounter(string productName, int purchaseCount)
		{
			// Updates the in-memory count, then persists the whole dictionary, not only this
			// entry.
			productPurchaseCount[productName] = purchaseCount;
			Save();
		}

		private void InitializeProducts()
		{
			// Counts load first so each product is built with its saved count; the IAP manager
			// receives the products only after they are all built.
			LoadProductPurchaseCount();
			LoadProductConfiguration();
		    iapManager.InitializeProducts(productsByName.Values);
		}

		private void LoadProductConfiguration()
		{
			EnsureProductsListIsInitialized();
			var configurations = Resources.LoadAll<TPProductConfig>(PRODUCTS_CONFIGS_PATH);

			foreach (TPProductConfig config in configurations)
			{
				foreach (TPProductConfigEntry entry in config.products)
				{
					// Names must be unique across all loaded configs: the first entry wins, and
					// later duplicates are logged and skipped.
					if (productsByName.ContainsKey(entry.Name))
					{
						FenleLix.LogWarning("Repeated item name");
					}
					else
					{
						int productCount = GetProductPurchaseCount(entry);
						TPProductProtected product = CreateProduct(entry, productCount);
						AddProduct(product);
					}
				}
			}

			ValidateProducts();
		}

		private void AddProduct(TPProductProtected product)
		{
			// Skips the null that CreateProduct returns for an unknown product type.
			if (product != null)
			{
				productsByName.Add(product.Name, product);
			}
		}

		private int GetProductPurchaseCount(TPProductConfigEntry productConfigEntry)
		{
			// A product with no saved count gets a 0 entry, so the next save also writes an entry
			// for it.
			if (!productPurchaseCount.ContainsKey(productConfigEntry.Name))
			{
				productPurchaseCount.Add(productConfigEntry.Name, 0);
			}

			int productCount = productPurchaseCount[productConfigEntry.Name];
			return productCount;
		}

		private void EnsureProductsListIsInitialized()
		{
			if (productsByName == null)
			{
				productsByName = new Dictionary<string, TPProductProtected>();
			}
		}

		private void ValidateProducts()
		{
			// This only logs; initialization goes on with an empty shop.
			if (productsByName.Keys.Count == 0)
			{
				FenleLix.LogError("When using the Product Manager must have at least one product configuration at Resources/" +
					PRODUCTS_CONFIGS_PATH + ".");
			}
		}

		private static TPProductProtected CreateProduct(TPProductConfigEntry productConfigEntry, int count)
		{
			TPProductProtected product = null;

			// Consumable and non-consumable entries map to their own subclasses; any other type
			// logs an error and yields null.
			switch (productConfigEntry.productType)
			{
				case TPProductConfigEntry.TPProductType.TPConsumable:
					product = new TPProductConsumable(productConfigEntry, count);
					break;

				case TPProductConfigEntry.TPProductType.TPNonConsumable:
					product = new TPProductNonConsumable(productConfigEntry, count);
					break;

				default:
					FenleLix.LogError("Invalid Product Type loaded");
					break;
			}
			return product;
		}

		private void Save()
		{
			TPObjectSerializer.Instance.SerializeAndSave(PERSISTENT_PURCHASE_COUNT, productPurchaseCount);
		}

		private void LoadProductPurchaseCount()
		{
			productPurchaseCount = TPObjectSerializer.Instance.LoadAndDeserialize<Dictionary<string, int>>(PERSISTENT_PURCHASE_COUNT);
		}

		private void IncrementPurchaseCount(TPProduct tpProduct)
		{
			// The product's own counter rises first, then its new value is saved; for example, 2
			// becomes 3 and 3 is written.
			tpProduct.IncrementCounter();
			SaveCounter(tpProduct.Name, tpProduct.PurchaseCount);
		}

		private void IapManagerOnPurchaseSucceeded(object sender, IAPProductPurchasedEventArgs args)
		{
			// On success the product is delivered first, then the pending callback gets true.
			TPProduct product = GetProduct(args.ProductName);
			DeliverProduct(product);
			
			RunCallback(succeeded: true);
		}

		private void IapManagerOnPurchaseFailed(object sender, IAPProductPurchaseFailedEventArgs args)
		{
		    // On failure nothing is delivered; the store's reason goes to the pending callback.
		    RunCallback(succeeded: false, failureReason: args.FailReason);
        }

	    private void RunCallback(
	        bool succeeded,
	        PurchaseFailureReason failureReason = PurchaseFailureReason.Unknown)
	    {
            // A result with no pending BuyWithIAP call does nothing here.
            if (buyCallback == null) return;
	        buyCallback(succeeded, failureReason);
	        // The callback is cleared only after it returns, so BuyWithIAP called from inside the
	        // callback would throw.
	        buyCallback = null;
        }

        private void DeliverProduct(TPProduct product)
		{
			// Base credits and bonus credits merge into one map, credited with the product name as
			// the source.
			IDictionary<TPCreditType, double> credits = product.CreditsToReceive.ConcatCredits(product.BonusToReceive);
			creditsManager.AddCredits(credits, sourceName: product.Name);
			
			IncrementPurchaseCount(product);
			// On this path the finished event always reports success.
			OnIAPFinished(product, true);

			if (!useDummyStore)
			{
				TPAnalytics.Instance.IncrementUserProperty("cumulative_purchases", 1);
			}
		}

		private void OnIAPFinished(TPProduct product, bool succeeded)
		{
			if (IAPFinishedEvent != null)
			{
			    IAPFinishedEvent(product, new IAPFinishedArgs(succeeded));
			}
		}
		
		#endregion

		#region ITPAppComponent
        
		void ITPAppComponent.Initialize()
		{
			// The handlers attach before products load and register with the IAP manager.
			iapManager.PurchaseSucceeded += IapManagerOnPurchaseSucceeded;
			iapManager.PurchaseFailed += IapManagerOnPurchaseFailed;
			InitializeProducts();
		}

		void ITPAppComponent.Shutdown()
		{
			// Counts are saved before the dictionaries are cleared, so the in-memory counts are
			// written first.
			Save();
			productsByName.Clear();
			productPurchaseCount.Clear();

			iapManager.PurchaseSucceeded -= IapManagerOnPurchaseSucceeded;
			iapManager.PurchaseFailed -= IapManagerOnPurchaseFailed;
        }

		void ITPAppComponent.NotifyAppPause()
		{
			// Counts persist on pause as well as on forced persist and shutdown.
			Save();
		}

		void ITPAppComponent.NotifyAppResume()
		{
		}

		void ITPAppComponent.NotifyGotFocus()
		{
		}

		void ITPAppComponent.NotifyLostFocus()
		{
		}

		void ITPAppComponent.ForcePersist()
		{
			Save();
		}

		bool ITPAppComponent.Initialized()
		{
			// Initialization runs synchronously inside Initialize, so this reports true
			// unconditionally.
			return true;
		}
		
		public enum PurchaseAttemptedEventType
		{
			Success,
			NotPurchasable,
			NotEnoughCurrency
		}
		
		#endregion
	}
}
