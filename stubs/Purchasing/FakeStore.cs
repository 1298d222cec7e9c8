// Stand-in for Unity IAP's store (billing: it answers unpaid): UnityPurchasing.Initialize and purchases answer on the next engine frame; every purchase fails as UserCancelled unless a test has set FakeStore.PayNextPurchase (never the game).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public static class FakeStore
    {
        // Test-only switch: the next purchase is paid (then it falls back to unpaid). The game never sets it.
        public static bool PayNextPurchase;

        static readonly Queue<Action> pending = new Queue<Action>();
        static int transactions;

        static FakeStore()
        {
            Engine.OnUpdate += Flush;
            Engine.OnReset += () => pending.Clear();
        }

        internal static void Later(Action action)
        {
            pending.Enqueue(action);
        }

        static void Flush()
        {
            int count = pending.Count;
            for (int i = 0; i < count; i++)
            {
                pending.Dequeue()();
            }
        }

        internal static string NextTransaction()
        {
            transactions++;
            return "fake-transaction-" + transactions.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = builder.products.ToList();
            Debug.Log("[Purchasing] Initialize with " + definitions.Count + " products");
            FakeStore.Later(() =>
            {
                if (definitions.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                // Every product gets the same fixed metadata (a 0.01 price in USD, plus a made-up
                // title and description), where Unity IAP reports each product's price and text
                // from the store.
                var products = definitions.Select(d => new Product(d, new ProductMetadata("$0.01", "Fake title for " + d.id, "Fake description for " + d.id, "USD", 0.01m)));
                listener.OnInitialized(new FakeStoreController(listener, new ProductCollection(products)), new FakeExtensionProvider());
            });
        }
    }

    internal class FakeExtensionProvider : IExtensionProvider
    {
        public T GetExtension<T>() where T : IStoreExtension
        {
            // Every extension type gives default(T), which is null for interfaces, where Unity IAP
            // returns the extension for the active store.
            return default(T);
        }
    }

    internal class FakeStoreController : IStoreController
    {
        readonly IStoreListener listener;
        readonly ProductCollection collection;
        Product purchasing;

        internal FakeStoreController(IStoreListener listener, ProductCollection collection)
        {
            this.listener = listener;
            this.collection = collection;
        }

        public ProductCollection products
        {
            get { return collection; }
        }

        public void InitiatePurchase(Product product, string payload)
        {
            Debug.Log("[Purchasing] InitiatePurchase " + (product != null ? product.definition.id : "(null)"));
            if (product == null || !product.availableToPurchase)
            {
                FakeStore.Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                return;
            }
            if (purchasing != null)
            {
                FakeStore.Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                return;
            }
            purchasing = product;
            FakeStore.Later(() =>
            {
                if (!FakeStore.PayNextPurchase)
                {
                    purchasing = null;
                    Debug.Log("[Purchasing] " + product.definition.id + ": not paid (UserCancelled)");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                    return;
                }
                FakeStore.PayNextPurchase = false;
                product.transactionID = FakeStore.NextTransaction();
                product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + (payload ?? "") + "\"}";
                Debug.Log("[Purchasing] " + product.definition.id + ": paid (" + product.transactionID + ")");
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                {
                    purchasing = null;
                }
            });
        }

        public void InitiatePurchase(string productId, string payload)
        {
            var product = collection.WithID(productId);
            if (product == null)
            {
                Debug.Log("[Purchasing] InitiatePurchase " + productId + ": unknown product");
                FakeStore.Later(() => listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable));
                return;
            }
            InitiatePurchase(product, payload);
        }

        public void InitiatePurchase(Product product)
        {
            InitiatePurchase(product, "");
        }

        public void InitiatePurchase(string productId)
        {
            InitiatePurchase(productId, "");
        }

        public void ConfirmPendingPurchase(Product product)
        {
            Debug.Log("[Purchasing] ConfirmPendingPurchase " + (product != null ? product.definition.id : "(null)"));
            if (purchasing == product)
            {
                purchasing = null;
            }
        }
    }
}
