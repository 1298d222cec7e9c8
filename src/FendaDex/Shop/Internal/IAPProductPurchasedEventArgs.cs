/*
 * Event data naming the purchased product ID, which only the constructor sets.
 */
using System;

namespace FendaDex.Shop.Internal
{
    public class IAPProductPurchasedEventArgs : EventArgs
    {
        public IAPProductPurchasedEventArgs(string productName)
        {
            ProductName = productName;
        }

        public string ProductName { get; private set; }
    }
}
