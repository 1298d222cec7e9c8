/*
 * Event data for a failed store purchase, holding the Unity IAP PurchaseFailureReason; it does not
 * say which product failed.
 */
using System;
using UnityEngine.Purchasing;

namespace FendaDex.Shop.Internal
{
    public class IAPProductPurchaseFailedEventArgs : EventArgs
    {
        public IAPProductPurchaseFailedEventArgs(PurchaseFailureReason failReason)
        {
            FailReason = failReason;
        }

        public PurchaseFailureReason FailReason { get; private set; }
    }
}
