/*
 * Bridges the shop to Unity IAP. InitializeProducts registers products and starts store
 * initialization. The IStoreListener callbacks keep the controller and turn purchase outcomes into
 * PurchaseSucceeded or PurchaseFailed events, and BuyProduct starts purchases through that
 * controller. Until OnInitialized runs, purchases fail with ProductUnavailable and prices are
 * empty strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace FendaDex.Shop.Internal
{
    internal class TPIAPManager : IIAPManager, IStoreListener
    {
        private const string LOG_TAG = "[TPIAPManager] ";
        /// <summary>
        /// Null until OnInitialized, and it stays null if initialization fails.
        /// </summary>
        private IStoreController storeController;
        private readonly List<string> pendingPurchases = new List<string>();

        public event EventHandler<IAPProductPurchasedEventArgs> PurchaseSucceeded;

        public event EventHandler<IAPProductPurchaseFailedEventArgs> PurchaseFailed;

        #region IIAPManager
        public void InitializeProducts(IEnumerable<TPProductProtected> products)
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (TPProductProtected product in products)
            {
                // Only TPProductNonConsumable registers as NonConsumable; every other product
                // registers as Consumable.
                builder.AddProduct(product.Name, product is TPProductNonConsumable ? ProductType.NonConsumable : ProductType.Consumable);
            }
            // Initialization is asynchronous and ends in OnInitialized or OnInitializeFailed on
            // this instance.
            UnityPurchasing.Initialize(this, builder);
        }

        public void BuyProduct(string productName)
        {
            Product product = storeController == null ? null : storeController.products.WithID(productName);
            // Covers an uninitialized store, an unknown ID and a product the store marks
            // unavailable; PurchaseFailed is then raised synchronously, before this method
            // returns.
            if (product == null || !product.availableToPurchase)
            {
                FenleLix.LogWarning(LOG_TAG + "Product not available: " + productName);
                RaiseFailed(PurchaseFailureReason.ProductUnavailable);
                return;
            }
            pendingPurchases.Add(productName);
            storeController.InitiatePurchase(product);
        }

        public string GetProductLocalizedPrice(TPProduct product)
        {
            Product storeProduct = storeController == null || product == null ? null : storeController.products.WithID(product.Name);
            // Gives an empty string rather than null whenever no store product is found.
            return storeProduct == null ? string.Empty : storeProduct.metadata.localizedPriceString;
        }
        #endregion

        #region IStoreListener
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
            FenleLix.Log(LOG_TAG + "Store initialized");
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            FenleLix.LogWarning(LOG_TAG + "Store initialization failed: " + error);
        }

        /// <summary>
        /// PurchaseSucceeded handlers run before Complete is returned, and Complete tells Unity IAP
        /// that the purchase is finished.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            string productName = e.purchasedProduct.definition.id;
            // List.Remove drops one matching entry and does nothing when the name is absent.
            pendingPurchases.Remove(productName);
            FenleLix.Log(LOG_TAG + "Purchased " + productName);
            if (PurchaseSucceeded != null)
            {
                PurchaseSucceeded(this, new IAPProductPurchasedEventArgs(productName));
            }
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            pendingPurchases.Remove(product.definition.id);
            FenleLix.Log(LOG_TAG + "Purchase failed: " + product.definition.id + " " + reason);
            RaiseFailed(reason);
        }
        #endregion

        /// <summary>
        /// The null check keeps a failure with no subscribers from throwing.
        /// </summary>
        private void RaiseFailed(PurchaseFailureReason reason)
        {
            if (PurchaseFailed != null)
            {
                PurchaseFailed(this, new IAPProductPurchaseFailedEventArgs(reason));
            }
        }
    }
}
