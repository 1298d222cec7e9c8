/*
 * Shop contract: all, available and unavailable products, lookup by name, buying with a chosen
 * credit price, or buying by in-app purchase.
 */
using System.Collections.Generic;
using FendaDex.Shop.Internal;

namespace FendaDex.Shop
{
    public interface IShop
    {
        IEnumerable<TPProduct> Products { get; }

        IEnumerable<TPProduct> AvailableProducts { get; }

        IEnumerable<TPProduct> UnavailableProducts { get; }

        TPProduct GetProduct(string name);

        bool BuyWithCredits(TPProduct product, TPProduct.TPProductPrice paymentMethod);

        void BuyWithIAP(TPProduct product, IAPPurchaseCompleted callback);
    }
}
