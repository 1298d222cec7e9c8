/*
 * Internal contract for store purchases: register products, buy by name, read localized prices,
 * and learn outcomes through success and failure events.
 */
using System;
using System.Collections.Generic;

namespace FendaDex.Shop.Internal
{
    internal interface IIAPManager
    {
        event EventHandler<IAPProductPurchasedEventArgs> PurchaseSucceeded;

        event EventHandler<IAPProductPurchaseFailedEventArgs> PurchaseFailed;

        void BuyProduct(string productName);

        void InitializeProducts(IEnumerable<TPProductProtected> products);

        string GetProductLocalizedPrice(TPProduct product);
    }
}
